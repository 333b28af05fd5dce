/*
 * Toggles the Active flag of a collision set. The command is enabled only when the selection's
 * single selected object is a collision set, and it shows checked while that set is active.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics
{
    static class CollisionSetActive
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("CollisionSetActive");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            CollisionSet cs = Selection.SelectedObjects.SingleSelectedObject as CollisionSet;
            e.Enabled = cs != null;
            e.Checked = cs != null && cs.Active;
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // The cast relies on the update handler, which enables the command only for a selected
            // collision set.
            CollisionSet cs = (CollisionSet)Selection.SelectedObjects.SingleSelectedObject;
            cs.Active = !cs.Active;
        }
    }
}
