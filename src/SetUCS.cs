/*
 * Makes the single selected graphic component, frame, target or work object the active station's
 * user coordinate system.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics
{
    static class SetUCS
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("SetUCS");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        // the single selected object when it can be the UCS
        private static ICoordinateSystem Selected()
        {
            object o = Selection.SelectedObjects.SingleSelectedObject;
            // Any other object, or no single selected object (null), gives null, and that disables
            // the command.
            return o is GraphicComponent || o is Frame || o is RsTarget || o is RsWorkObject ? (ICoordinateSystem)o : null;
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Station.ActiveStation != null && Selected() != null;
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Selected is called again here instead of being stored, so it uses the selection at
            // execution time; the update handler has already checked the station and the
            // selection.
            Station.ActiveStation.UCS = Selected();
        }
    }
}
