/*
 * Connects the create, collision-options and markup commands to one shared pair of handlers that
 * switch on the command id. The create commands build a new group, collision set or empty part and
 * name it uniquely within its parent. They then add it to the active station or, for a group, to a
 * selected group. New groups and collision sets are then made the selection in the object browser
 * window. The markup commands open tools hosted by the object browser, and the collision options
 * command opens an options page.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Environment;
using ABBInternal.StationLogic;

namespace RobotStudio.UI.Graphics
{
	public class CreateCommands
	{
        public static void Register()
        {
            CreateCommands.RegisterCommand("CreateComponentGroup");
            CreateCommands.RegisterCommand("CreateCollisionSet");
            CreateCommands.RegisterCommand("CreateEmptyPart");
            CreateCommands.RegisterCommand("CollisionOptions");

            // The markup ids also get the ObjectBrowser tool host. Their execute cases later open
            // the tools through ToolControlManager.ShowTool with that same id.
            ToolControlManager.RegisterToolCommand("CreateMarkup", ToolControlManager.FindToolHost("ObjectBrowser"));
            ToolControlManager.RegisterToolCommand("ModifyMarkup", ToolControlManager.FindToolHost("ObjectBrowser"));

            CreateCommands.RegisterCommand("CreateMarkup");
            CreateCommands.RegisterCommand("ModifyMarkup");
        }

        /// <summary>
        /// Every id gets the same two handlers, so all per-command behaviour is chosen inside them
        /// by e.Id.
        /// </summary>
        private static void RegisterCommand(string id)
        {
            CommandBarButton.FromID(id).UpdateCommandUI += new UpdateCommandUIEventHandler(CreateCommands.cmd_UpdateCommandUI);
            CommandBarButton.FromID(id).ExecuteCommand += new ExecuteCommandEventHandler(CreateCommands.cmd_ExecuteCommand);
        }

        /// <summary>
        /// ModifyMarkup depends only on a single selected Markup. Every other id is enabled only
        /// while the active project is a Station, and the execute handler relies on this when it
        /// uses Station.ActiveStation.
        /// </summary>
        private static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            if (e.Id != "ModifyMarkup")
                e.Enabled = (Project.ActiveProject is Station);
            else
                e.Enabled = (Selection.SelectedObjects.SingleSelectedObject is Markup);
        }

        private static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            Station activeStation = Station.ActiveStation;
            switch (e.Id)
            {
                case "CreateComponentGroup":
                    {
                        GraphicComponentGroup newGroup = new GraphicComponentGroup();
                        GraphicComponentGroup selected = (Selection.SelectedObjects.SingleSelectedObject as GraphicComponentGroup);
                        // A group that is a library or sits inside one is not used as the parent,
                        // so the new group is added to the station instead.
                        if (selected != null && ObjectServices.IsLibraryOrChild(selected))
                        {
                            selected = null;
                        }

                        // Add group object to either the active station or the already selected groupobject
                        newGroup.Name = NamingManager.GetUniqueNameForType(typeof(GraphicComponentGroup), (selected == null ? (ProjectObject)Project.ActiveProject : selected));

                        // The name was made unique within the same parent that receives the group:
                        // the selected group, or the active project when none is usable.
                        if (selected != null)
                        {
                            selected.GraphicComponents.Add(newGroup);
                        }
                        else
                        {
                            activeStation.GraphicComponents.Add(newGroup);
                        }

                        // Only this case and the collision set case bring the object browser
                        // forward and select the new object. CreateEmptyPart adds its part without
                        // changing the selection.
                        ActivateObjectBrowserWindow();
                        SetSelectionOnObject(newGroup);
                        break;
                    }

                case "CreateCollisionSet":
                    {
                        CollisionSet newCollisionSet = new CollisionSet();
                        newCollisionSet.Name = NamingManager.GetUniqueNameForType(typeof(CollisionSet), (ProjectObject)Project.ActiveProject);
                        
                        // Add collision set object to active station
                        activeStation.CollisionSets.Add(newCollisionSet);

                        ActivateObjectBrowserWindow();
                        SetSelectionOnObject(newCollisionSet);
                        break;
                    }

                case "CreateEmptyPart":
                    {
                        Part newEmptyPart = new Part();
                        newEmptyPart.Name = NamingManager.GetUniqueNameForType(typeof(Part), (ProjectObject)Project.ActiveProject);
                        
                        // Add part to active station
                        activeStation.GraphicComponents.Add(newEmptyPart);

                        break;
                    }

                case "CollisionOptions":
                    {
                        UIEnvironment.ApplicationMenu.LaunchOptionsPage("Collision");
                        break;
                    }

                case "CreateMarkup":
                    {
                        ToolControlManager.ShowTool(typeof(CreateMarkupTool), e.Id);
                        break;
                    }

                case "ModifyMarkup":
                    {
                        ToolControlManager.ShowTool(typeof(ModifyMarkupTool), e.Id);
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Does nothing when no ObjectBrowser window is found.
        /// </summary>
        private static void ActivateObjectBrowserWindow()
        {
            Window owWindow = UIEnvironment.Windows["ObjectBrowser"];
            if (owWindow != null)
            {
                Window.ActiveWindow = owWindow;
            }
        }

        /// <summary>
        /// Returns early for a null object or when there is no active station. Clearing before
        /// adding leaves the new object as the only selected item. The caller has already added the
        /// object before this runs.
        /// </summary>
        private static void SetSelectionOnObject(ProjectObject prjObj)
        {
            if (prjObj == null)
                return;

            Station activeStation = Station.ActiveStation;
            if (activeStation == null)
                return;

            try
            {
                Selection.SelectedObjects.Clear();
                Selection.SelectedObjects.Add(prjObj);
            }
            catch (System.Exception)
            {
                // Something went wrong. Hopefully it will just not update the selection but the task shall be executed
            } 
        }

    }
}
