/*
 * Toggles name labels over all graphic components of the active station. The first press draws one
 * text per component and keeps the handles; the next press deletes them. The kept list also sets
 * the button's checked state.
 */
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Graphics
{
    static class ShowNames
    {
        // the drawn names while they are shown
        private static List<TemporaryGraphic> m_Names;

        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("ViewShowNames");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
            // the drawing belongs to the station it was drawn on
            Project.ActiveProjectChanged += (s, e) => m_Names = null;
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Station.ActiveStation != null && GraphicControl.ActiveGraphicControl != null;
            // Checked while a list exists, even an empty one from a station with no graphic
            // components.
            e.Checked = m_Names != null;
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (m_Names != null)
            {
                // Every drawn text is deleted before the list is dropped, so the next press draws
                // afresh.
                m_Names.ForEach(t => t.Delete());
                m_Names = null;
                return;
            }
            TemporaryGraphicCollection tg = GraphicControl.ActiveGraphicControl.TemporaryGraphics;
            // Each name is drawn at the component's global position, which is the translation of
            // its global matrix.
            m_Names = Station.ActiveStation.GraphicComponents
                .Select(gc => tg.DrawText(gc.Transform.GlobalMatrix.Translation, gc.Name)).ToList();
        }
    }
}
