/*
 * Toggles two flags, picking enabled and detectable, on a single selected graphic component
 * through two toolbar buttons. The update handler shows each button as checked from the
 * component's current value. The execute handler flips that value, and the detectable flag is also
 * pushed down to nested components.
 */
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Services;
using ABBInternal.GUISupport;
using StationLogic;
using RobotStudio.Services.Graphics;
using RobStudioKinematics = RobotStudio.Services.Kinematics;

namespace RobotStudio.UI.Graphics
{
	public class PickingEnabled
	{
		public static void Register()
		{
            CommandBarButton.FromID("ViewPickingEnabled").UpdateCommandUI +=new UpdateCommandUIEventHandler(PickingEnabled_UpdateCommandUI);
            CommandBarButton.FromID("ViewPickingEnabled").ExecuteCommand +=new ExecuteCommandEventHandler(PickingEnabled_ExecuteCommand);
            CommandBarButton.FromID("ModifyDetectable").UpdateCommandUI +=new UpdateCommandUIEventHandler(PickingEnabled_UpdateCommandUI);
            CommandBarButton.FromID("ModifyDetectable").ExecuteCommand +=new ExecuteCommandEventHandler(PickingEnabled_ExecuteCommand);
        }
	
		/// <summary>
		/// With no project, or when the selection is not exactly one graphic component, the handler
		/// returns without changing e.Enabled or e.Checked.
		/// </summary>
		private static void PickingEnabled_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			if(Project.ActiveProject == null)
				return;
			GraphicComponent gc = Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
			if(gc == null)
				return;

            switch(e.Id)            
                {
                case "ViewPickingEnabled":                                            
                    e.Enabled = true;
                    e.Checked = gc.PickingEnabled;
                    break;
                case "ModifyDetectable":             
                    e.Enabled = true;
                    e.Checked = gc.Detectable;                    
                    break;                
            }		
		}
		
		private static void PickingEnabled_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
		    GraphicComponent gc = Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
	
			switch(e.Id)
			{
            case "ViewPickingEnabled":                           
                    // Picking is toggled on this component only. Its children are left as they
                    // are.
                    gc.PickingEnabled = !gc.PickingEnabled;
                    break;
            case "ModifyDetectable":
                    // The new value comes from the parent alone, so all nested components receive
                    // it. For example, a detectable parent with one non-detectable child makes
                    // both non-detectable.
                    SetDetectableRec(gc,!gc.Detectable);
                break;
			}	
		}
		
		/// <summary>
		/// Sets the flag on the component first, then recurses into the components of any that
		/// implements IHasGraphicComponents, depth first.
		/// </summary>
		private static void SetDetectableRec(GraphicComponent gc,bool detectable)
		{
			gc.Detectable = detectable;
			if(gc is IHasGraphicComponents)
			{
				foreach(GraphicComponent child in ((IHasGraphicComponents)gc).GraphicComponents)
				{
					SetDetectableRec(child,detectable);
				}
			}
		}
	}
}
