/*
 * Two commands share these handlers and branch on the command id. CreateClipPlane is enabled
 * whenever a station is active and adds a uniquely named clip plane at the station's UCS.
 * ClipPlaneEnabled is enabled only while the single selected object is a clip plane; it shows
 * checked while that plane is enabled, and executing it flips the flag.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics
{
    static class ClipPlaneCommands
    {
        internal static void Register()
        {
            // Both ids are wired to the same two handlers.
            foreach (string id in new[] { "CreateClipPlane", "ClipPlaneEnabled" })
            {
                CommandBarButton btn = CommandBarButton.FromID(id);
                btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
                btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
            }
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            ClipPlane cp = Selection.SelectedObjects.SingleSelectedObject as ClipPlane;
            if (e.Id == "CreateClipPlane")
                e.Enabled = Station.ActiveStation != null;
            else
            {
                // Without a selected clip plane the toggle is disabled and unchecked.
                e.Enabled = cp != null;
                e.Checked = cp != null && cp.Enabled;
            }
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (e.Id == "ClipPlaneEnabled")
            {
                // The cast relies on the update handler enabling this command only for a selected
                // clip plane.
                ClipPlane cp = (ClipPlane)Selection.SelectedObjects.SingleSelectedObject;
                cp.Enabled = !cp.Enabled;
                return;
            }
            // a clip plane on the XY plane of the UCS
            Station station = Station.ActiveStation;
            ClipPlane plane = new ClipPlane();
            // The name is made unique within the active station for the ClipPlane type.
            plane.Name = NamingManager.GetUniqueNameForType(typeof(ClipPlane), station);
            station.ClipPlanes.Add(plane);
            plane.Transform.GlobalMatrix = station.UCS.GlobalMatrix;
        }
    }
}
