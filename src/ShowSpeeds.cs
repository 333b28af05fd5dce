/*
 * Wires the PathShowSpeeds button to switch speed display on the selected path procedures. The
 * update handler enables the button only when every selected object is an RsPathProcedure, and
 * checks it when all of them show speeds. The execute handler reads that same all-showing state
 * and gives every selected procedure its opposite, so a mixed selection is switched on as a whole.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio;
using System.Linq;

namespace RobotStudio.UI.Graphics
{
    static class ShowSpeeds
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("PathShowSpeeds");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // enable if all selected objects are path procedures
            e.Enabled = Selection.SelectedObjects.Count > 0 &&
                Selection.SelectedObjects.All(o => o is RsPathProcedure);

            // check if all visulizations are the same
            e.Checked = Selection.SelectedObjects.OfType<RsPathProcedure>().All(p => p.ShowSpeeds);
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var selected = Selection.SelectedObjects.OfType<RsPathProcedure>();
            // E.g. of three procedures, two showing speeds: All is false, the flag becomes true
            // and all three show speeds.
            bool showSpeeds = selected.All(p => p.ShowSpeeds);
            
            // reverse the flag
            showSpeeds = !showSpeeds;

            foreach (RsPathProcedure mi in selected)
            {
                mi.ShowSpeeds = showSpeeds;
            }
        }
    }
}
