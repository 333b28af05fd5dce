/*
 * Registers the AdjustTexture command, which is enabled while at least one part is selected and
 * which normalizes the texture coordinates of every selected part's graphics shape. Register has
 * to run before the button's events are raised. After that, both handlers read the current
 * selection each time they run.
 */
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Graphics
{
    static class AdjustTextures
    {
        internal static void Register()
        {
            CommandBarButton btn = CommandBarButton.FromID("AdjustTexture");
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Selection.SelectedObjects.OfType<Part>().Any();
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // normalize a copy of each part's shape and give it to the part, as the appearance page does
            foreach (Part part in Selection.SelectedObjects.OfType<Part>())
            {
                // The part's definition holds its graphics. Reading and replacing GfxPart through
                // it is what changes how the part is drawn.
                PartDef def = (PartDef)StationsApiExtensionMethods.GetDefinition(part);
                IGfxGeoShape shape = def.GfxPart.Shape.Clone() as IGfxGeoShape;
                shape.TransformTexCoords(-1, GfxTexCoordOp.Normalize, 1, 1);
                // A new GfxPart is built around the adjusted shape and assigned to the definition,
                // instead of the shape being changed inside the existing GfxPart.
                def.GfxPart = new GfxPart(shape);
            }
        }
    }
}
