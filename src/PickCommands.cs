/*
 * Toggles shallow selection on the active graphic control's picker; the button is checked while
 * shallow selection is on.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Graphics
{
    static class PickCommands
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("ViewShallowSelection");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            GraphicControl gc = GraphicControl.ActiveGraphicControl;
            e.Enabled = gc != null;
            // Both states need an active control, so without one the button is disabled and
            // unchecked.
            e.Checked = gc != null && gc.Picker.ShallowSelection;
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Relies on the enabled state, which requires an active graphic control.
            GraphicPicker picker = GraphicControl.ActiveGraphicControl.Picker;
            picker.ShallowSelection = !picker.ShallowSelection;
        }
    }
}
