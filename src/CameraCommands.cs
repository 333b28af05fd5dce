using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics
{
    static class CameraCommands
    {
        // Opening a saved view only looks at what the station has, like the other view commands of
        // the free start; saving one adds an object to the station, like the create commands of the full start.
        internal static void RegisterFree()
        {
            Register("OpenSavedView");
        }

        internal static void RegisterFull()
        {
            Register("SaveCurrentView");
        }

        private static void Register(string id)
        {
            CommandBarButton btn = CommandBarButton.FromID(id);
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            Station station = Station.ActiveStation;
            if (e.Id == "SaveCurrentView")
                e.Enabled = station != null && GraphicControl.ActiveGraphicControl != null;
            else
                e.Enabled = station != null && station.Cameras.IndexOf(Selection.SelectedObjects.SingleSelectedObject as Camera) >= 0;
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            Station station = Station.ActiveStation;
            if (e.Id == "OpenSavedView")
            {
                // the window loads the view and takes its name as caption
                UIEnvironment.Windows.Add(new GraphicWindow(station, station.Cameras.IndexOf((Camera)Selection.SelectedObjects.SingleSelectedObject)));
                return;
            }
            GraphicControl gc = GraphicControl.ActiveGraphicControl;
            Camera camera = new Camera();
            camera.Name = NamingManager.GetUniqueNameFromBaseName(GraphicCommandsResource.Camera, typeof(Camera), station);
            camera.LookFrom = gc.LookFrom;
            camera.LookAt = gc.LookAt;
            station.Cameras.Add(camera);
        }
    }
}
