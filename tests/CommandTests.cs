/*
 * Runs the station's graphic commands by id and checks what each leaves behind: enabled and
 * checked state, the objects changed, log messages, the active tool and the options page opened.
 * Each test starts from NewStation, sets the selection a command depends on, and only then reads
 * Enabled or runs Execute. Some commands need an earlier one, such as ModifyApplyOrientation,
 * which works only after ModifyCopyOrientation has stored a rotation. The tests share static UI
 * state: the active view, the selection, the ObjectBrowser tool host, the logger and the graphics
 * capabilities. Tests that change a shared static put it back in a finally block.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.SpecialNodes;
using ABBInternal.StudioAppFramework;
using RobotStudio.API.Internal;
using RobotStudio.UI.Graphics;
using Xunit;
using static GraphicCommands.Tests.TestHost;

namespace GraphicCommands.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Edge lengths of every box made by BoxPart.
        /// </summary>
        static readonly Vector3 Box = new Vector3(0.1, 0.1, 0.1);
        /// <summary>
        /// Type name of the tool active in the ObjectBrowser host. It is null when no tool is
        /// active, so tests can compare it with a plain string.
        /// </summary>
        static string Tool => ToolControlManager.FindToolHost("ObjectBrowser").ActiveTool?.GetType().Name;
        static GraphicControl View => GraphicControl.ActiveGraphicControl;

        /// <summary>
        /// Returns the same instance it added, so a call can be nested inside another Add or
        /// BoxPart and still keep its exact type.
        /// </summary>
        static T Add<T>(IHasGraphicComponents owner, T gc) where T : GraphicComponent
        {
            owner.GraphicComponents.Add(gc);
            return gc;
        }

        /// <summary>
        /// Every part made here is named "B". The RemoveGeometry test relies on that name in its
        /// log check.
        /// </summary>
        static Part BoxPart(IHasGraphicComponents owner)
        {
            Part p = Add(owner, new Part { Name = "B" });
            p.AddBox(Box);
            return p;
        }

        /// <summary>
        /// Compares the three axis vectors and the translation separately, each within 1e-9.
        /// Rotations built from angles carry rounding, so exact matrix equality would fail.
        /// </summary>
        static void Near(Matrix4 expected, Matrix4 actual)
        {
            foreach (Axis a in new[] { Axis.X, Axis.Y, Axis.Z })
                Assert.True(expected.GetAxisVector(a).Distance(actual.GetAxisVector(a)) < 1e-9);
            Assert.True(expected.Translation.Distance(actual.Translation) < 1e-9);
        }

        // CreateCommands.cs
        [Fact]
        public void CreateComponentGroupAddsInStationOrSelectedGroupAndSelectsIt()
        {
            Station station = NewStation();
            var group = Add(station, new GraphicComponentGroup());
            var library = Add(station, new GraphicComponentLibrary());
            var browser = new Window { Id = "ObjectBrowser" };
            UIEnvironment.Windows.Add(browser);
            Window.ActiveWindow = null;
            // Three rounds: nothing selected, a plain group selected, and a library selected. Only
            // the plain group becomes the parent; the other two rounds put the new group in the
            // station.
            foreach (ProjectObject selected in new ProjectObject[] { null, group, library })
            {
                // An empty array is passed rather than null, so the selection is cleared.
                Select(selected == null ? new object[0] : new object[] { selected });
                Execute("CreateComponentGroup");
                // Single() throws unless the command left exactly the new group selected.
                var made = (GraphicComponentGroup)Selection.SelectedObjects.Single();
                Assert.Same(selected == group ? group : (ProjectObject)station, made.Parent);
            }
            // ActiveWindow was cleared before the loop, so this proves that the command brought
            // the browser window forward.
            Assert.Same(browser, Window.ActiveWindow);
            // The group made inside group is not in station.GraphicComponents. The groups made in
            // the first and third rounds must carry two different names starting with
            // "GraphicComponentGroup".
            Assert.Equal(2, station.GraphicComponents.Select(g => g.Name).Distinct().Count(n => n.StartsWith("GraphicComponentGroup")));
        }

        [Fact]
        public void CreateCollisionSetSelectsItAndCollisionOptionsOpenItsPage()
        {
            Station station = NewStation();
            Execute("CreateCollisionSet");
            Execute("CreateCollisionSet");
            // The second set is the one selected, and its name must differ from the first set's
            // name.
            Assert.Same(station.CollisionSets[1], Selection.SelectedObjects.Single());
            Assert.NotEqual(station.CollisionSets[0].Name, station.CollisionSets[1].Name);
            Execute("CollisionOptions");
            Assert.Equal("Collision", UIEnvironment.ApplicationMenu.OpenOptionsPage);
        }

        [Fact]
        public void MarkupCommandsShowTheirTools()
        {
            Station station = NewStation();
            Execute("CreateMarkup");
            Assert.Equal("CreateMarkupTool", Tool);
            // No markup is selected yet, so modifying one is not offered.
            Assert.False(Enabled("ModifyMarkup"));
            var markup = new Markup();
            station.Markups.Add(markup);
            Select(markup);
            Execute("ModifyMarkup");
            Assert.Equal("ModifyMarkupTool", Tool);
        }

        // CopyApplyOrientation.cs
        [Fact]
        public void ApplyOrientationTurnsEachObjectInPlaceInOneUndoStep()
        {
            Station station = NewStation();
            // Source rotation of 0.5 rad about Z. It is copied once and then applied to five
            // different frame kinds.
            Matrix4 rot = new Matrix4(Vector3.ZVector, 0.5);
            Part source = BoxPart(station);
            source.Transform.Matrix = rot;
            Select(source);
            Execute("ModifyCopyOrientation");

            Part part = BoxPart(station);
            var target = new RsTarget();
            RsWorkObject wobj = new RsWorkObject(), other = new RsWorkObject();
            var tool = new RsToolData();
            // Five kinds of frame: a part transform, a target frame, a work object's user frame, a
            // second work object's object frame, and a tool frame.
            Transform[] frames = { part.Transform, target.Transform, wobj.UserFrame, other.ObjectFrame, tool.Frame };
            for (int i = 0; i < frames.Length; i++)
                frames[i].Matrix = new Matrix4(new Vector3(i, 1, 2));
            // The second work object is selected through its object-frame node, so its ObjectFrame
            // is the frame that must turn.
            Select(part, target, wobj, new SpecialNodeWobjObjectFrame(other), tool);
            // The step count is recorded so that the next assert proves all five changes went into
            // one undo step.
            int steps = Project.UndoContext.StepCount;
            Execute("ModifyApplyOrientation");
            Assert.Equal(steps + 1, Project.UndoContext.StepCount);
            for (int i = 0; i < frames.Length; i++)
            {
                // The expected frame has the copied rotation but keeps its own translation. For i
                // = 4 that is a 0.5 rad turn about Z at (4, 1, 2).
                Matrix4 expected = rot;
                expected.Translation = new Vector3(i, 1, 2);
                Near(expected, frames[i].GlobalMatrix);
            }
            // One undo must restore all five frames, which shows they were grouped.
            Project.UndoContext.Undo();
            for (int i = 0; i < frames.Length; i++)
                Near(new Matrix4(new Vector3(i, 1, 2)), frames[i].GlobalMatrix);
        }

        [Fact]
        public void ApplyOrientationRefusesReservedLibraryAndMechanismObjectsAndForgetsOnProjectChange()
        {
            Station station = NewStation();
            // Nothing is selected yet, so there is nothing to copy from.
            Assert.False(Enabled("ModifyCopyOrientation"));
            Part part = BoxPart(station);
            Select(part);
            Execute("ModifyCopyOrientation");
            var wobj0 = new RsWorkObject { Name = "wobj0" };
            // Refused objects: the reserved wobj0 and its object-frame node, the reserved tool0, a
            // part inside a library, and a link inside a mechanism.
            object[] refused = { wobj0, new SpecialNodeWobjObjectFrame(wobj0), new RsToolData { Name = "tool0" },
                BoxPart(Add(station, new GraphicComponentLibrary())), Add(Add(station, new Mechanism()), new Link()) };
            foreach (object o in refused)
            {
                // Each refused object is paired with the valid part. One refused object is enough
                // to disable the whole command.
                Select(part, o);
                Assert.False(Enabled("ModifyApplyOrientation"));
            }
            Select(part);
            Assert.True(Enabled("ModifyApplyOrientation"));
            // Switching the active project away and back drops the copied rotation, so apply is
            // disabled again even though the part is still selected.
            Project.ActiveProject = new Station();
            Project.ActiveProject = station;
            Assert.False(Enabled("ModifyApplyOrientation"));
        }

        [Fact]
        public void ApplyOrientationFailureRollsBackAndLogsError()
        {
            Station station = NewStation();
            Part source = BoxPart(station);
            // A rotation of 1 rad about X. If the part kept it, the identity check below would
            // fail.
            source.Transform.Matrix = new Matrix4(Vector3.XVector, 1);
            Select(source);
            Execute("ModifyCopyOrientation");
            Part part = BoxPart(station);
            // an object frame node whose parent is not a work object: applying to it throws
            Select(part, new SpecialNodeWobjObjectFrame(new RsTarget()));
            Execute("ModifyApplyOrientation");
            // The part still has the identity frame, so no partial change survives the failure.
            Near(Matrix4.Identity, part.Transform.GlobalMatrix);
            Assert.Equal(LogMessageSeverity.Error, Logger.Messages.Last().Severity);
            Assert.Contains("orientation", Logger.Messages.Last().Text);
        }

        // GeometryCommands.cs
        [Fact]
        public void RemoveGeometryEmptiesEachSelectedComponentAndLogsIt()
        {
            Station station = NewStation();
            Part part = BoxPart(station);
            var group = Add(station, new GraphicComponentGroup { Name = "G" });
            Part inGroup = BoxPart(group);
            Part empty = Add(station, new Part());
            Select(empty);
            // A part without geometry gives the command nothing to remove.
            Assert.False(Enabled("RemoveGeometry"));
            // Parts inside a library cannot be changed, so the command stays disabled.
            Select(BoxPart(Add(station, new GraphicComponentLibrary())));
            Assert.False(Enabled("RemoveGeometry"));
            // Messages logged so far are skipped, so only this command's messages are checked.
            int logged = Logger.Messages.Count;
            Select(part, group, empty);
            Execute("RemoveGeometry");
            Assert.False(part.HasGeometry || inGroup.HasGeometry);
            // One message per selected component that had geometry, ending with that component's
            // name. The group's message says "G" even though its child is named "B". The empty
            // part adds no message.
            Assert.Equal(new[] { "B", "G" }, Logger.Messages.Skip(logged).Select(m => m.Text.Split(' ').Last()));
        }

        [Fact]
        public void InvertReversesSelectedFacesAndNothingElse()
        {
            Station station = NewStation();
            Part part = BoxPart(station);
            Face face = part.Bodies[0].Shells[0].Faces[0];
            Select(face, part);
            // A face mixed with a part disables the command. Only a selection made of faces alone
            // is accepted.
            Assert.False(Enabled("Invert"));
            Select(BoxPart(Add(station, new GraphicComponentLibrary())).Bodies[0].Shells[0].Faces[0]);
            Assert.False(Enabled("Invert"));
            Select(face);
            Execute("Invert");
            // Only the selected first face is reversed. The second face of the same shell is
            // unchanged.
            Assert.Equal(new[] { true, false }, part.Bodies[0].Shells[0].Faces.Take(2).Select(f => f.NormalReversed));
        }

        // PickingEnabled.cs
        [Fact]
        public void PickingAndDetectableToggleAndShowTheFlagDetectableIntoChildren()
        {
            Station station = NewStation();
            var group = Add(station, new GraphicComponentGroup());
            Part child = BoxPart(group);
            Select(group);
            Execute("ViewPickingEnabled");
            // Picking is switched off on the group and the command shows unchecked, yet the child
            // keeps picking enabled: this flag does not reach children.
            Assert.False(group.PickingEnabled || Checked("ViewPickingEnabled"));
            Assert.True(child.PickingEnabled);
            Execute("ModifyDetectable");
            // Detectable, unlike picking, is carried down to the child. The second run turns it
            // back on for both.
            Assert.False(group.Detectable || child.Detectable || Checked("ModifyDetectable"));
            Execute("ModifyDetectable");
            Assert.True(child.Detectable && Checked("ModifyDetectable"));
        }

        // ShowZones.cs
        [Fact]
        public void ZoneCommandsActOnAllSelectedPathProcedures()
        {
            Station station = NewStation();
            // b starts at Controller and a keeps its default, so the two procedures start out
            // different.
            RsPathProcedure a = new RsPathProcedure(), b = new RsPathProcedure { ZoneVisualization = ZoneVisualization.Controller };
            Select(a, BoxPart(station));
            // A part in the selection disables both zone commands.
            Assert.False(Enabled("PathShowProgrammedZones") || Enabled("PathShowActualZones"));
            Select(a, b);
            Assert.False(Checked("PathShowActualZones"));
            Execute("PathShowActualZones");
            Assert.True(Checked("PathShowActualZones"));
            Execute("PathShowProgrammedZones");
            // Programmed and actual are exclusive: choosing programmed clears the actual check.
            Assert.True(Checked("PathShowProgrammedZones") && !Checked("PathShowActualZones"));
            Execute("PathShowProgrammedZones");
            // Running the checked mode again turns zones off on every selected procedure.
            Assert.Equal(new[] { ZoneVisualization.None, ZoneVisualization.None }, new[] { a.ZoneVisualization, b.ZoneVisualization });
        }

        // ShowSpeeds.cs
        [Fact]
        public void ShowSpeedsActsOnAllSelectedPathProcedures()
        {
            Station station = NewStation();
            RsPathProcedure a = new RsPathProcedure(), b = new RsPathProcedure { ShowSpeeds = true };
            // A selection that includes a part disables the command, even though b is a path
            // procedure.
            Select(b, BoxPart(station));
            Assert.False(Enabled("PathShowSpeeds"));
            Select(a, b);
            // a is off and b is on, so the mixed selection shows unchecked. Running the command
            // then turns both on.
            Assert.False(Checked("PathShowSpeeds"));
            Execute("PathShowSpeeds");
            Assert.True(a.ShowSpeeds && b.ShowSpeeds && Checked("PathShowSpeeds"));
            Execute("PathShowSpeeds");
            Assert.False(a.ShowSpeeds || b.ShowSpeeds);
        }

        // LightCommands.cs
        [Fact]
        public void CreateLightNeedsAdvancedLightingAndSelectsAndEditsTheNewLight()
        {
            Station station = NewStation();
            // Light creation needs advanced lighting on the active view.
            View.AdvancedLighting = false;
            Assert.False(Enabled("CreateSpotLight"));
            View.AdvancedLighting = true;
            Execute("CreateSpotLight");
            Light spot = station.Lights.Last();
            Assert.Same(spot, Selection.SelectedObjects.Single());
            Assert.Equal("EditLight", Tool);
            // A new spot light is enabled and casts shadows. The infinite light made next does not
            // cast shadows.
            Assert.True(spot.Enabled && spot.CastShadows);
            Execute("CreateInfiniteLight");
            Assert.False(station.Lights.Last().CastShadows);
            // The tool is cleared first, so the next assert proves that LightProperties opened the
            // editor again.
            ToolControlManager.FindToolHost("ObjectBrowser").ActiveTool = null;
            Execute("LightProperties");
            Assert.Equal("EditLight", Tool);
            Execute("ResetLights");
            // Resetting removes the lights added above and leaves a single light.
            Assert.Single(station.Lights);
        }

        [Fact]
        public void LightEnabledReappliesTheMaximaWithAWarningEach()
        {
            Station station = NewStation();
            Execute("CreateSpotLight");
            Light spot = station.Lights.Last();
            // Adds MaxLightCount - 1 point lights after the spot light. The assert below expects
            // the last one to be created disabled, so the enabled limit is already reached.
            for (int i = 2; i <= Light.MaxLightCount; i++)
                Execute("CreatePointLight");
            // lastOn is the light created just before extra. It is the light expected to give way
            // when extra is turned on.
            Light extra = station.Lights.Last(), lastOn = station.Lights[station.Lights.Count - 2];
            Assert.False(extra.Enabled);
            // Gives extra a shadow so that enabling it also runs into the shadow limit held by the
            // spot light.
            extra.CastShadows = true;
            int logged = Logger.Messages.Count;
            Select(extra);
            Execute("LightEnabled");
            Assert.True(extra.Enabled && Checked("LightEnabled"));
            // Turning extra on disables lastOn and takes the shadow from the spot light. Each of
            // the two adjustments logs its own warning.
            Assert.False(lastOn.Enabled || spot.CastShadows);
            Assert.Equal(2, Logger.Messages.Skip(logged).Count(m => m.Severity == LogMessageSeverity.Warning));
            Execute("LightEnabled");
            Assert.False(extra.Enabled);
        }

        // EditGraphics.cs
        [Fact]
        public void EditGraphicsShowsAndActivatesTheGraphicsTabAndCloseGraphicsHidesIt()
        {
            NewStation();
            // The contextual tab group looked up for the "Graphics" selection type.
            RibbonContextTabGroup tabs = RibbonContextTabGroup.FromSelectionType("Graphics");
            Execute("EditGraphics");
            Assert.Contains(tabs, UIEnvironment.VisibleRibbonContextualTabs);
            // The command also switches to the group's first tab, not only shows the group.
            Assert.Same(tabs.RibbonTabs[0], UIEnvironment.ActiveRibbonTab);
            Execute("CloseGraphics");
            Assert.DoesNotContain(tabs, UIEnvironment.VisibleRibbonContextualTabs);
        }

        [Fact]
        public void ViewCommandsChangeTheActiveView()
        {
            NewStation();
            GraphicControl gc = View;
            // Each view command id is paired with the view flag it should invert.
            var toggles = new (string, Func<bool>)[]
            {
                ("ViewAdvancedLighting", () => gc.AdvancedLighting), ("ViewShowFloor", () => gc.ShowFloor),
                ("ViewShowUCS", () => gc.ShowUCSGrid), ("ViewShowUCSFrame", () => gc.ShowUCSFrame),
                ("ViewShowCsys", () => gc.ShowCoordinateSystem), ("ViewShowButtons", () => gc.ShowButtons),
                ("ViewAutoTransparency", () => gc.AutoTransparency),
            };
            foreach (var (id, flag) in toggles)
            {
                bool before = flag();
                Execute(id);
                Assert.NotEqual(before, flag());
                // The button's checked state must follow the new flag value.
                Assert.Equal(flag(), Checked(id));
            }
            Execute("ViewResetFloorSize");
            // A reset floor is a 2 × 2 square centred on the origin.
            Assert.Equal(new RectangleF(-1, -1, 2, 2), gc.FloorSize);
            Execute("ViewGraphicOptions");
            Assert.Equal("GraphicAppearance", UIEnvironment.ApplicationMenu.OpenOptionsPage);
            Execute("StereoSettings");
            Assert.Equal("Stereo", UIEnvironment.ApplicationMenu.OpenOptionsPage);
        }

        [Fact]
        public void BackgroundColorTakesTheDialogColourOnOk()
        {
            NewStation();
            View.BackColor = Color.Red;
            // the plain panel of the colour dialog holds the colour it returns
            Action<Form> blue = f => All(f).First(k => k.GetType() == typeof(Panel)).BackColor = Color.Blue;
            // Cancel must leave the red background untouched.
            Answer(DialogResult.Cancel, blue, () => Execute("ViewBackgroundColor"));
            Assert.Equal(Color.Red, View.BackColor);
            Answer(DialogResult.OK, blue, () => Execute("ViewBackgroundColor"));
            // ARGB values are compared because Color equality also compares whether a colour is a
            // named colour, and a colour read back from the view may not be one.
            Assert.Equal(Color.Blue.ToArgb(), View.BackColor.ToArgb());
        }

        [Fact]
        public void StereoCommandsSwitchModesWithAHeadsetAndOffRestoresTheView()
        {
            Station station = NewStation();
            GraphicControl gc = View;
            Vector3 from = gc.LookFrom, at = gc.LookAt;
            Execute("StereoModeOff"); // already off: the view stays
            Assert.Equal(new[] { from, at }, new[] { gc.LookFrom, gc.LookAt });
            // The available stereo modes are a shared list, cleared in finally so that later tests
            // see no headsets.
            var modes = ApiServices.Graphics.AvailableStereoModes;
            modes.Add(GraphicStereoMode.OculusRift);
            modes.Add(GraphicStereoMode.OpenVR);
            try
            {
                // With both headsets listed, both commands pick OculusRift and set the camera
                // height to 1.6.
                foreach (string on in new[] { "StereoModeOculusRift", "StereoModeVR" })
                {
                    Execute(on);
                    Assert.Equal(GraphicStereoMode.OculusRift, gc.StereoMode);
                    Assert.Equal(1.6, gc.LookFrom.z);
                    Assert.True(Checked("StereoModeVR"));
                    // For the Oculus round, VR is run again to turn stereo off; for the VR round,
                    // Off is run. Either way the earlier camera must come back.
                    Execute(on == "StereoModeVR" ? "StereoModeOff" : "StereoModeVR");
                    Assert.Equal(GraphicStereoMode.Off, gc.StereoMode);
                    Assert.Equal(new[] { from, at }, new[] { gc.LookFrom, gc.LookAt });
                }
                // Without OculusRift, VR falls back to OpenVR. The VR frame then places the
                // camera.
                modes.Remove(GraphicStereoMode.OculusRift);
                var frame = new Frame { Name = "VR" };
                station.Frames.Add(frame);
                // Frame at (2, 3, 1) whose X axis points along world Y.
                frame.Transform.Matrix = new Matrix4(new Vector3(0, 1, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, 1), new Vector3(2, 3, 1));
                Execute("StereoModeVR");
                // the command waits before it starts OpenVR: let it go on
                for (int i = 0; i < 300 && gc.StereoMode != GraphicStereoMode.OpenVR; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.Equal(GraphicStereoMode.OpenVR, gc.StereoMode);
                // The camera takes the frame's position with z dropped, giving (2, 3, 0). It looks
                // one unit along the frame's X axis, to (2, 4, 0).
                Assert.Equal(new[] { new Vector3(2, 3, 0), new Vector3(2, 4, 0) }, new[] { gc.LookFrom, gc.LookAt });
                // Running the active mode's command again turns stereo off and restores the saved
                // camera.
                Execute("StereoModeOpenVR");
                Assert.Equal(new[] { from, at }, new[] { gc.LookFrom, gc.LookAt });
            }
            finally
            {
                modes.Clear();
            }
        }

        [Fact]
        public void StereoAndLightingCommandsAreDisabledWithAReasonWhereUnsupported()
        {
            NewStation();
            // The text that explains why a button is disabled, raised as its tip. It is null when
            // nothing is reported.
            Func<string, string> reason = id => CommandBarButton.FromID(id).RaiseTrack();
            Assert.False(Enabled("StereoModeVR") || Enabled("StereoModeOculusRift") || Enabled("StereoModeOpenVR"));
            Assert.NotEmpty(reason("StereoModeVR"));
            // Both headset commands give the same reason.
            Assert.Equal(reason("StereoModeVR"), reason("StereoModeOculusRift"));
            Assert.Null(reason("ViewAdvancedLighting"));
            // The capability is a static shared by every test, hence the restore in finally.
            GraphicControl.Capabilities.SupportsAdvancedLighting = false;
            try
            {
                Assert.False(Enabled("ViewAdvancedLighting") || Checked("ViewAdvancedLighting"));
                Assert.NotEmpty(reason("ViewAdvancedLighting"));
            }
            finally
            {
                GraphicControl.Capabilities.SupportsAdvancedLighting = true;
            }
            // not a developer build: side by side is not offered
            Assert.Equal(new[] { "StereoModeOff", "StereoModeVR", "StereoModeOculusRift", "StereoModeOpenVR" },
                CommandBarPopup.FromID("MenuStereoMode").Controls.Select(c => c.Id));
        }

        // GraphicButtonManager.cs
        [Fact]
        public void ViewButtonsRunTheirCommandShowItsTipAndTakeItsState()
        {
            // The test uses a SimulationPlay button under its own control. on and runs record what
            // the view buttons report and trigger.
            Station station = NewStation();
            GraphicControl old = View;
            bool on = false;
            int runs = 0;
            CommandBarButton play = CommandBarButton.FromID("SimulationPlay");
            // The command reports itself enabled, and checked once it has run.
            play.UpdateCommandUI += (s, e) => { e.Enabled = true; e.Checked = on; };
            play.ExecuteCommand += (s, e) => { runs++; on = true; };
            UIEnvironment.Windows.Add(new GraphicWindow(station));
            GraphicButton button = View.Buttons.First(b => b.Id == "SimulationPlay");
            // Raising idle is what copies the command's state onto the view button.
            UIEnvironment.RaiseIdle();
            Assert.True(button.Enabled && !button.Checked);
            // The first view is no longer active, so clicking its button must not run the command.
            old.ClickButton(old.Buttons.First(b => b.Id == "SimulationPlay"));
            Assert.Equal(0, runs);
            View.ClickButton(button);
            // After one run the button picks up the checked state.
            Assert.True(runs == 1 && button.Checked);
            View.TrackButton(button);
            Assert.Same(play, ScreenTipManager.Shown.TrackedControl);
            // Tracking null hides the tip.
            View.TrackButton(null);
            Assert.Null(ScreenTipManager.Shown);
        }

        // PickPane.cs
        [Fact]
        public void PickPaneIsFirstOnTheStatusBarWithBothMenusOnThreeTabs()
        {
            NewStation();
            // The first pane of the status bar.
            StatusBarPane pane = UIEnvironment.StatusBar.Panes[0];
            var bar = (ToolBarControl)pane.Control;
            Assert.Equal("PickPane", bar.GetType().Name);
            Assert.Equal(new[] { "MenuSelectionLevel", "MenuSnapMode" }, bar.CommandBar.Controls.Select(c => c.Id));
            // Of the five tabs tried, the pane is visible only on Home, Modeling and Simulation.
            Assert.Equal(new[] { "Home", "Modeling", "Simulation" }, new[] { "Home", "Modeling", "Simulation", "Controller", "RAPID" }.Where(pane.IsVisibleOn));
        }
    }
}
