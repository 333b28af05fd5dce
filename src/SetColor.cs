/*
 * Sets one colour, chosen in a colour dialog, on every selected graphic component and ignores
 * other selected objects. The command is enabled when at least one graphic component is selected.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.Graphics
{
    static class SetColor
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("SetColor");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Selection.SelectedObjects.OfType<GraphicComponent>().Any();
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                colorDialog.LoadCustomColors();
                // Cancel returns before the custom colours are saved or any component changes.
                if (colorDialog.ShowDialog(UIEnvironment.MainWindow) != DialogResult.OK)
                    return;
                colorDialog.SaveCustomColors();
                // Every component gets the same colour, replacing the colour it had.
                foreach (GraphicComponent gc in Selection.SelectedObjects.OfType<GraphicComponent>())
                    gc.Color = colorDialog.Color;
            }
        }
    }
}
