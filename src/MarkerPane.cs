/*
 * Shows the picker's marker position, in the active length unit, in a label inserted at the front
 * of the status bar. The position is stored statically, so it can be set before Init creates the
 * pane.
 */
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Services;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Graphics
{
    // status bar pane showing the position of the picker's marker
    internal class MarkerPane : Label
    {
        private static MarkerPane m_Pane;
        private static Vector3 m_Value;

        internal static void Init()
        {
            m_Pane = new MarkerPane();
            UIEnvironment.StatusBar.Panes.Insert(0, new StatusBarPane(m_Pane) { AutoSize = true });
            GraphicPicker.GraphicPick += (s, e) =>
            {
                // Only picks raised by a GraphicControl update the position; picks from other
                // senders are ignored.
                if (s is GraphicControl gc)
                    Value = gc.Picker.MarkerPosition;
            };
            // show what was set before the pane existed
            Value = m_Value;
        }

        internal MarkerPane()
        {
            this.AutoSize = true;
        }

        internal static Vector3 Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                // The unit is read on every set, so a unit change shows with the next position,
                // while the stored value stays in SI.
                MeasuringUnit mu = Quantity.Length.ActiveMeasuringUnit;
                if (m_Pane != null)
                    m_Pane.Text = string.Format("[{0} {1} {2}] {3}", mu.ConvertFromSIToDisplayString(value.x),
                        mu.ConvertFromSIToDisplayString(value.y), mu.ConvertFromSIToDisplayString(value.z), mu.DisplayName);
            }
        }
    }
}
