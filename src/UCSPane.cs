/*
 * Shows the active station's UCS in a status bar label, refreshed on every idle of the UI.
 */
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Graphics
{
    // status bar pane showing the station's UCS
    internal class UCSPane : Label
    {
        internal static void Init()
        {
            UCSPane pane = new UCSPane();
            UIEnvironment.StatusBar.Panes.Insert(0, new StatusBarPane(pane) { AutoSize = true });
            UIEnvironment.Idle += (s, e) => pane.UpdateText();
        }

        internal UCSPane()
        {
            this.AutoSize = true;
        }

        private void UpdateText()
        {
            Station station = Station.ActiveStation;
            if (station == null)
                Text = "";
            else
                Text = GraphicCommandsResource.UCS + ": " + (station.UCS == station ? GraphicCommandsResource.STATION : ((ProjectObject)station.UCS).Name);
        }
    }
}
