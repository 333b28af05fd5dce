/*
 * Sums the mesh statistics of every part in the active station and writes the totals as one log
 * message. The command is enabled only while a station is active, and the execute handler relies
 * on that.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Graphics
{
    static class GfxStatistics
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("ViewGfxStatistics");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Station.ActiveStation != null;
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            GraphicComponent[] parts = Station.ActiveStation.FindGraphicComponentsByType(typeof(Part));
            int faces = 0, vertices = 0;
            // A long, so the byte total has more range than the int face and vertex counts.
            long bytes = 0;
            foreach (Part part in parts)
            {
                PartDef def = (PartDef)StationsApiExtensionMethods.GetDefinition(part);
                MeshInfo info = ((IGfxGeoShape)def.GfxPart.Shape).GetMeshInfo();
                faces += info.NumberOfFaces;
                vertices += info.NumberOfVertices;
                bytes += info.PersistentBytes;
            }
            // The size is shown in whole kB by integer division: 1500 bytes shows as 1 kB, and
            // anything under 1024 bytes shows as 0.
            Logger.AddMessage(new LogMessage(string.Format("Parts: {0}, faces: {1}, vertices: {2}, {3} kB", parts.Length, faces, vertices, bytes / 1024)));
        }
    }
}
