/*
 * Hosts one 3D graphic view of a project as a document window and ties it to the application's
 * shared command bar. The constructor builds the graphic control, places its on-screen buttons and
 * subscribes to shared command objects. From then on, cmd_UpdateCommandUI and cmd_ExecuteCommand
 * send every command id through OnUpdateCommand and OnExecuteCommand, which read and change the
 * control's picker modes, camera, representation and projection. The drag handlers draw a floor
 * marker while items are dragged in, and GetPrintDocument lays out screenshots of all open graphic
 * views with project properties on one page. A static counter shared by all windows numbers the
 * captions, and GraphicWindow_Closed removes the project, option, active-window and command
 * subscriptions.
 */
using System;
using System.Windows;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Stations.Rapid;
using ABB.Robotics.Math;
using ABBInternal.GUISupport;
using ABBInternal.StationLogic;
using ABBInternal.SpecialNodes;
using ABBInternal.StudioAppFramework;
using WpfFixedDocument = System.Windows.Documents.FixedDocument;
using Image = System.Drawing.Image;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Label = System.Windows.Controls.Label;
using TextBlock = System.Windows.Controls.TextBlock;
using StackPanel = System.Windows.Controls.StackPanel;
using Grid = System.Windows.Controls.Grid;
using Thickness = System.Windows.Thickness;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;
using Task = System.Threading.Tasks.Task;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// A document window whose Control is always a GraphicControl, created in the constructor; the
    /// GraphicControl property depends on that cast. It also provides a printable page through
    /// IWpfPrintableWindow.
    /// </summary>
    public class GraphicWindow : DocumentWindow, IWpfPrintableWindow
    {
        /// <summary>
        /// The project this view renders. It is set once in the constructor and set to null in
        /// GraphicWindow_Closed, so members that use it after the window has closed get null.
        /// </summary>
        private Project m_Project;
        /// <summary>
        /// Index of a saved station view to apply once the control is initialized. The value -1
        /// means no view is loaded, and only the Station constructor sets any other value.
        /// </summary>
        private int m_nLoadView;
        /// <summary>
        /// One counter shared by every graphic window. Each new window increments it to build its
        /// caption number, and Project_Closed resets it to zero, so the next window created is
        /// numbered 1 again.
        /// </summary>
        private static int m_nViewCounter;
        private ScreenTipManager m_ScreenTipManager;
        /// <summary>
        /// Every command button this window has subscribed to, kept so that GraphicWindow_Closed
        /// can remove exactly these handlers again.
        /// </summary>
        private List<CommandBarButton> m_Commands = new List<CommandBarButton>();
        /// <summary>
        /// Last floor point under the cursor during a drag, or null when the cursor is not over the
        /// floor. Control_DragDrop passes it to the drop handler.
        /// </summary>
        private Vector3? dropPoint;
        /// <summary>
        /// The marker sphere and the coordinate label are created and deleted together, so code
        /// that checks only dropMarker for null also assumes that dropText exists.
        /// </summary>
        private TemporaryGraphic dropMarker;
        private TemporaryGraphic dropText;

        /// <summary>
        /// Runs once per process, not once per window, so a single handler serves all views however
        /// many are open.
        /// </summary>
        static GraphicWindow()
        {
            StationsHelper.BoxSelectionNotify += OnBoxNotify;
        }


		/// <summary>
		/// Shows the shallow-selection tip at most while the option has no stored value. The option
		/// is written before the tip appears, and because the method is async void, the 10000 ms
		/// wait does not block the caller before the notification area is hidden.
		/// </summary>
		private static async void OnBoxNotify()
        {
			if (Options.GetValue("RobotStudio", "HiddenDialog.ShallowSelectionTip") == null)
			{
				Options.SetValue("RobotStudio", "HiddenDialog.ShallowSelectionTip", false);
				UIEnvironment.ShowNotificationArea(Images.Information, GraphicCommandsResource.ShallowSelectionTip);
				await Task.Delay(10000);
				UIEnvironment.HideNotificationArea();
			}
        }


        /// <summary>
        /// Opens a view of a station and records which saved view gfxCtrl_Initialized should load.
        /// The chained constructor sets m_nLoadView to -1 first, and this body then overwrites it.
        /// </summary>
        public GraphicWindow(Station stn, int nLoadView) : this((Project)stn)
        {
            m_nLoadView = nLoadView;
        }

        /// <summary>
        /// Builds the graphic control and wires up the window. Subscriptions are made here and
        /// mostly removed in GraphicWindow_Closed, so any new subscription added here needs a
        /// matching removal there.
        /// </summary>
        public GraphicWindow(Project project) : base(null)
        {
            // Sentinel meaning no saved view. The Station constructor replaces it only after this
            // body has finished.
            m_nLoadView = -1;

            //initialize members etc.
            m_Project = project;

            GraphicControlSettings settings = new GraphicControlSettings();
            // Anti-aliasing sample count comes from the stored graphics options and must be set
            // before the control is constructed, because the settings object is passed to the
            // constructor.
            settings.MultiSampleCount = (int) Options.GetValue("RobotStudio", "Graphics.MultiSampleCount");
            GraphicControl ctrl = new GraphicControl(settings);
            // Deferred work such as loading a saved view waits for this event, because the control
            // is not ready to render until it fires.
            ctrl.Initialized += new EventHandler(gfxCtrl_Initialized);
            this.Control = ctrl;

            // Sets the project as the scene root that the control draws.
            GraphicControl.RootObject = m_Project;

            // Caption
            this.Caption = GraphicCommandsResource.GraphicView + ++m_nViewCounter;
            // With counter 0 and project name "Cell", the caption first becomes the resource text
            // plus "1" and then gets the "Cell:" prefix.
            UpdateCaptionFromProjectName(m_Project.Name);

            //Subscribe to events
            m_Project.Closed += new EventHandler(Project_Closed);
            // Only right-button releases are acted on, and they open the context menu for the
            // current selection.
            ctrl.MouseUp += new System.Windows.Forms.MouseEventHandler(gfxCtrl_MouseUp);
            // The closing handler forces Cancel to false. When no other graphic window shows the
            // same project, it runs the FileClose command and cancels the close again if a project
            // is still active afterwards.
            this.Closing += new System.ComponentModel.CancelEventHandler(this.GraphicWindow_Closing);
            this.Closed += new EventHandler(GraphicWindow_Closed);
            // Every open window subscribes, and the handler acts only when this window is the
            // active one.
            ActiveDocumentWindowChanged += new EventHandler(DocumentWindow_ActiveDocumentWindowChanged);

            // Must run after Control is assigned, because command updates go through the
            // GraphicControl property.
            SubscribeToCommands();

            // Passing true applies defaults and also refreshes the projection and representation
            // popup icons. Option changes later call it with false.
            LoadOptions(true);
            Options.SectionChanged += new SectionChangedEventHandler(Options_SectionChanged);

			// Tooltip support for the on-screen buttons that are added below.
			m_ScreenTipManager = new ScreenTipManager(ctrl);
            // Layout cursor in control pixels. Each button that is placed moves x right by 26, and
            // group gaps add 12 or 6 more pixels.
            int x = 20;
            int y = 20;

            // Zoom and view place
            AddGraphicButton("ViewViewAll", ref x, y);
            AddGraphicButton("ViewViewCenter", ref x, y);
            // 20 + 26 + 26 = 72 after the two view buttons, and the 12 px gap puts the next group
            // at 84.
            x += 12;

            // Selection filter
            if (AppConfiguration.FeatureLevel == FeatureLevel.Extreme)
            {
                // The curve, surface and entity selection buttons exist only at the Extreme
                // feature level, so at other levels the part button follows the view group
                // directly.
                AddGraphicButton("ViewSelectionLevelCurve", ref x, y);
                AddGraphicButton("ViewSelectionLevelSurface", ref x, y);
                AddGraphicButton("ViewSelectionLevelEntity", ref x, y);
            }
            AddGraphicButton("ViewSelectionLevelPart", ref x, y);
            AddGraphicButton("ViewSelectionLevelAssembly", ref x, y);
            AddGraphicButton("ViewSelectionLevelMechanism", ref x, y);
            // A smaller 6 px gap separates the geometry selection levels from the target,
            // instruction and path levels.
            x += 6;
            AddGraphicButton("ViewSelectionLevelTarget", ref x, y);
            AddGraphicButton("ViewSelectionLevelInstruction", ref x, y);
            AddGraphicButton("ViewSelectionLevelPath", ref x, y);

            // snap mode
            if (AppConfiguration.FeatureLevel == FeatureLevel.Extreme)
            {
                // The snap and measure groups appear only at the Extreme feature level and
                // continue on the same first row.
                x += 12;
                AddGraphicButton("ViewSnapModeObject", ref x, y);
                AddGraphicButton("ViewSnapModeCenter", ref x, y);
                AddGraphicButton("ViewSnapModeMid", ref x, y);
                AddGraphicButton("ViewSnapModeEnd", ref x, y);
                AddGraphicButton("ViewSnapModeEdge", ref x, y);
                AddGraphicButton("ViewSnapModeGravity", ref x, y);
                AddGraphicButton("ViewSnapModeLocalOrigin", ref x, y);
                AddGraphicButton("ViewSnapModeGrid", ref x, y);

                // measure
                x += 12;
                AddGraphicButton("MeasurePointToPoint", ref x, y);
                AddGraphicButton("MeasureAngle", ref x, y);
                AddGraphicButton("MeasureCircle", ref x, y);
                AddGraphicButton("MeasureObjectToObject", ref x, y);
                AddGraphicButton("MeasureSticky", ref x, y);
            }

            // simulation
            y += 26;
            // The simulation buttons start a second row 26 px lower, back at the left edge.
            x = 20;
            AddGraphicButton("SimulationPlay", ref x, y);
            AddGraphicButton("SimulationStop", ref x, y);

            // Drag-and-drop is enabled on the graphic control itself. The four handlers below show
            // a floor marker and forward the drop.
            Control.AllowDrop = true;
            Control.DragEnter += Control_DragEnter;
            Control.DragOver += Control_DragOver;
            Control.DragDrop += Control_DragDrop;
            Control.DragLeave += Control_DragLeave;
        }


        /// <summary>
        /// Places the command's icon on the graphic control at (x, y) and moves x past it. If the
        /// id is unknown or the image is not a Bitmap, nothing is drawn and x stays the same, so no
        /// empty gap is left.
        /// </summary>
        void AddGraphicButton(string id, ref int x, int y)
        {
            CommandBarButton button = CommandBarButton.FromID(id);
            if (button == null)
                return;

            Bitmap img = button.Image as Bitmap;
            if (img == null)
                return;

            // The command id is reused as the on-screen button key, so clicks on it map back to
            // the same shared command.
            GraphicControl.Buttons.Add(id, x, y, img);
            x += 26;
        }


        /// <summary>
        /// Replaces the project prefix before the first colon of the caption. Name "Cell" on
        /// caption "View1" gives "Cell:View1", and "Cell2" on "Cell:View1" gives "Cell2:View1". An
        /// empty name removes the prefix.
        /// </summary>
        public void UpdateCaptionFromProjectName(String name)
        {
            String nameForCaption = name.Length > 0 ? name + ":" : "";
            // IndexOf returns -1 when there is no colon, so Substring(0) keeps the whole caption
            // and the prefix is simply put in front.
            Caption = nameForCaption + Caption.Substring(Caption.IndexOf(':') + 1);
        }



        /// <summary>
        /// Registers this window's update and execute handlers on every command it can serve. The
        /// Extreme-only ids match the buttons placed conditionally in the constructor.
        /// </summary>
        private void SubscribeToCommands()
        {
            SubscribeTo("ViewRepresentationSurface");
            SubscribeTo("ViewRepresentationWire");
            SubscribeTo("ViewRepresentationSurfaceAndWire");
            SubscribeTo("ViewRepresentationHiddenLineRemoval");
            SubscribeTo("ViewProjectionPerspective");
            SubscribeTo("ViewProjectionOrthographic");

            // zoom
            SubscribeTo("ViewZoomIn");
            SubscribeTo("ViewZoomOut");
            SubscribeTo("ViewViewAll");
            SubscribeTo("ViewViewCenter");

            // view rotate
            SubscribeTo("ViewRotateUp");
            SubscribeTo("ViewRotateDown");
            SubscribeTo("ViewRotateLeft");
            SubscribeTo("ViewRotateRight");

            // view pan
            SubscribeTo("ViewPanUp");
            SubscribeTo("ViewPanDown");
            SubscribeTo("ViewPanLeft");
            SubscribeTo("ViewPanRight");

            // view pre-defined
            SubscribeTo("ViewViewFront");
            SubscribeTo("ViewViewBack");
            SubscribeTo("ViewViewRight");
            SubscribeTo("ViewViewLeft");
            SubscribeTo("ViewViewTop");
            SubscribeTo("ViewViewBottom");

            // Examine
            SubscribeTo("ViewExamine");
            SubscribeTo("ViewUnexamine");

            // selection filter
            SubscribeTo("ViewFreehandModeJogJoint");
            SubscribeTo("ViewFreehandModeJogLinear");
            SubscribeTo("ViewFreehandModeJogReorient");

            // Only the selection levels are listed here. Their on-screen buttons were added by the
            // constructor.
            SubscribeTo("ViewSelectionLevelAssembly");
            SubscribeTo("ViewSelectionLevelMechanism");
            SubscribeTo("ViewSelectionLevelPart");

            if (AppConfiguration.FeatureLevel == FeatureLevel.Extreme)
            {
                SubscribeTo("ViewSelectionLevelEntity");
                SubscribeTo("ViewSelectionLevelSurface");
                SubscribeTo("ViewSelectionLevelCurve");
            }
            SubscribeTo("ViewSelectionLevelTarget");
            SubscribeTo("ViewSelectionLevelInstruction");
            SubscribeTo("ViewSelectionLevelPath");

            // snap mode
            if (AppConfiguration.FeatureLevel == FeatureLevel.Extreme)
            {
                SubscribeTo("ViewSnapModeObject");
                SubscribeTo("ViewSnapModeCenter");
                SubscribeTo("ViewSnapModeMid");
                SubscribeTo("ViewSnapModeEnd");
                SubscribeTo("ViewSnapModeEdge");
                SubscribeTo("ViewSnapModeGravity");
                SubscribeTo("ViewSnapModeLocalOrigin");
                SubscribeTo("ViewSnapModeGrid");
                SubscribeTo("ViewFreehandRefGlobal");
                SubscribeTo("ViewFreehandRefLocal");
                SubscribeTo("ViewFreehandRefUCS");
                SubscribeTo("ViewFreehandRefWobj");
                SubscribeTo("ViewFreehandRefTool");
                SubscribeTo("ViewFreehandModeMove");
                SubscribeTo("ViewFreehandModeRotate");

                // snapping and measure mode
                SubscribeTo("ViewFreehandJogMultiRobot");

                // list of robot that can be excluded from multi jog
                CommandBarButtonGroup grp = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("ViewFreehandJogMultiRobotList");
                // The robot-list group is filled each time it is displayed, and clicking an item
                // toggles that mechanism in the multi-jog exclude list.
                grp.DisplayCommandGroup += new DisplayCommandGroupEventHandler(robotList_DisplayCommandGroup);
                grp.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(robotList_ExecuteCommand);
            }

            // View
            SubscribeTo("WindowNewView");

            //Options
            SubscribeTo("ViewResetGraphics");
        }

        /// <summary>
        /// A plain cast of Control, so it only works while Control is the GraphicControl set in the
        /// constructor.
        /// </summary>
        public GraphicControl GraphicControl
        {
            get { return (GraphicControl)Control; }
        }


        /// <summary>
        /// Each command is both subscribed and recorded, so that GraphicWindow_Closed can
        /// unsubscribe from every command in m_Commands.
        /// </summary>
        private void SubscribeTo(string cmdId)
        {
            CommandBarButton cmd = CommandBarButton.FromID(cmdId);
            cmd.UpdateCommandUI += this.cmd_UpdateCommandUI;
            cmd.ExecuteCommand += this.cmd_ExecuteCommand;
            m_Commands.Add(cmd);
        }


        /// <summary>
        /// Returns whether cmdId is enabled and writes its checked state to isChecked. The id is
        /// matched by prefix groups first and then by exact id, and ids not handled return false.
        /// Some groups also reset a picker mode that has become unavailable.
        /// </summary>
        private bool OnUpdateCommand(string cmdId, ref bool isChecked)
        {
            //use control
            GraphicControl gc = GraphicControl;
            if (gc == null)
                return false;

            // selection filter
            if (cmdId.StartsWith("ViewSelectionLevel", StringComparison.Ordinal))
            {
                // Each selection level is shown as checked when its flag is set in the picker's
                // SelectionMode bit mask, so several levels can show as checked at once.
                if (gc.Picker == null) return false;
                SelectionModes mode = gc.Picker.SelectionMode;
                switch (cmdId)
                {
                case "ViewSelectionLevelAssembly":
                    // For example, mode Part|Target checks the Part and Target buttons and leaves
                    // Assembly unchecked.
                    isChecked = ((mode & SelectionModes.Assembly) != 0);
                    return true;
                case "ViewSelectionLevelMechanism":
                    isChecked = ((mode & SelectionModes.Mechanism) != 0);
                    return true;
                case "ViewSelectionLevelPart":
                    isChecked = ((mode & SelectionModes.Part) != 0);
                    return true;
                case "ViewSelectionLevelEntity":
                    isChecked = ((mode & SelectionModes.Entity) != 0);
                    return true;
                case "ViewSelectionLevelSurface":
                    isChecked = ((mode & SelectionModes.Surface) != 0);
                    return true;
                case "ViewSelectionLevelCurve":
                    isChecked = ((mode & SelectionModes.Edge) != 0);
                    return true;
                case "ViewSelectionLevelTarget":
                    isChecked = ((mode & SelectionModes.Target) != 0);
                    return true;
                case "ViewSelectionLevelPath":
                    isChecked = ((mode & SelectionModes.Path) != 0);
                    return true;
                case "ViewSelectionLevelInstruction":
                    isChecked = ((mode & SelectionModes.Instruction) != 0);
                    return true;
                }
                return false;
            }

            // Only one snap mode can be active. Face-gravity and local-origin snapping are enabled
            // only for particular selection levels, and the other snap modes are always enabled
            // here.
            if (cmdId.StartsWith("ViewSnapMode", StringComparison.Ordinal))
            {
                if (gc.Picker == null) return false;
                SnapMode current = gc.Picker.SnapMode;
                SelectionModes mode = gc.Picker.SelectionMode;
                bool retval = true;
                switch (cmdId)
                {
                case "ViewSnapModeObject":
                    isChecked = current == SnapMode.ObjectFrame;
                    break;
                case "ViewSnapModeCenter":
                    isChecked = current == SnapMode.Center;
                    break;
                case "ViewSnapModeMid":
                    isChecked = current == SnapMode.Mid;
                    break;
                case "ViewSnapModeEnd":
                    isChecked = current == SnapMode.End;
                    break;
                case "ViewSnapModeEdge":
                    isChecked = current == SnapMode.Edge;
                    break;
                case "ViewSnapModeGravity":
                    isChecked = current == SnapMode.FaceGravity;
                    // Face-gravity snapping needs the Entity or Part selection level. With only
                    // Assembly selected, for example, it is disabled.
                    retval = (mode & SelectionModes.Entity) != 0 ||
                             (mode & SelectionModes.Part) != 0;
                    break;
                case "ViewSnapModeLocalOrigin":
                    isChecked = current == SnapMode.LocalOrigin;
                    // Local-origin snapping needs at least one object-level flag (Part, Entity,
                    // Assembly or Mechanism). A Target-only filter disables it.
                    retval = (mode & SelectionModes.Part) != 0 ||
                             (mode & SelectionModes.Entity) != 0 ||
                             (mode & SelectionModes.Assembly) != 0 ||
                             (mode & SelectionModes.Mechanism) != 0;
                    break;
                case "ViewSnapModeGrid":
                    isChecked = current == SnapMode.Grid;
                    break;
                default:
                    return false;
                }
                // correct display in GUI
                if (isChecked && !retval)
                {
                    // This update handler also changes state. If the active snap mode has just
                    // become disabled, the picker is set to None so that no mode stays active that
                    // the user cannot turn off.
                    gc.Picker.SnapMode = SnapMode.None;
                    isChecked = false;
                }
                return retval;
               
            }

            // Global, Local and UCS are always available. Wobj and Tool need the active task of
            // the active station to have an active work object or tool.
            if (cmdId.StartsWith("ViewFreehandRef", StringComparison.Ordinal))
            {
                if (gc.Picker == null) return false;
                FreehandReference current = gc.Picker.FreehandReference;
                bool retval = false;
                switch (cmdId)
                {
                case "ViewFreehandRefGlobal":
                    isChecked = current == FreehandReference.Global;
                    retval = true;
                    break;
                case "ViewFreehandRefLocal":
                    isChecked = current == FreehandReference.Local;
                    retval = true;
                    break;
                case "ViewFreehandRefUCS":
                    isChecked = current == FreehandReference.UCS;
                    retval = true;
                    break;
                case "ViewFreehandRefWobj":
                    isChecked = current == FreehandReference.Wobj;
                    // The null-conditional operator makes a missing active station count as "no
                    // task", so the command is disabled rather than throwing.
                    retval = Station.ActiveStation?.ActiveTask != null && Station.ActiveStation.ActiveTask.ActiveWorkObject != null;
                    break;
                case "ViewFreehandRefTool":
                    isChecked = current == FreehandReference.Tool;
                    retval = Station.ActiveStation?.ActiveTask != null && Station.ActiveStation.ActiveTask.ActiveTool != null;
                    break;
                default:
                    return false;
                }

                // correct display in GUI
                if (isChecked && !retval)
                {
                    // An unavailable active reference falls back to Global, and the combo box is
                    // updated so that it shows the new reference.
                    gc.Picker.FreehandReference = FreehandReference.Global;
                    UpdateFreehandReferenceCombo();
                    isChecked = false;
                }
                
                return retval;
            }

            if (cmdId.StartsWith("ViewFreehandMode", StringComparison.Ordinal))
            {
                if (gc.Picker == null) return false;

                // True when a sub-part geometry level is on (Edge, Entity or Surface) or when the
                // filter is exactly Path or Instruction alone. In that case Move and Rotate need a
                // suitable single selected component.
                bool active = (gc.Picker.SelectionMode & SelectionModes.Edge) != 0 ||
                         (gc.Picker.SelectionMode & SelectionModes.Entity) != 0 ||
                         (gc.Picker.SelectionMode & SelectionModes.Surface) != 0 ||
                         gc.Picker.SelectionMode == SelectionModes.Path ||
                         gc.Picker.SelectionMode == SelectionModes.Instruction;

                

                FreehandMode current = gc.Picker.FreehandMode;
               
                bool retval = false;
                switch (cmdId)
                {
                case "ViewFreehandModeMove":
                    isChecked = current == FreehandMode.Move;
                    // Without an active project no selection is read. cmp stays null, so Move is
                    // disabled whenever active is true.
                    GraphicComponent cmp = Project.ActiveProject == null ? null : Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
                    if (active && (cmp == null ||
                        cmp.IsLibraryChild() ||
                        cmp.IsMechanismChild()))
                    {
                        // Returns before the correction step at the end of this group, so a Move
                        // mode that is already on keeps its checked state while disabled.
                        return false;
                    }

                    retval = true;
                    break;
                case "ViewFreehandModeRotate":
                    isChecked = current == FreehandMode.Rotate;
                    
                    GraphicComponent cmp2 = Project.ActiveProject == null ? null : Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
                    if (active && (cmp2 == null ||
                        cmp2.IsLibraryChild() ||
                        cmp2.IsMechanismChild()))
                    {
                        return false;
                    }

                    retval = true;
                    break;
                case "ViewFreehandModeJogJoint":
                    isChecked = current == FreehandMode.JogJoint;
                    // Joint jogging needs at least one Mechanism among the station's graphic
                    // components.
                    retval = Station.ActiveStation != null &&
                        Station.ActiveStation.GraphicComponents.Any(
                        c => c is Mechanism);
                    break;
                case "ViewFreehandModeJogLinear":
                    isChecked = current == FreehandMode.JogLinear;
                    // Linear jogging needs at least one controller that is running and whose
                    // connection state is Connected.
                    retval = Station.ActiveStation != null &&
                        Station.ActiveStation.Irc5Controllers.Any(
                        ctrl => ctrl.SystemState == SystemState.Run &&
						        ctrl.ControllerConnection.State == ApiControllerConnectionState.Connected);
                    break;
                case "ViewFreehandModeJogReorient":
                    isChecked = current == FreehandMode.JogReorient;
                    retval = Station.ActiveStation != null &&
                        Station.ActiveStation.Irc5Controllers.Any(
                        ctrl => ctrl.SystemState == SystemState.Run &&
						        ctrl.ControllerConnection.State == ApiControllerConnectionState.Connected);
                    break;
                default:
                    return false;
                }

                // correct display in GUI
                if (isChecked && !retval)
                {
                    gc.Picker.FreehandMode = FreehandMode.None;
                    isChecked = false;
                }

                return retval;
                
            }

            // Measure ids are matched by plain prefix. MeasureSticky reflects the sticky flag, and
            // the others are checked when their id equals the current measurement mode. All of
            // them are enabled only when the active project is a Station.
            if (cmdId.StartsWith("Measure"))
            {
                if (cmdId == "MeasureSticky")
                    isChecked = MeasurementCommands.Sticky;
                else
                    isChecked = MeasurementCommands.CurrentMode == cmdId;
                return Project.ActiveProject is Station;
            }

            switch (cmdId)
            {
                // graphic representation
                case "ViewRepresentationSurface":
                    isChecked = gc.Representation == GraphicRepresentation.Surface;
                    return true;
                case "ViewRepresentationWire":
                    isChecked = gc.Representation == GraphicRepresentation.Wire;
                    return true;
                case "ViewRepresentationSurfaceAndWire":
                    isChecked = gc.Representation == GraphicRepresentation.SurfaceAndWire;
                    return true;
                case "ViewRepresentationHiddenLineRemoval":
                    isChecked = gc.Representation == GraphicRepresentation.HiddenLineRemoval;
                    return true;
                case "ViewProjectionPerspective":
                    isChecked = gc.Projection == GraphicProjection.Perspective;
                    return true;
                case "ViewProjectionOrthographic":
                    isChecked = gc.Projection == GraphicProjection.Orthographic;
                    return true;

                // Camera movements and opening a new view are always enabled and never checked.
                case "ViewZoomIn":
                case "ViewZoomOut":
                case "ViewViewAll":
                case "ViewViewCenter":
                case "ViewRotateUp":
                case "ViewRotateDown":
                case "ViewRotateLeft":
                case "ViewRotateRight":
                case "ViewPanUp":
                case "ViewPanDown":
                case "ViewPanLeft":
                case "ViewPanRight":
                case "ViewViewFront":
                case "ViewViewBack":
                case "ViewViewRight":
                case "ViewViewLeft":
                case "ViewViewTop":
                case "ViewViewBottom":

                case "WindowNewView":
                    return true;

                case "ViewExamine":
                    if (Project.ActiveProject == null ||
                        Selection.SelectedObjects == null)
                        return false;

                    // A work-object frame node can always be examined, because OnExecuteCommand
                    // handles it through its parent work object.
                    if (Selection.SelectedObjects.SingleSelectedObject
                            is SpecialNodeWobjObjectFrame)
                        return true;

                    // Any other selection is converted with "as", so a non-ProjectObject or a
                    // multi-selection is passed as null and the control decides.
                    return gc.CanExamineObject(Selection.SelectedObjects.SingleSelectedObject as ProjectObject);

                case "ViewUnexamine":
                    return gc.CanUnexamine();

                case "ViewFreehandJogMultiRobot":
                    if (gc.Picker == null) return false;
                    // optimization
                    if (!(Project.ActiveProject is Station)) return false;
                    // Multi-jog is checked from the picker, but it is enabled only when the
                    // running controllers have at least two tasks in total.
                    isChecked = gc.Picker.MultiJog;

                    // is there at least two robots in this station?
                    int count = 0;
                    // Only controllers in Run state add their task count. Two running controllers
                    // with one task each give 1 and then 2, so the loop returns true at the second
                    // one.
                    foreach (RsIrc5Controller ctrl in Station.ActiveStation.Irc5Controllers)
                    {
                        if (ctrl.SystemState == SystemState.Run)
                        {
                            count += ctrl.Tasks.Count;
                        }
                        // Checked after each controller so that the loop stops early. A single
                        // running controller with two tasks is enough.
                        if (count >= 2)
                        {
                            return true;
                        }
                    }
                    return false;

                case "ViewResetGraphics":
                    return true;

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Applies cmdId to the graphic control. The prefix branches change picker modes or display
        /// settings, and a separate switch after them handles camera and window commands, so an id
        /// goes through both parts but matches only one.
        /// </summary>
        private void OnExecuteCommand(string cmdId)
        {
            //use control
            GraphicControl gc = GraphicControl;
            if (gc == null)
                return;

            // Base duration passed to the camera calls. View-all, examine and standard views use
            // twice this value, 0.4.
            float timeSpan = 0.2f;

            // snap commands
            if (cmdId.StartsWith("ViewSnapMode", StringComparison.Ordinal))
            {
                if (gc.Picker == null) return;
                SnapMode current = gc.Picker.SnapMode;
                SnapMode setTo = SnapMode.None;
                switch (cmdId)
                {
                case "ViewSnapModeObject":
                    setTo = SnapMode.ObjectFrame;
                    break;
                case "ViewSnapModeCenter":
                    setTo = SnapMode.Center;
                    break;
                case "ViewSnapModeMid":
                    setTo = SnapMode.Mid;
                    break;
                case "ViewSnapModeEnd":
                    setTo = SnapMode.End;
                    break;
                case "ViewSnapModeEdge":
                    setTo = SnapMode.Edge;
                    break;
                case "ViewSnapModeGravity":
                    setTo = SnapMode.FaceGravity;
                    break;
                case "ViewSnapModeLocalOrigin":
                    setTo = SnapMode.LocalOrigin;
                    break;
                case "ViewSnapModeGrid":
                    setTo = SnapMode.Grid;
                    break;
                default:
                    break;
                }

                // change mode
                if (setTo == current)
                    setTo = SnapMode.None;
                // Clicking the active snap mode again turns snapping off, and an unknown id also
                // gives None.
                gc.Picker.SnapMode = setTo;
            }

            // freehand reference
            else if (cmdId.StartsWith("ViewFreehandRef", StringComparison.Ordinal))
            {
                if (gc.Picker == null) return;
                FreehandReference current = gc.Picker.FreehandReference;
                // Reference selection does not toggle. A second click on the active reference
                // changes nothing.
                FreehandReference setTo = FreehandReference.Global;
                switch (cmdId)
                {
                case "ViewFreehandRefGlobal":
                    setTo = FreehandReference.Global;
                    break;
                case "ViewFreehandRefLocal":
                    setTo = FreehandReference.Local;
                    break;
                case "ViewFreehandRefUCS":
                    setTo = FreehandReference.UCS;
                    break;
                case "ViewFreehandRefWobj":
                    setTo = FreehandReference.Wobj;
                    break;
                case "ViewFreehandRefTool":
                    setTo = FreehandReference.Tool;
                    break;
                }

                // check if this option has changed
                if (setTo != current)
                {
                    // The combo box is updated only on a real change, which keeps it in step with
                    // the picker.
                    gc.Picker.FreehandReference = setTo;
                    UpdateFreehandReferenceCombo();
                }
            }

            // freehand mode
            else if (cmdId.StartsWith("ViewFreehandMode", StringComparison.Ordinal))
            {
                if (gc.Picker == null) return;
                FreehandMode current = gc.Picker.FreehandMode;
                FreehandMode setTo = FreehandMode.None;
                switch (cmdId)
                {
                case "ViewFreehandModeMove":
                    setTo = FreehandMode.Move;
                    break;
                case "ViewFreehandModeRotate":
                    setTo = FreehandMode.Rotate;
                    break;
                case "ViewFreehandModeJogJoint":
                    setTo = FreehandMode.JogJoint;
                    break;
                case "ViewFreehandModeJogLinear":
                    setTo = FreehandMode.JogLinear;
                    break;
                case "ViewFreehandModeJogReorient":
                    setTo = FreehandMode.JogReorient;
                    break;
                }

                // toggle off if on
                if (setTo == current)
                    setTo = FreehandMode.None;
                // Like snapping, clicking the active freehand mode turns it off.
                gc.Picker.FreehandMode = setTo;

                // Jog modes work on robots, so the selection filter keeps only its Target and Path
                // bits and adds Part. For example, Surface|Target becomes Target|Part.
                if (setTo == FreehandMode.JogJoint ||
                    setTo == FreehandMode.JogLinear ||
                    setTo == FreehandMode.JogReorient)
                {
                    gc.Picker.SelectionMode =
                        (gc.Picker.SelectionMode & (SelectionModes.Target |
                        SelectionModes.Path)) | SelectionModes.Part;
                }
            }
            // selection filter
            else if (cmdId.StartsWith("ViewSelectionLevel", StringComparison.Ordinal))
            {
                if (gc.Picker == null) return;
                SelectionModes current = gc.Picker.SelectionMode;
                SelectionModes setTo = 0;
                // Toggling works within the chosen mask: if the masked bits already equal setTo,
                // they are cleared. The result keeps all bits outside the mask, so Part|Target
                // followed by Assembly gives Target|Assembly. An unknown id has mask 0, so the
                // mode does not change.
                SelectionModes mask = 0;

                //check command
                switch (cmdId)
                {
                case "ViewSelectionLevelAssembly":
                    setTo = SelectionModes.Assembly;
                    // The six geometry levels share one mask, so choosing one clears the other
                    // five. The Target bit has a mask of its own, and Path and Instruction share a
                    // mask.
                    mask = SelectionModes.Assembly | SelectionModes.Mechanism | SelectionModes.Part |
                           SelectionModes.Entity | SelectionModes.Surface | SelectionModes.Edge;
                    break;
                case "ViewSelectionLevelMechanism":
                    setTo = SelectionModes.Mechanism;
                    mask = SelectionModes.Assembly | SelectionModes.Mechanism | SelectionModes.Part |
                           SelectionModes.Entity | SelectionModes.Surface | SelectionModes.Edge;
                    break;
                case "ViewSelectionLevelPart":
                    setTo = SelectionModes.Part;
                    mask = SelectionModes.Assembly | SelectionModes.Mechanism | SelectionModes.Part |
                           SelectionModes.Entity | SelectionModes.Surface | SelectionModes.Edge;
                    break;
                case "ViewSelectionLevelEntity":
                    setTo = SelectionModes.Entity;
                    mask = SelectionModes.Assembly | SelectionModes.Mechanism | SelectionModes.Part |
                           SelectionModes.Entity | SelectionModes.Surface | SelectionModes.Edge;
                    break;
                case "ViewSelectionLevelSurface":
                    setTo = SelectionModes.Surface;
                    mask = SelectionModes.Assembly | SelectionModes.Mechanism | SelectionModes.Part |
                           SelectionModes.Entity | SelectionModes.Surface | SelectionModes.Edge;
                    break;
                case "ViewSelectionLevelCurve":
                    setTo = SelectionModes.Edge;
                    mask = SelectionModes.Assembly | SelectionModes.Mechanism | SelectionModes.Part |
                           SelectionModes.Entity | SelectionModes.Surface | SelectionModes.Edge;
                    break;
                case "ViewSelectionLevelTarget":
                    setTo = SelectionModes.Target;
                    mask = SelectionModes.Target;
                    break;
                case "ViewSelectionLevelPath":
                    setTo = SelectionModes.Path;
                    mask = SelectionModes.Path | SelectionModes.Instruction;
                    break;
                case "ViewSelectionLevelInstruction":
                    setTo = SelectionModes.Instruction;
                    mask = SelectionModes.Path | SelectionModes.Instruction;
                    break;
                }

                // toggle off if on
                if ((current & mask) == setTo)
                    setTo = SelectionModes.None;

                //apply setting to entire filter, but only altering these bits
                gc.Picker.SelectionMode = (current & ~mask) | (setTo & mask);
            }

            // graphic representation
            else if (cmdId.StartsWith("ViewRepresentation"))
            {
                //update control property based on command id
                switch (cmdId)
                {
                case "ViewRepresentationSurface":
                    gc.Representation = GraphicRepresentation.Surface;
                    break;
                case "ViewRepresentationWire":
                    gc.Representation = GraphicRepresentation.Wire;
                    break;
                case "ViewRepresentationSurfaceAndWire":
                    gc.Representation = GraphicRepresentation.SurfaceAndWire;
                    break;
                case "ViewRepresentationHiddenLineRemoval":
                    gc.Representation = GraphicRepresentation.HiddenLineRemoval;
                    break;
                }

                // set icon to show user what is going on
                CommandBarPopup popup = (CommandBarPopup)CommandBarPopup.FromID("MenuRepresentation");
                // The popup menu takes the chosen command's icon, so the toolbar shows the active
                // representation. The projection branch below does the same.
                popup.Image = CommandBarButton.FromID(cmdId).Image;
            }

            // graphic projection
            else if (cmdId.StartsWith("ViewProjection"))
            {
                //update control property based on command id
                switch (cmdId)
                {
                case "ViewProjectionPerspective":
                    gc.Projection = GraphicProjection.Perspective;
                    break;
                case "ViewProjectionOrthographic":
                    gc.Projection = GraphicProjection.Orthographic;
                    break;
                }

                // set icon to show user what is going on
                CommandBarPopup popup = (CommandBarPopup)CommandBarPopup.FromID("MenuProjection");
                popup.Image = CommandBarButton.FromID(cmdId).Image;
            }

            // This switch runs even after a prefix branch above has run, but none of its cases
            // begins with those prefixes.
            switch (cmdId)
            {
                // view zoom
                case "ViewZoomIn":
                    // Zoom in uses +20 and zoom out uses -25, so one step in followed by one step
                    // out does not return to the same distance.
                    gc.Zoom(20f, timeSpan);
                    break;
                case "ViewZoomOut":
                    gc.Zoom(-25f, timeSpan);
                    break;
                case "ViewViewAll":
                    // Frames the whole scene with twice the base duration.
                    gc.ViewAll(timeSpan * 2);
                    break;
                case "ViewViewCenter":
                    if (gc.Picker == null) return;
                    // Centers the view on the picker's marker with a fixed 0.15 instead of the
                    // shared timeSpan.
                    gc.ViewCenter(gc.Picker.MarkerPosition, 0.15f);
                    break;

                // view rotate
                case "ViewRotateUp":
                    // A positive second argument rotates down and a negative one rotates up. Left
                    // uses +20 and right uses -20 on the first argument.
                    gc.Rotate(0f, -20f, timeSpan);
                    break;
                case "ViewRotateDown":
                    gc.Rotate(0f, 20f, timeSpan);
                    break;
                case "ViewRotateLeft":
                    gc.Rotate(20f, 0f, timeSpan);
                    break;
                case "ViewRotateRight":
                    gc.Rotate(-20f, 0f, timeSpan);
                    break;

                // view pan
                case "ViewPanUp":
                    gc.Pan(0f, -20f, timeSpan);
                    break;
                case "ViewPanDown":
                    gc.Pan(0f, 20f, timeSpan);
                    break;
                case "ViewPanLeft":
                    gc.Pan(-20f, 0f, timeSpan);
                    break;
                case "ViewPanRight":
                    gc.Pan(20f, 0f, timeSpan);
                    break;

                // view pre-defined
                case "ViewViewFront":
                    // Each standard view passes an axis direction to ViewAll. Front is (-1, 0, 0),
                    // and Top is (0, 0, -1).
                    gc.ViewAll(new Vector3(-1, 0, 0), timeSpan * 2f);
                    break;
                case "ViewViewBack":
                    gc.ViewAll(new Vector3(1, 0, 0), timeSpan * 2f);
                    break;
                case "ViewViewRight":
                    gc.ViewAll(new Vector3(0, -1, 0), timeSpan * 2f);
                    break;
                case "ViewViewLeft":
                    gc.ViewAll(new Vector3(0, 1, 0), timeSpan * 2f);
                    break;
                case "ViewViewTop":
                    gc.ViewAll(new Vector3(0, 0, -1), timeSpan * 2f);
                    break;
                case "ViewViewBottom":
                    gc.ViewAll(new Vector3(0, 0, 1), timeSpan * 2f);
                    break;

                // examine
                case "ViewExamine":
                    if (Project.ActiveProject == null ||
                        Selection.SelectedObjects == null)
                        return;

                    object o = Selection.SelectedObjects.SingleSelectedObject;
                    if (o is SpecialNodeWobjObjectFrame)
                    {
                        // For a work-object frame node, the examine target is the origin of the
                        // parent work object's frame, taken from the translation of its global
                        // matrix.
                        RsWorkObject wobj = ((SpecialNodeWobjObjectFrame)o).Parent as RsWorkObject;
                        Matrix4 m = wobj.ObjectFrame.GlobalMatrix;
                        // The distance is four times the displayed frame size, so a frame size of
                        // 0.1 gives 0.4.
                        gc.ExaminePoint(m.Translation, wobj.FrameSize * 4, timeSpan * 2);
                    }
                    else
                        gc.ExamineObject(o as ProjectObject, timeSpan * 2);
                    break;

                case "ViewUnexamine":
                    gc.Unexamine(timeSpan * 2);
                    break;

                // view the new view options on Station Structure tree
                case "WindowNewView":
                    //Create a new graphic window and share graphic control settings
                    GraphicWindow view = new GraphicWindow(m_Project);
                    // The new view is added to the window list before settings are copied, so its
                    // control already exists when CopySettings runs.
                    UIEnvironment.Windows.Add(view);
                    // Copies camera and display settings from this control to the new window's
                    // control, so the new view starts looking the same.
                    GraphicControl.CopySettings(gc, view.GraphicControl);
                    break;
                   
                case "ViewFreehandJogMultiRobot":
                    if (gc.Picker == null) return;
                    // Flips multi-jog. Whether it is enabled was decided in OnUpdateCommand from
                    // the task count.
                    gc.Picker.MultiJog = !gc.Picker.MultiJog;
                    break;

                // options: reset
                case "ViewResetGraphics":
                    // Applies default options again, including the popup icons, just as the
                    // constructor does.
                    LoadOptions(true);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the picker's reference in the shared combo box as index 0 to 4, from Global to
        /// Tool. Any other value leaves the selected index as it is.
        /// </summary>
        private void UpdateFreehandReferenceCombo()
        {
            if (GraphicControl.Picker == null)
                return;
            
            FreehandReference current = GraphicControl.Picker.FreehandReference;
            CommandBarComboBox combo = UIEnvironment.CommandBarControls["ComboFreehandReference"] as CommandBarComboBox;
            if (current == FreehandReference.Global)
                combo.SelectedIndex = 0;
            if (current == FreehandReference.Local)
                combo.SelectedIndex = 1;
            if (current == FreehandReference.UCS)
                combo.SelectedIndex = 2;
            if (current == FreehandReference.Wobj)
                combo.SelectedIndex = 3;
            if (current == FreehandReference.Tool)
                combo.SelectedIndex = 4;

        }

        /// <summary>
        /// Closes this view when its project closes. Resetting the shared counter makes the next
        /// window created show number 1.
        /// </summary>
        private void Project_Closed(object sender, EventArgs e)
        {
            Close();
            // The counter is static, so closing any project resets numbering for every window
            // opened after that.
            m_nViewCounter = 0;
        }

        private void Options_SectionChanged(object sender, SectionChangedEventArgs e)
        {
            // refresh options from storage
            LoadOptions(false);
        }

        /// <summary>
        /// Applies the stored graphic options to this control. When loadDefaults is true, it also
        /// sets the projection and representation popups to the matching command icons.
        /// </summary>
        private void LoadOptions(bool loadDefaults)
        {
            if (GraphicControl == null)
                return;

            // apply loaded options to active graphic control
            GraphicControl.LoadOptions(loadDefaults);

            // reset default settings?
            if (loadDefaults)
            {
                CommandBarPopup popup = (CommandBarPopup)CommandBarPopup.FromID("MenuProjection");
                // The command id is built from the enum name, so Projection Perspective becomes
                // "ViewProjectionPerspective". Enum names and command ids must stay the same.
                popup.Image = CommandBarButton.FromID("ViewProjection" + GraphicControl.Projection).Image;
                popup = (CommandBarPopup)CommandBarPopup.FromID("MenuRepresentation");
                popup.Image = CommandBarButton.FromID("ViewRepresentation" + GraphicControl.Representation).Image;
            }
        }

        /// <summary>
        /// A right-button release opens the application context menu. The menu is chosen from the
        /// types of the selected objects, not from the objects themselves.
        /// </summary>
        private void gfxCtrl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (Project.ActiveProject == null)
                    return;

                ProjectSelection sel = Selection.SelectedObjects;
                // One entry per selected object, holding its runtime type. Two selected targets
                // give two entries of the same type.
                object[] contextObjects = new object[sel.Count];
                int i = 0;
                foreach (object o in sel)
                    contextObjects[i++] = o.GetType();

                //display context menu on the graphic window
                Point p = GraphicControl.PointToScreen(new Point(e.X, e.Y));
                // Mouse coordinates are relative to the control and are converted to screen
                // coordinates, because the menu is placed in screen space.
                UIEnvironment.ShowContextMenu(contextObjects, p.X, p.Y);
            }
        }

        /// <summary>
        /// Load a view from activestation to this window
        /// </summary>
        private void gfxCtrl_Initialized(object sender, System.EventArgs e)
        {
            // Unsubscribes first so that this work runs only once, even if the control raises
            // Initialized again.
            GraphicControl.Initialized -= gfxCtrl_Initialized;
            if ((m_nLoadView != -1))
            {
                String strCaption;
                // m_nLoadView differs from -1 only when the Station constructor was used, which is
                // what makes the cast to Station valid. The loaded view also supplies the new
                // caption.
                StationsHelper.LoadView((Station)m_Project, m_nLoadView, GraphicControl, 0f, out strCaption);
                Caption = strCaption;
            }
        }

        /// <summary>
        /// Check if the last document window is beeing closed, close the project if so.
        /// </summary>
        private void GraphicWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //Make sure that the window closes if it is possible
            e.Cancel = false;

            //Check if this project still has other windows
            if (UIEnvironment.Windows.OfType<GraphicWindow>().Count(w => w.m_Project == m_Project) > 1)
                return;

            //Close the project
            CommandBarButton.FromID("FileClose").Execute();

            //cancel this closing if the close command failed
            if (Project.ActiveProject != null)
                e.Cancel = true;
        }

        /// <summary>
        /// Cleanup registered events etc.
        /// </summary>
        private void GraphicWindow_Closed(object sender, System.EventArgs e)
        {
            // Removes the subscriptions made in the constructor, then drops the project reference
            // so that the window no longer holds it.
            m_Project.Closed -= Project_Closed;
            m_Project = null;
            GraphicControl.MouseUp -= gfxCtrl_MouseUp;

            ActiveDocumentWindowChanged -= DocumentWindow_ActiveDocumentWindowChanged;
            Options.SectionChanged -= Options_SectionChanged;
            // Removes this window's handlers from every shared command it subscribed to, leaving
            // the other windows' handlers in place.
            foreach (CommandBarButton cmd in m_Commands)
            {
                cmd.UpdateCommandUI -= this.cmd_UpdateCommandUI;
                cmd.ExecuteCommand -= this.cmd_ExecuteCommand;
            }
            // The multi-jog robot list group is unsubscribed here as well.
            CommandBarButtonGroup grp = (CommandBarButtonGroup)CommandBarButtonGroup.FromID("ViewFreehandJogMultiRobotList");
            grp.DisplayCommandGroup -= robotList_DisplayCommandGroup;
            grp.ExecuteCommand -= robotList_ExecuteCommand;
        }

		/// <summary>
		/// When this window becomes active, it copies its own state to the shared UI: the freehand
		/// reference combo, the marker position pane and the projection and representation popup
		/// icons.
		/// </summary>
		private void DocumentWindow_ActiveDocumentWindowChanged(object sender, System.EventArgs e)
        {
            if (DocumentWindow.ActiveDocumentWindow == this)
            {
                this.UpdateFreehandReferenceCombo();
                if (this.GraphicControl.Picker != null)
                    MarkerPane.Value = this.GraphicControl.Picker.MarkerPosition;

                // set icon to show user what is going on
                CommandBarPopup popup = (CommandBarPopup)CommandBarPopup.FromID("MenuProjection");
                popup.Image = CommandBarButton.FromID("ViewProjection" + GraphicControl.Projection).Image;
                popup = (CommandBarPopup)CommandBarPopup.FromID("MenuRepresentation");
                popup.Image = CommandBarButton.FromID("ViewRepresentation" + GraphicControl.Representation).Image;
            }
        }

		/// <summary>
		/// The incoming Checked value seeds isChecked, so an id that OnUpdateCommand does not
		/// handle keeps its checked state and becomes disabled.
		/// </summary>
		private void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
		    bool isChecked = e.Checked;
		    e.Enabled = OnUpdateCommand(e.Id, ref isChecked);
		    e.Checked = isChecked;
		}
		/// <summary>
		/// Runs the command on this window's control. Which window handles a shared command depends
		/// on the command bar, not on this code.
		/// </summary>
		private void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
		    OnExecuteCommand(e.Id);
		}



        #region MultiJog
        /// <summary>
        /// Fills the multi-jog robot list with one item per mechanism of each task on a running
        /// controller, checked when it is not excluded. Only the active window fills the list, so
        /// each display lists the mechanisms once.
        /// </summary>
        void robotList_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
        {
            Station stn = Station.ActiveStation;
            if (stn == null || DocumentWindow.ActiveDocumentWindow != this) return;

            // Mechanisms listed here are left out of multi-jogging, so a checked item means the
            // mechanism is included.
            ArrayList excluded = GraphicControl.Picker.MultiJogExclude;

            foreach (RsIrc5Controller ctrl in stn.Irc5Controllers)
            {
                if (ctrl.SystemState == SystemState.Run)
                {
                    foreach (RsTask task in ctrl.Tasks)
                    {
                        Mechanism mech = task.Mechanism;
                        if (mech != null)
                        {
                            // The mechanism is the item tag, so robotList_ExecuteCommand gets the
                            // same object back to toggle.
                            e.AddItem(
                                mech.Name, // label
                                mech, // System.Object tag
                                null, // image
                                !excluded.Contains(mech), // checked
                                true); // enabled
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the clicked mechanism in the exclude list. Only the active window does this, so
        /// a click changes the list once.
        /// </summary>
        void robotList_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
        {
            if (DocumentWindow.ActiveDocumentWindow != this) return;
            Mechanism mech = (Mechanism)e.Tag;
            ArrayList excluded = GraphicControl.Picker.MultiJogExclude;
            if (excluded.Contains(mech))
                excluded.Remove(mech);
            else
                excluded.Add(mech);
            // The list is assigned back so that the picker's setter runs, even though the same
            // list object was changed in place.
            GraphicControl.Picker.MultiJogExclude = excluded;

        }

        #endregion

        #region Dragging from Workspace

        /// <summary>
        /// Offers a copy effect only for data the component services accept, so other drags show
        /// the no-drop cursor.
        /// </summary>
        void Control_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (ComponentServices.CanDrop(e.Data))
            {
                e.Effect = System.Windows.Forms.DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// On each move over the control, projects the cursor onto the floor and moves a marker
        /// sphere and an X/Y label to that point. If there is no floor point, both are removed.
        /// </summary>
        void Control_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (ComponentServices.CanDrop(e.Data))
            {
                GraphicControl gc = (GraphicControl)this.Control;

                // Drag coordinates are in screen space and are converted to control coordinates
                // before projection.
                Point p = gc.PointToClient(new Point(e.X, e.Y));
                // The last argument turns on snapping for Grid or ObjectFrame snap mode, or when
                // key-state bit 0x20 (the Alt key in Windows Forms drag events) is set.
                dropPoint = gc.ProjectPointOnFloor(
                    p.X,
                    p.Y,
                    gc.Picker.SnapMode == SnapMode.Grid ||
                    gc.Picker.SnapMode == SnapMode.ObjectFrame ||
                    (e.KeyState & 0x20) != 0); // VK_MENU);

                if (dropPoint != null)
                {
                    if (dropMarker == null)
                    {
                        // The sphere is created once per drag and then only moved. Fixed size and
                        // Topmost keep it the same on screen and drawn in front of the scene.
                        dropMarker = gc.TemporaryGraphics.DrawSphere(dropPoint.Value, 0.005, Color.FromArgb(192, 192, 192));
                        dropMarker.FixedSize = true;
                        dropMarker.Topmost = true;

                    }
                    else
                    {
                        dropMarker.Matrix = new Matrix4(dropPoint.Value);
                    }


                    // Coordinates are converted from SI units to the active length unit. A point
                    // with x = 0.5 m shown in millimetres reads "X 500mm" followed by Y.
                    var units = Quantity.GetBuiltinQuantity(BuiltinQuantity.Length).ActiveMeasuringUnit;
                    string text = string.Format("X {0}{2} Y {1}{2}",
                        units.ConvertFromSIToDisplayString(dropPoint.Value.x),
                        units.ConvertFromSIToDisplayString(dropPoint.Value.y),
                        units.DisplayName);

                    if (dropText == null)
                    {
                        dropText = gc.TemporaryGraphics.DrawText(dropPoint.Value, text);
                    }
                    else
                    {
                        dropText.Matrix = new Matrix4(dropPoint.Value);
                        dropText.Text = text;
                    }

                    GraphicControl.Update();
                }
                else
                {
                    // Both temporary graphics are removed together when the cursor leaves the
                    // floor, and the next hit on the floor creates them again.
                    if (dropMarker != null)
                    {
                        dropMarker.Delete();
                        dropMarker = null;

                        dropText.Delete();
                        dropText = null;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the marker and label when the drag leaves without a drop.
        /// </summary>
        void Control_DragLeave(object sender, EventArgs e)
        {
            if (dropMarker != null)
            {
                dropMarker.Delete();
                dropMarker = null;

                dropText.Delete();
                dropText = null;
            }
        }

        /// <summary>
        /// Removes the marker before the drop is handled, then passes the data with the last floor
        /// point, which may be null if the cursor was not over the floor.
        /// </summary>
        void Control_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (dropMarker != null)
            {
                dropMarker.Delete();
                dropMarker = null;

                dropText.Delete();
                dropText = null;
            }

            ComponentServices.HandleDrop(e.Data, dropPoint);
        }

        #endregion

        #region Print support

        /// <summary>
        /// Builds a single fixed page: the project file name as a title, screenshots of all open
        /// graphic windows two per row, then a property table. Width and height are the page size
        /// in WPF units.
        /// </summary>
        public WpfFixedDocument GetPrintDocument(double width, double height)
        {
            // WPF units are 1/96 inch, so 96 is 1 inch and 72 is 0.75 inch. The bottom margin is
            // 0.
            double marginLeft = 96; // 1 inch
            double marginRight = 72; // 0.75 inch
            double marginTop = 72; // 0.75 inch

            WpfFixedDocument fd = new WpfFixedDocument();
            // The paginator and the fixed page both use the requested page size.
            fd.DocumentPaginator.PageSize = new System.Windows.Size(width, height);
            System.Windows.Documents.FixedPage page = new System.Windows.Documents.FixedPage();
            page.Width = fd.DocumentPaginator.PageSize.Width;
            page.Height = fd.DocumentPaginator.PageSize.Height;
            
            // main panel covers entire page area
            StackPanel main = new StackPanel();
            main.Orientation = System.Windows.Controls.Orientation.Vertical;
            main.Margin = new Thickness(marginLeft, marginTop, marginRight, 0);
            page.Children.Add(main);

            // An unsaved project has no file info, so the title is left out.
            if (m_Project.FileInfo != null)
            {
                // project file name
                TextBlock projectName = new TextBlock();
                projectName.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                projectName.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                projectName.Height = 32.0;
                projectName.FontSize = 18;
                projectName.Text = m_Project.FileInfo.Name;
                main.Children.Add(projectName);                
            }

            // graphic views in grid
            Grid views = new Grid();

            // figure out the column width 
            var allViews = UIEnvironment.Windows.OfType<GraphicWindow>();
            // With several views, each column gets half the width inside the margins. An 816-unit
            // page gives 816 - 168 = 648, so 324 per column. A single view gets the full 648.
            double columnWidth = allViews.Count() > 1 ? (width - (marginLeft + marginRight)) * 0.5 : (width - (marginLeft + marginRight));

            // add all windows
            int numberOfRows = 0;
            int numberofColumns = 0;
            foreach (GraphicWindow gw in allViews)
            {
                // insert row?
                if (numberOfRows >= views.RowDefinitions.Count)
                {
                    // Rows and columns are added only as needed, so at most two columns are
                    // created and one view uses only one.
                    views.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                }

                // insert column?
                if (numberofColumns >= views.ColumnDefinitions.Count)
                {
                    views.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                }

                // Every graphic window in the application is captured, including windows showing
                // other projects.
                Bitmap bitmap = gw.GraphicControl.ScreenShot(ScreenshotOptions.SaveCoordinateSystems | ScreenshotOptions.SaveViewpoint | ScreenshotOptions.ShowScale);
                // GetHbitmap creates a GDI bitmap that the caller must free, so DeleteObject runs
                // once the WPF copy has been made.
                IntPtr handle = bitmap.GetHbitmap();
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    handle, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                Win32.DeleteObject(handle);
                bitmap.Dispose();
                // fit to width
                double scale = columnWidth / image.Source.Width;
                // Scales the image to fit the column width. A 1296-pixel screenshot in a 324-unit
                // column is scaled by 0.25.
                image.LayoutTransform = new System.Windows.Media.ScaleTransform(scale, scale);
                image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                Grid.SetRow(image, numberOfRows);
                Grid.SetColumn(image, numberofColumns);
                views.Children.Add(image);

                // After the second column, the next view moves to column 0 of a new row.
                if (++numberofColumns == 2)
                {
                    numberofColumns = 0;
                    ++numberOfRows;
                }
            }
            main.Children.Add(views);


            // finally add any properties of the project
            Grid propPanel = new Grid();
            // Two auto-width columns, for property names and values.
            for (int i = 0; i < 2; ++i)
                propPanel.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = System.Windows.GridLength.Auto });
            // Row 0 holds the heading. AddRow appends property rows after it.
            propPanel.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
            double fontSize = 14;
            Thickness margin = new Thickness(0, 4, 8, 0);
                
            // property heading
            TextBlock tb = new TextBlock() { Text = GraphicCommandsResource.Properties, FontSize = fontSize, Margin = margin };
            propPanel.Children.Add(tb);

            // get properties of file info first (no problem if this is null for unsaved station)
            if (m_Project.FileInfo != null)
            {
                // File date and size appear only for saved projects. The date uses the current
                // culture's default format.
                AddRow(propPanel, GraphicCommandsResource.Date, m_Project.FileInfo.LastWriteTime.ToString(), fontSize, margin);
                AddRow(propPanel, GraphicCommandsResource.Size, FileServices.GetFileSizeString(m_Project.FileInfo.Length), fontSize, margin);
            }

            // then DocumentProperties technically belonging to the station file
            AddRow(propPanel, GraphicCommandsResource.Author, m_Project.DocumentInfo.Author, fontSize, margin);
            // Author, title, revision and comment rows are added only when their text is not
            // empty.
            AddRow(propPanel, GraphicCommandsResource.Title, m_Project.DocumentInfo.Title, fontSize, margin);
            AddRow(propPanel, GraphicCommandsResource.Revision, m_Project.DocumentInfo.Revision, fontSize, margin);
            AddRow(propPanel, GraphicCommandsResource.Comments, m_Project.DocumentInfo.Comments, fontSize, margin);

            // done
            main.Children.Add(propPanel);

            // add page to document
            System.Windows.Documents.PageContent pageContent = new System.Windows.Documents.PageContent();
            // A fixed document holds pages through PageContent, so the page is wrapped before it
            // is added.
            pageContent.Child = page;
            fd.Pages.Add(pageContent);

            return fd;
        }

        /// <summary>
        /// Appends a row to the grid with the title in column 0 and the text in column 1. If the
        /// text is null or empty, nothing is added.
        /// </summary>
        private void AddRow(Grid grid, string title, string text, double fontSize, Thickness margin)
        {
            if (string.IsNullOrEmpty(text))
                return;

            // The new row's index is the row count before adding, so with the heading row present,
            // the first property lands in row 1.
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());

            TextBlock tb = new TextBlock() { Text = title, FontSize = fontSize, Margin = margin };
            grid.Children.Add(tb);
            Grid.SetRow(tb, row);
            
            tb = new TextBlock() { Text = text, FontSize = fontSize, Margin = margin };
            grid.Children.Add(tb);
            Grid.SetRow(tb, row);
            Grid.SetColumn(tb, 1);
        }
        #endregion

    }
}
