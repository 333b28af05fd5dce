/*
 * Doubles or halves the frame size of every selected work object and frame, from two buttons that
 * share one pair of handlers; the button's id picks the factor.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics
{
    static class FrameSize
    {
        internal static void Register()
        {
            // Both ids get the same handlers, so the handlers read e.Id to tell the buttons apart.
            foreach (string id in new[] { "FrameSizeLarger", "FrameSizeSmaller" })
            {
                CommandBarButton btn = CommandBarButton.FromID(id);
                btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
                btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
            }
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Selection.SelectedObjects.Any(o => o is RsWorkObject || o is Frame);
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Any id other than FrameSizeLarger halves: a size of 100 becomes 200 on Larger and 50
            // on Smaller.
            double factor = e.Id == "FrameSizeLarger" ? 2.0 : 0.5;
            foreach (RsWorkObject wobj in Selection.SelectedObjects.OfType<RsWorkObject>())
                wobj.FrameSize *= factor;
            foreach (Frame frame in Selection.SelectedObjects.OfType<Frame>())
                frame.FrameSize *= factor;
        }
    }
}
