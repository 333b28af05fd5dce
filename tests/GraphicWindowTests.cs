/*
 * Drives the 3D view window through its command ids: camera moves, representation and projection,
 * selection levels, jogging, new and closed views, drag and drop, and saved cameras. Every check
 * reads the window that DocumentWindow reports as active. Window and View are read anew on each
 * use, so after WindowNewView or a close they refer to the window that is then active. Commands
 * that Execute cannot reach are driven through Call and Update, which invoke the window's own
 * private handlers by reflection.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Stations.Rapid;
using ABBInternal.SpecialNodes;
using ABBInternal.StationLogic;
using RobotStudio.API.Internal;
using RobotStudio.UI.Graphics;
using Xunit;
using static GraphicCommands.Tests.TestHost;

namespace GraphicCommands.Tests
{
    /// <summary>The 3D view window as the host opens it, its commands run through the registry.</summary>
    public class GraphicWindowTests
    {
        /// <summary>
        /// Read on every use, so it follows whichever document window is active.
        /// </summary>
        static GraphicWindow Window => (GraphicWindow)DocumentWindow.ActiveDocumentWindow;
        static GraphicControl View => Window.GraphicControl;

        static readonly Vector3 Small = new Vector3(0.1, 0.1, 0.1);

        /// <summary>
        /// A tolerance of 1e-3 matches expectations written to four decimals.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).Length() < 1e-3);

        [Fact]
        public void RepresentationAndProjectionSetViewAndMenuImage()
        {
            NewStation();
            Assert.Matches("^Station1:Graphic View[0-9]+$", Window.Caption);
            Execute("ViewRepresentationWire");
            Execute("ViewProjectionOrthographic");
            Assert.Equal(GraphicRepresentation.Wire, View.Representation);
            Assert.True(Checked("ViewRepresentationWire"));
            // The popup menu takes the image of the chosen button.
            Assert.Same(CommandBarButton.FromID("ViewRepresentationWire").Image, CommandBarPopup.FromID("MenuRepresentation").Image);
            Assert.Equal(GraphicProjection.Orthographic, View.Projection);
            Assert.Same(CommandBarButton.FromID("ViewProjectionOrthographic").Image, CommandBarPopup.FromID("MenuProjection").Image);
        }

        [Fact]
        public void ZoomRotatePanDirectionsAndCentreMoveTheCamera()
        {
            NewStation(); // camera from (5,-5,5) at the origin
            Execute("ViewZoomIn");
            // Zoom in moves the camera to 80 % of its distance from the target: (5, -5, 5) becomes
            // (4, -4, 4). Zooming out scales back by 1.25.
            Near(new Vector3(4, -4, 4), View.LookFrom);
            Execute("ViewZoomOut");
            Near(new Vector3(5, -5, 5), View.LookFrom);
            Execute("ViewRotateLeft"); // 20 degrees about Z
            // Rotating (5, -5) by 20°: x = 5cos20 + 5sin20 = 6.4086, y = 5sin20 − 5cos20 =
            // −2.9884. The height stays at 5.
            Near(new Vector3(6.4086, -2.9884, 5), View.LookFrom);
            Execute("ViewPanRight"); // 20 % of the distance
            // The distance is √75 ≈ 8.660, so the target moves 1.732 sideways. The move is
            // perpendicular to the horizontal view direction, since (0.7320, 1.5698) · (−6.4086,
            // 2.9884) ≈ 0.
            Near(new Vector3(0.7320, 1.5698, 0), View.LookAt);
            foreach (var (id, from) in new[] { ("ViewViewFront", Vector3.XVector), ("ViewViewBack", -Vector3.XVector), ("ViewViewRight", Vector3.YVector),
                ("ViewViewLeft", -Vector3.YVector), ("ViewViewTop", Vector3.ZVector), ("ViewViewBottom", -Vector3.ZVector) })
            {
                Execute(id);
                // Each standard view puts the camera on its axis at √75 ≈ 8.660 from the origin,
                // the starting distance, despite the earlier pan.
                Near(from * new Vector3(5, 5, 5).Length(), View.LookFrom);
            }
            // Simulates a pick at (1, 2, 0). Centring then aims the camera at that point.
            GraphicPicker.RaisePick(null, new Vector3(1, 2, 0));
            Execute("ViewViewCenter");
            Near(new Vector3(1, 2, 0), View.LookAt);
        }

        [Fact]
        public void ExamineSelectedObjectOrWorkObjectFrameThenUnexamine()
        {
            Station station = NewStation();
            Assert.False(Enabled("ViewExamine"));
            Select(AddPart(station, "A", Small, new Vector3(1, 0, 0)));
            Execute("ViewExamine");
            // The target moves to the part's position.
            Near(new Vector3(1, 0, 0), View.LookAt);
            Execute("ViewUnexamine");
            Assert.False(Enabled("ViewUnexamine"));
            var wobj = new RsWorkObject();
            wobj.UserFrame.Matrix = new Matrix4(new Vector3(0, 0, 2));
            Select(new SpecialNodeWobjObjectFrame(wobj));
            Execute("ViewExamine");
            // A work object's object-frame node is examined at its global position, which includes
            // the user frame offset of (0, 0, 2).
            Near(new Vector3(0, 0, 2), View.LookAt);
            Assert.True(Enabled("ViewUnexamine"));
        }

        [Fact]
        public void SelectionLevelsToggleWithinTheirMasks()
        {
            NewStation(); // Part | Target
            Execute("ViewSelectionLevelAssembly");
            Assert.Equal(SelectionModes.Assembly | SelectionModes.Target, View.Picker.SelectionMode);
            Execute("ViewSelectionLevelPath");
            Execute("ViewSelectionLevelInstruction");
            // Assembly replaces Part, and Instruction replaces Path, while Target stays. Levels
            // from separate masks combine.
            Assert.Equal(SelectionModes.Assembly | SelectionModes.Target | SelectionModes.Instruction, View.Picker.SelectionMode);
            Execute("ViewSelectionLevelInstruction");
            Execute("ViewSelectionLevelTarget");
            // Running an active level again clears it: Instruction and then Target go, leaving
            // Assembly.
            Assert.Equal(SelectionModes.Assembly, View.Picker.SelectionMode);
        }

        [Fact]
        public void JogModesNeedAMechanismOrARunningConnectedController()
        {
            Station station = NewStation();
            Assert.False(Enabled("ViewFreehandModeJogJoint"));
            station.GraphicComponents.Add(new Mechanism());
            var ctrl = new RsIrc5Controller { SystemState = SystemState.Run };
            station.Irc5Controllers.Add(ctrl);
            // Even with a mechanism present, a controller that runs but is not connected leaves
            // jogging disabled.
            Assert.False(Enabled("ViewFreehandModeJogLinear"));
            ctrl.ControllerConnection.State = ApiControllerConnectionState.Connected;
            Assert.True(Enabled("ViewFreehandModeJogReorient"));
            View.Picker.SelectionMode = SelectionModes.Assembly | SelectionModes.Path;
            Execute("ViewFreehandModeJogJoint");
            Assert.Equal(FreehandMode.JogJoint, View.Picker.FreehandMode);
            // Joint jogging switches Assembly to Part and keeps Path.
            Assert.Equal(SelectionModes.Part | SelectionModes.Path, View.Picker.SelectionMode);
            Execute("ViewFreehandModeJogJoint");
            Assert.Equal(FreehandMode.None, View.Picker.FreehandMode);
        }

        [Fact]
        public void NewViewCopiesSettingsAndResetReloadsDefaults()
        {
            NewStation();
            string first = Window.Caption;
            Execute("ViewRepresentationWire");
            Execute("ViewZoomIn");
            Execute("WindowNewView");
            // The caption number is parsed from after the last 'w' of "View". The new view's
            // number is one higher.
            Assert.Equal("Station1:Graphic View" + (int.Parse(first.Substring(first.LastIndexOf('w') + 1)) + 1), Window.Caption);
            Assert.Equal(GraphicRepresentation.Wire, View.Representation);
            // The new view copies the zoomed camera as well as the representation.
            Near(new Vector3(4, -4, 4), View.LookFrom);
            Execute("ViewResetGraphics");
            Assert.Equal(GraphicRepresentation.Surface, View.Representation);
            Near(new Vector3(5, -5, 5), View.LookFrom);
        }

        [Fact]
        public void RightClickShowsContextMenuForSelectedTypes()
        {
            Station station = NewStation();
            Select(AddPart(station, "A", Small, new Vector3()), new RsTarget());
            View.RaiseMouseUp(new MouseEventArgs(MouseButtons.Right, 1, 10, 20, 0));
            // The context menu is raised for the types in the selection, in selection order.
            Assert.Equal(new object[] { typeof(Part), typeof(RsTarget) }, UIEnvironment.ContextMenuObjects);
        }

        [Fact]
        public void DragShowsFloorMarkerLeaveRemovesItDropHandsThePointOn()
        {
            NewStation();
            // The log is cleared so the drop message can be read with Single.
            Logger.Messages.Clear();
            void Drag(string kind, int x, int y)
            {
                var p = View.PointToScreen(new System.Drawing.Point(x, y));
                View.RaiseDrag(kind, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { "lib.rslib" }), 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.None));
            }
            // The second drag at (510, 190) is 110 px right of and 110 px above the centre, so the
            // marker sits at (0.11, 0.11, 0) m.
            Drag("over", 500, 200); // a pixel is a millimetre from the view's centre (400, 300)
            Drag("over", 510, 190);
            Assert.Equal("X 110.00mm Y 110.00mm", View.TemporaryGraphics.Items.Single(g => g.Kind == "Text").Text);
            Near(new Vector3(0.11, 0.11, 0), View.TemporaryGraphics.Items.Single(g => g.Kind == "Sphere").Points[0]);
            Drag("leave", 0, 0);
            // Leaving the view removes the text label and the sphere.
            Assert.Empty(View.TemporaryGraphics.Items);
            Drag("over", 450, 250);
            Drag("drop", 450, 250);
            Assert.Empty(View.TemporaryGraphics.Items);
            // The drop at (450, 250) maps to 0.05 m on both axes, and the path and point are
            // passed on to the import.
            Assert.Equal("Imported lib.rslib at [0.0500 0.0500 0.0000]", Logger.Messages.Single().Text);
        }

        [Fact]
        public void ClosingTheLastViewClosesTheProjectUnlessThatFails()
        {
            Station station = NewStation();
            Execute("WindowNewView");
            // Another view is still open, so the project stays.
            Window.Close();
            Assert.Same(station, Project.ActiveProject);
            KeepProject = true;
            // While KeepProject is set, closing the last view fails and the window stays open.
            Window.Close();
            KeepProject = false;
            Assert.Single(UIEnvironment.Windows);
            Window.Close();
            Assert.Null(Project.ActiveProject);
            Assert.Empty(UIEnvironment.Windows);
            // Reads the private event field of a shared button by reflection. No handler may still
            // point at a closed GraphicWindow. The null coalescing covers the case of no handlers
            // at all.
            var handlers = (System.Delegate)typeof(CommandBarButton).GetField("UpdateCommandUI", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CommandBarButton.FromID("ViewZoomIn"));
            Assert.DoesNotContain(handlers?.GetInvocationList() ?? new System.Delegate[0], h => h.Target is GraphicWindow);
        }

        [Fact]
        public void SavedViewLoadsOnInitAndNamesTheWindow()
        {
            Station station = NewStation();
            station.Cameras.Add(new Camera { Name = "Top", LookFrom = new Vector3(0, 0, 9), LookAt = new Vector3(1, 0, 0) });
            // Opens a window on saved camera 0. The window takes the camera's name and view.
            UIEnvironment.Windows.Add(new GraphicWindow(station, 0));
            Assert.Equal("Top", Window.Caption);
            Near(new Vector3(0, 0, 9), View.LookFrom);
        }

        [Fact]
        public void ShallowSelectionTipShownOnce()
        {
            NewStation();
            UIEnvironment.HideNotificationArea();
            StationsHelper.NotifyBoxSelection();
            Assert.Equal("Click on smart component when performing shallow selection.", UIEnvironment.NotificationText);
            UIEnvironment.HideNotificationArea();
            // Shown a second time, the tip does not reappear.
            StationsHelper.NotifyBoxSelection();
            Assert.Null(UIEnvironment.NotificationText);
        }

        // Snap modes, freehand reference, Move/Rotate and the multi-robot jog list lie behind the edition gate
        // (FeatureLevel.Extreme), which stays in force: these tests begin behind it and call the window's own
        // update/execute code for those ids (OnUpdateCommand/OnExecuteCommand, the robotList_* handlers).
        static object Call(string method, params object[] args) =>
            typeof(GraphicWindow).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Window, args);

        /// <summary>
        /// Reflection writes the out parameter back into the argument array, so args[1] holds the
        /// checked state after the call.
        /// </summary>
        static bool Update(string id, out bool isChecked)
        {
            var args = new object[] { id, false };
            bool enabled = (bool)Call("OnUpdateCommand", args);
            isChecked = (bool)args[1];
            return enabled;
        }

        [Fact]
        public void BehindTheGateSnapModesAndFreehandReference()
        {
            Station station = NewStation();
            // Through the registry, the gated command is disabled.
            Assert.False(Enabled("ViewSnapModeGrid"));
            Call("OnExecuteCommand", "ViewSnapModeGravity");
            Assert.Equal(SnapMode.FaceGravity, View.Picker.SnapMode);
            View.Picker.SelectionMode = SelectionModes.Target;
            // Updating gravity snap while only targets can be picked disables it and also resets
            // the snap mode to None.
            Assert.False(Update("ViewSnapModeGravity", out bool isChecked));
            Assert.Equal(SnapMode.None, View.Picker.SnapMode);
            Call("OnExecuteCommand", "ViewSnapModeGrid");
            // Running grid twice turns it on and then off again.
            Call("OnExecuteCommand", "ViewSnapModeGrid");
            Assert.Equal(SnapMode.None, View.Picker.SnapMode);

            Call("OnExecuteCommand", "ViewFreehandRefUCS");
            // The UCS reference selects the third combo entry.
            Assert.Equal(2, ((CommandBarComboBox)UIEnvironment.CommandBarControls["ComboFreehandReference"]).SelectedIndex);
            Call("OnExecuteCommand", "ViewFreehandRefTool");
            Assert.False(Update("ViewFreehandRefTool", out isChecked));
            // With no active tool, the tool reference is refused and the view falls back to
            // Global.
            Assert.Equal(FreehandReference.Global, View.Picker.FreehandReference);
            station.ActiveTask = new RsTask { ActiveTool = new RsToolData() };
            Assert.True(Update("ViewFreehandRefTool", out isChecked));
            Project.ActiveProject = new Project(); // not a station
            // Work object reference needs a station as the active project.
            Assert.False(Update("ViewFreehandRefWobj", out isChecked));
        }

        [Fact]
        public void BehindTheGateMoveRotateAndMultiRobotJogList()
        {
            Station station = NewStation();
            View.Picker.SelectionMode = SelectionModes.Surface;
            // Move is refused while only surfaces can be picked.
            Assert.False(Update("ViewFreehandModeMove", out bool isChecked));
            var mech = new Mechanism { Name = "R" };
            station.GraphicComponents.Add(mech);
            var link = new Link();
            mech.GraphicComponents.Add(link);
            Select(link);
            // A link inside a mechanism cannot be moved or rotated freely. A part can.
            Assert.False(Update("ViewFreehandModeRotate", out isChecked));
            Select(AddPart(station, "A", Small, new Vector3()));
            Assert.True(Update("ViewFreehandModeRotate", out isChecked));
            Call("OnExecuteCommand", "ViewFreehandModeMove");
            Assert.Equal(FreehandMode.Move, View.Picker.FreehandMode);

            var ctrl = new RsIrc5Controller { SystemState = SystemState.Run };
            ctrl.Tasks.Add(new RsTask { Mechanism = mech });
            station.Irc5Controllers.Add(ctrl);
            // One task holding the only mechanism is not enough. A second task enables multi-robot
            // jogging.
            Assert.False(Update("ViewFreehandJogMultiRobot", out isChecked));
            ctrl.Tasks.Add(new RsTask());
            Assert.True(Update("ViewFreehandJogMultiRobot", out isChecked));
            Call("OnExecuteCommand", "ViewFreehandJogMultiRobot");
            Assert.True(View.Picker.MultiJog);
            var e = new DisplayCommandGroupEventArgs();
            Call("robotList_DisplayCommandGroup", null, e);
            // The list offers robot R with its third item set to true.
            Assert.Equal(("R", true), (e.Items.Single().Item1, e.Items.Single().Item3));
            Call("robotList_ExecuteCommand", null, new CommandGroupExecuteCommandEventArgs(mech));
            // Choosing R in the list adds it to the excluded set.
            Assert.Contains(mech, View.Picker.MultiJogExclude.Cast<object>());
            GraphicWindow first = Window;
            Execute("WindowNewView"); // only the active view lists the robots
            e = new DisplayCommandGroupEventArgs();
            typeof(GraphicWindow).GetMethod("robotList_DisplayCommandGroup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(first, new object[] { null, e });
            // The first view is no longer active, so its handler lists nothing.
            Assert.Empty(e.Items);
        }
    }
}
