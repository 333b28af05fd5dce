/*
 * Draws a trace of where the selected robot's last joint goes as its second and third joints walk
 * round the rectangle of their limits, then puts the robot back. A second press deletes the trace.
 */
using System;
using System.Drawing;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics
{
    static class WorkEnvelope
    {
        private const int Steps = 36;
        private static TemporaryGraphic m_Trace;

        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("ShowWorkEnvelope");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
            // the drawing belongs to the station it was drawn on
            Project.ActiveProjectChanged += (s, e) => m_Trace = null;
        }

        private static Mechanism SelectedRobot()
        {
            Mechanism m = Selection.SelectedObjects.SingleSelectedObject as Mechanism;
            return m != null && m.MechanismType == MechanismType.Robot ? m : null;
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Station.ActiveStation != null && SelectedRobot() != null;
            e.Checked = m_Trace != null;
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (m_Trace != null)
            {
                m_Trace.Delete();
                m_Trace = null;
                return;
            }
            Mechanism robot = SelectedRobot();
            // values keeps the starting pose for the finally block; v is a clone of it, so
            // stepping v leaves values unchanged.
            double[] values = robot.GetJointValues(), lo, hi;
            robot.GetJointLimits(out lo, out hi);
            int last = values.Length - 1;
            // walk joints 2 and 3 round the corners of their limits
            double[][] corners = { new[] { lo[1], lo[2] }, new[] { hi[1], lo[2] }, new[] { hi[1], hi[2] }, new[] { lo[1], hi[2] }, new[] { lo[1], lo[2] } };
            double[] v = (double[])values.Clone();
            try
            {
                // 4 * Steps + 1 = 145 points: 36 per edge of the rectangle plus the closing point.
                for (int k = 0; k <= 4 * Steps; k++)
                {
                    // Picks the edge: k = 40 gives c = 1 and t = 4/36, a ninth of the way from
                    // (hi[1], lo[2]) to (hi[1], hi[2]). At k = 144 the division gives 4, so c is
                    // held at 3 with t = 1, which closes the trace on the first corner.
                    int c = Math.Min(k / Steps, 3);
                    double t = (k - c * Steps) / (double)Steps;
                    v[1] = corners[c][0] + (corners[c + 1][0] - corners[c][0]) * t;
                    v[2] = corners[c][1] + (corners[c + 1][1] - corners[c][1]) * t;
                    // Waits for each pose before the joint transform is read, so each point
                    // belongs to its own pose.
                    robot.SetJointValuesAsync(v, false).Wait();
                    // The robot's global matrix times the last joint's transform gives the traced
                    // point.
                    Vector3 p = (robot.Transform.GlobalMatrix * robot.GetJointTransform(last)).Translation;
                    if (m_Trace == null)
                        m_Trace = Station.ActiveStation.TemporaryGraphics.DrawTrace(p, 2, 4 * Steps + 1);
                    else
                        m_Trace.ContinueTrace(p, Color.Orange, false);
                }
            }
            finally
            {
                // Runs even if a step throws, so the robot returns to its starting joint values.
                robot.SetJointValuesAsync(values, false).Wait();
            }
        }
    }
}
