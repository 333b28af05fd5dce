/*
 * Wires the programmed-zones and actual-zones buttons to shared handlers that tell them apart by
 * e.Id. The update handler enables a button only when every selected object is an RsPathProcedure,
 * and checks it when all of them have that button's ZoneVisualization level. Execute sets every
 * selected procedure to that level unless all already have it, in which case it sets them to None.
 * Both buttons write the same property, so turning one on turns the other off for those
 * procedures.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio;
using System.Linq;

namespace RobotStudio.UI.Graphics
{
    static class ShowZones
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("PathShowProgrammedZones");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);

            btn = CommandBarButton.FromID("PathShowActualZones");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);

        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // enable if all selected objects are path procedures
            e.Enabled = Selection.SelectedObjects.Count > 0 &&
                Selection.SelectedObjects.All(o => o is RsPathProcedure);

            // check if all visulizations are the same
            ZoneVisualization checkedLevel = e.Id == "PathShowProgrammedZones" ? ZoneVisualization.Programmed : ZoneVisualization.Controller;
            e.Checked = Selection.SelectedObjects.OfType<RsPathProcedure>().All(mi => mi.ZoneVisualization == checkedLevel);
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var selected = Selection.SelectedObjects.OfType<RsPathProcedure>();

            ZoneVisualization checkedLevel = e.Id == "PathShowProgrammedZones" ? ZoneVisualization.Programmed : ZoneVisualization.Controller;
            // E.g. pressing programmed zones with one procedure at Programmed and one at
            // Controller: not all match, so showZones becomes true and both are set to Programmed;
            // pressing again sets both to None.
            bool showZones = selected.All(mi => mi.ZoneVisualization == checkedLevel);
            
            // reverse the flag
            showZones = !showZones;

            foreach (RsPathProcedure mi in selected)
            {
                mi.ZoneVisualization = showZones ? checkedLevel : ZoneVisualization.None;
            }
        }
    }
}
