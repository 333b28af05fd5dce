/*
 * Adds a status bar pane that hosts two toolbar popups, one for selection level and one for snap
 * mode. Init builds the pane, shows it only on three named tabs, and inserts it first in the
 * status bar.
 */
namespace RobotStudio.UI.Graphics {
    using System.Windows.Forms;
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Environment;
    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Services;
    using ABB.Robotics.RobotStudio.Stations.Forms;
    using System.Drawing;
    using ABB.Robotics.RobotStudio.Controllers;
    using ABB.Robotics.Math;
    using StationLogic;

    internal class PickPane : ToolBarControl {
        internal static void Init() {
            StatusBarPane pane = new StatusBarPane(new PickPane());
            pane.AutoSize = true;
            pane.ControlOffset = new System.Drawing.Point(0, -3);
            pane.DefaultTabVisibility = false;
            pane.SetTabVisibility("Home", true);
            pane.SetTabVisibility("Modeling", true);
            pane.SetTabVisibility("Simulation", true);
            UIEnvironment.StatusBar.Panes.Insert(0, pane);
        }

        internal PickPane() {
            this.CommandBar.Controls.Add(CommandBarPopup.FromID("MenuSelectionLevel"));
            this.CommandBar.Controls.Add(CommandBarPopup.FromID("MenuSnapMode"));
            // The width is set after both popups are added, so the preferred width includes them.
            this.Width = this.PreferredWidth;
        }
    }
}
