/*
 * Shows or hides the selected graphic components together; the button is checked while all of them
 * are visible.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics
{
    static class Visible
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("ModifyVisible");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // enable if all selected objects are graphic components, checked if all are visible
            e.Enabled = Selection.SelectedObjects.Count > 0 &&
                Selection.SelectedObjects.All(o => o is GraphicComponent);
            // With no graphic components selected, All over an empty set is true, so the button
            // shows checked but disabled.
            e.Checked = Selection.SelectedObjects.OfType<GraphicComponent>().All(gc => gc.Visible);
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var selected = Selection.SelectedObjects.OfType<GraphicComponent>().ToList();
            // Components in mixed states all become visible, and they are hidden only when every
            // one is visible; for example, two visible and one hidden are all shown.
            bool visible = !selected.All(gc => gc.Visible);
            foreach (GraphicComponent gc in selected)
                gc.Visible = visible;
        }
    }
}
