/*
 * Adds two selection commands for the 3D view: one removes geometry from selected graphic
 * components, and one reverses the normals of selected faces. Register attaches both command IDs
 * to one shared pair of handlers, which branch on e.Id. The update handler sets each button's
 * enabled state from the current selection, and the execute handler acts on each selected object
 * of the right type.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ABBInternal.StationLogic;
using System.Windows.Forms;

namespace RobotStudio.UI.Graphics
{
	internal class GeometryCommands 
	{
		internal static void Register()
		{
			RegisterCommand("RemoveGeometry");
			RegisterCommand("Invert");
		}

		private static void RegisterCommand(string id)
		{
			CommandBarButton.FromID(id).UpdateCommandUI+=new UpdateCommandUIEventHandler(cmd_UpdateCommandUI); 
			CommandBarButton.FromID(id).ExecuteCommand+=new ExecuteCommandEventHandler(cmd_ExecuteCommand);
		}

		/// <summary>
		/// With no active station the handler returns before touching e.Enabled. An empty selection
		/// also leaves e.Enabled unset for both commands: the RemoveGeometry loop never runs, and
		/// Invert only sets it when the count is positive.
		/// </summary>
		private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			Station station = Station.ActiveStation;
			if (station == null)
				return;

			switch(e.Id)
			{
				case "RemoveGeometry":
                    foreach(object obj in Selection.SelectedObjects)
					{
                        // One selected component with geometry enables the command. Any item that
                        // is not a graphic component, or that is a library or a library child,
                        // disables it and ends the scan, even if an earlier item enabled it.
                        GraphicComponent g = obj as GraphicComponent;			
						if(g != null && ABBInternal.StationLogic.ObjectServices.HasGeometry(g))
							e.Enabled = true;

                        if (g == null || ABBInternal.StationLogic.ObjectServices.IsLibraryOrChild(g))
                        {
                            e.Enabled = false;
                            break;
                        }
                    }                    
                    break;
				case "Invert":
                    if (Selection.SelectedObjects.Count > 0)
                        e.Enabled = true;
                    foreach (object obj in Selection.SelectedObjects)
                    {
                        Face f = obj as Face;
                        if (f == null || ABBInternal.StationLogic.ObjectServices.IsLibraryChild(f))
                        {
                            e.Enabled = false;
                            break;
                        }
                    }
                    break;
			}
		}

		/// <summary>
		/// The selection is not re-checked here. Each branch simply skips objects of the wrong
		/// type: Invert ignores non-faces, and RemoveGeometry ignores components without geometry.
		/// </summary>
		private static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			switch(e.Id)
			{
				case "RemoveGeometry":
                    foreach(object obj in Selection.SelectedObjects)
					{
                        GraphicComponent g = obj as GraphicComponent;
						if(g != null && ABBInternal.StationLogic.ObjectServices.HasGeometry(g))
						{
							g.DeleteGeometry();
                            Logger.AddMessage(new LogMessage(string.Concat(GraphicCommandsResource.LOGGER_GEOMETRY_REMOVED,g.ToString())));
						}
                    }                    
                    break;
				case "Invert":
					foreach(object o in Selection.SelectedObjects)
					{
						if(o is Face)
							((Face)o).ReverseNormal();
					}
					break;
			}
		}
    }
}
