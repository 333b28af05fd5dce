/*
 * Covers the commands that act on the selection or on the active view, plus the status-bar panes
 * and when each command is enabled. Each test builds a fresh station and adds boxes, frames or a
 * small arm. It selects them through TestHost, runs commands by id, and then checks the model, the
 * temporary graphics, the log, or the command's checked and enabled state. Toggles is the shared
 * check for two-state commands, and TexCoords reads a box's texture coordinates back from its
 * rendered shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using Xunit;

namespace GraphicCommands.Tests
{
    public class OwnCommandsTests
    {
        /// <summary>
        /// A 0.2 m cube at the origin, used by most tests here.
        /// </summary>
        static Part Box(Station station, string name) => TestHost.AddPart(station, name, new Vector3(0.2, 0.2, 0.2), new Vector3());

        /// <summary>
        /// Idle is raised before reading, so the panes hold their current text. The text is then
        /// read from each pane's control.
        /// </summary>
        static IEnumerable<string> Panes()
        {
            UIEnvironment.RaiseIdle();
            return UIEnvironment.StatusBar.Panes.Select(p => p.Control.Text);
        }

        static Frame AddFrame(Station station, string name, Matrix4 m)
        {
            var frame = new Frame { Name = name };
            station.Frames.Add(frame);
            frame.Transform.Matrix = m;
            return frame;
        }

        [Fact]
        public void SetUcsShowsInPaneAndMeasuresInIt()
        {
            Station station = TestHost.NewStation();
            Part box = Box(station, "Box");
            // With no UCS set, the pane names the station. After SetUCS with F1 selected, it names
            // that frame.
            Assert.Contains("UCS: Station", Panes());
            TestHost.Select(AddFrame(station, "F1", new Matrix4(new Vector3(1, 0, 0))));
            TestHost.Execute("SetUCS");
            Assert.Contains("UCS: F1", Panes());

            TestHost.Execute("MeasurePointToPoint");
            // F1 sits at (1, 0, 0), so picks at (1, 0, 0.2) and (1.5, 0.5, 0.2) log as [0 0 200]
            // and [500 500 200] mm in the UCS.
            GraphicPicker.RaisePick(box, new Vector3(1, 0, 0.2));
            GraphicPicker.RaisePick(box, new Vector3(1.5, 0.5, 0.2));
            TestHost.Execute("MeasurePointToPoint");
            // The last four messages are joined so that both points can be found wherever among
            // them they were logged.
            string log = string.Join("\n", Logger.Messages.Skip(Logger.Messages.Count - 4).Select(m => m.Text));
            Assert.Contains("[0.00 0.00 200.00]", log);
            Assert.Contains("[500.00 500.00 200.00]", log);
        }

        [Fact]
        public void MarkerPaneShowsMarkerAfterPick()
        {
            Station station = TestHost.NewStation();
            // A pick alone moves the marker, and the pane shows it in millimetres: (1, 0.5, 0.2) m
            // reads [1000.00 500.00 200.00] mm.
            GraphicPicker.RaisePick(Box(station, "Box"), new Vector3(1, 0.5, 0.2));
            Assert.Contains("[1000.00 500.00 200.00] mm", Panes());
        }

        [Fact]
        public void SetColorColoursSelectionOnOkOnly()
        {
            Station station = TestHost.NewStation();
            Part a = Box(station, "A"), b = Box(station, "B");
            TestHost.Select(a, b);
            // Cancel leaves both boxes gray. OK, with the dialog left untouched, colours both
            // boxes the same black.
            TestHost.Answer(DialogResult.Cancel, null, () => TestHost.Execute("SetColor"));
            Assert.True(a.Color == b.Color && b.Color == System.Drawing.Color.Gray);
            TestHost.Answer(DialogResult.OK, null, () => TestHost.Execute("SetColor"));
            Assert.True(a.Color.ToArgb() == System.Drawing.Color.Black.ToArgb() && b.Color == a.Color);
        }

        /// <summary>
        /// Runs the command twice, so the state and the check mark end where they started. Before
        /// and after each run, the check mark must match the value, and each run must flip the
        /// value.
        /// </summary>
        static void Toggles(string id, Func<bool> value)
        {
            for (int i = 0; i < 2; i++)
            {
                bool before = value();
                Assert.Equal(before, TestHost.Checked(id));
                TestHost.Execute(id);
                Assert.NotEqual(before, value());
                Assert.Equal(value(), TestHost.Checked(id));
            }
        }

        [Fact]
        public void TogglesShowAndFlipTheirState()
        {
            Station station = TestHost.NewStation();
            var cs = new CollisionSet { Name = "CS" };
            station.CollisionSets.Add(cs);
            TestHost.Select(cs);
            // The selected collision set's Active flag is what the command flips and shows as its
            // check.
            Toggles("CollisionSetActive", () => cs.Active);
            Part a = Box(station, "A"), b = Box(station, "B");
            // B starts hidden, so the combined value starts false. The first run must leave both
            // parts visible, and the second must leave them both hidden.
            b.Visible = false;
            TestHost.Select(a, b);
            Toggles("ModifyVisible", () => a.Visible && b.Visible);
            Toggles("ViewShallowSelection", () => GraphicControl.ActiveGraphicControl.Picker.ShallowSelection);

            // A frame rotated by 0.5 about X and moved to (1, 2, 3) becomes the UCS. Each new clip
            // plane must share its origin and its Z axis.
            TestHost.Select(AddFrame(station, "F", new Matrix4(Vector3.XVector, 0.5) * new Matrix4(new Vector3(1, 2, 3))));
            TestHost.Execute("SetUCS");
            TestHost.Execute("CreateClipPlane");
            TestHost.Execute("CreateClipPlane");
            // Clip planes get numbered names in creation order.
            Assert.Equal(new[] { "ClipPlane_1", "ClipPlane_2" }, station.ClipPlanes.Select(c => c.Name));
            Matrix4 ucs = station.UCS.GlobalMatrix, plane = station.ClipPlanes[1].Transform.GlobalMatrix;
            Assert.Equal(ucs.Translation + " " + ucs.GetAxisVector(Axis.Z), plane.Translation + " " + plane.GetAxisVector(Axis.Z));
            TestHost.Select(station.ClipPlanes[0]);
            Toggles("ClipPlaneEnabled", () => station.ClipPlanes[0].Enabled);
        }

        [Fact]
        public void ShowNamesDrawsAndDeletes()
        {
            Station station = TestHost.NewStation();
            TestHost.AddPart(station, "A", new Vector3(1, 1, 1), new Vector3(1, 2, 3));
            TestHost.Execute("ViewShowNames");
            TemporaryGraphic text = GraphicControl.ActiveGraphicControl.TemporaryGraphics.Items.Single();
            // The label text is the part's name, and the label is placed at the part's position
            // (1, 2, 3).
            Assert.Equal("A [1.0000 2.0000 3.0000]", text.Text + " " + text.Points[0]);
            Assert.True(TestHost.Checked("ViewShowNames"));
            TestHost.Execute("ViewShowNames");
            Assert.Empty(GraphicControl.ActiveGraphicControl.TemporaryGraphics.Items);
            Assert.False(TestHost.Checked("ViewShowNames"));

            // If the labels are left on while a new station replaces the old one, the check is
            // cleared. Switching them on again labels only the new station's part.
            TestHost.Execute("ViewShowNames");
            station = TestHost.NewStation();
            TestHost.AddPart(station, "B", new Vector3(1, 1, 1), new Vector3());
            Assert.False(TestHost.Checked("ViewShowNames"));
            TestHost.Execute("ViewShowNames");
            Assert.Equal("B", GraphicControl.ActiveGraphicControl.TemporaryGraphics.Items.Single().Text);
        }

        [Fact]
        public void FrameSizeDoublesAndHalves()
        {
            Station station = TestHost.NewStation();
            Frame f = AddFrame(station, "F", new Matrix4());
            var w = new RsWorkObject();
            TestHost.Select(f, w);
            TestHost.Execute("FrameSizeLarger");
            // One doubling gives 0.2 and two halvings give 0.05 on both the frame and the work
            // object, so both start at 0.1.
            Assert.True(f.FrameSize == 0.2 && w.FrameSize == 0.2);
            TestHost.Execute("FrameSizeSmaller");
            TestHost.Execute("FrameSizeSmaller");
            Assert.True(f.FrameSize == 0.05 && w.FrameSize == 0.05);
        }

        [Fact]
        public void GfxStatisticsLogsSums()
        {
            Station station = TestHost.NewStation();
            Box(station, "A");
            Box(station, "B");
            TestHost.Execute("ViewGfxStatistics");
            // The counts are summed over the station's parts, here two identical boxes.
            Assert.Equal("Parts: 2, faces: 24, vertices: 48, 1 kB", Logger.Messages.Last().Text);
        }

        /// <summary>A planar arm in the XY plane, links 1 m long; joints 2 and 3 move between 0 and 90 degrees.</summary>
        static Mechanism Arm(Station station, MechanismType type)
        {
            // Joint 0 sits at the origin and each later joint is offset 1 m along X, so with all
            // values at zero the chain reaches (3, 0, 0).
            var m = new Mechanism { Name = "Arm", MechanismType = type };
            station.GraphicComponents.Add(m);
            for (int i = 0; i < 4; i++)
                m.AddJoint(new Matrix4(i == 0 ? new Vector3() : Vector3.XVector), 0, Math.PI / 2, new Link());
            return m;
        }

        [Fact]
        public void WorkEnvelopeTracesRestoresAndDeletes()
        {
            Station station = TestHost.NewStation();
            Mechanism arm = Arm(station, MechanismType.Robot);
            // Starting values away from zero show that tracing the envelope leaves the arm's joint
            // values as they were.
            arm.SetJointValuesAsync(new[] { 0, 0.3, 0.4, 0.5 }, false);
            TestHost.Select(arm);
            TestHost.Execute("ShowWorkEnvelope");
            Assert.Equal(new[] { 0, 0.3, 0.4, 0.5 }, arm.GetJointValues());
            // The trace is one polyline in the station's temporary graphics. Samples 0, 36, 72,
            // 108 and 144 run from the stretched-out reach (3, 0, 0) around and back to the same
            // point.
            List<Vector3> trace = station.TemporaryGraphics.Items.Single().Points;
            Assert.Equal("[3.0000 0.0000 0.0000] [1.0000 2.0000 0.0000] [0.0000 1.0000 0.0000] [2.0000 1.0000 0.0000] [3.0000 0.0000 0.0000]",
                string.Join(" ", new[] { 0, 36, 72, 108, 144 }.Select(i => trace[i])));
            Assert.True(TestHost.Checked("ShowWorkEnvelope"));
            TestHost.Execute("ShowWorkEnvelope");
            Assert.Empty(station.TemporaryGraphics.Items);
            Assert.False(TestHost.Checked("ShowWorkEnvelope"));

            // If the envelope is left on while a new station replaces the old one, the check is
            // cleared, and a new run draws exactly one envelope in the new station.
            TestHost.Execute("ShowWorkEnvelope");
            station = TestHost.NewStation();
            TestHost.Select(Arm(station, MechanismType.Robot));
            Assert.False(TestHost.Checked("ShowWorkEnvelope"));
            TestHost.Execute("ShowWorkEnvelope");
            Assert.Single(station.TemporaryGraphics.Items);
        }

        /// <summary>The texture coordinates of a one-box part's six faces (ids 2..7).</summary>
        static IEnumerable<Vector2> TexCoords(Part part) => Enumerable.Range(2, 6).SelectMany(id =>
        {
            // Only the texture coordinates are kept; the reversal and angle outputs are ignored.
            TestHost.Shape(part).GetFace(id, out bool reversed, out float? angle, out Vector2[] texCoords);
            return texCoords;
        });

        [Fact]
        public void AdjustTextureNormalizes()
        {
            Station station = TestHost.NewStation();
            Part part = Box(station, "A");
            // The coordinates are scaled by 2 and 3 first, so AdjustTexture must bring them back:
            // only the values 0 and 1 may remain across all six faces.
            TestHost.Shape(part).TransformTexCoords(-1, GfxTexCoordOp.Scale, 2, 3);
            TestHost.Select(part);
            TestHost.Execute("AdjustTexture");
            Assert.Equal(new double[] { 0, 1 }, TexCoords(part).SelectMany(t => new[] { t.u, t.v }).Distinct().OrderBy(x => x));
        }

        [Fact]
        public void SavedViewOpensInNewWindow()
        {
            Station station = TestHost.NewStation();
            GraphicControl.ActiveGraphicControl.LookFrom = new Vector3(1, 2, 3);
            // Each SaveCurrentView adds a camera, so Cameras[0] holds the first look-from point,
            // (1, 2, 3), not the later (4, 5, 6).
            TestHost.Execute("SaveCurrentView");
            GraphicControl.ActiveGraphicControl.LookFrom = new Vector3(4, 5, 6);
            TestHost.Execute("SaveCurrentView");
            TestHost.Select(station.Cameras[0]);
            TestHost.Execute("OpenSavedView");
            // Opening a saved view makes a new document window captioned with the camera's name
            // and sets its view to the camera's look-from point.
            Assert.Equal("Camera_1", DocumentWindow.ActiveDocumentWindow.Caption);
            Assert.Equal(new Vector3(1, 2, 3), GraphicControl.ActiveGraphicControl.LookFrom);
        }

        [Fact]
        public void CommandsAreDisabledWithoutTheirObjects()
        {
            Station station = TestHost.NewStation();
            string[] needSelection = { "SetUCS", "SetColor", "CollisionSetActive", "ModifyVisible", "FrameSizeLarger", "FrameSizeSmaller",
                "ClipPlaneEnabled", "ShowWorkEnvelope", "AdjustTexture", "OpenSavedView" };
            // Enabled serves as the predicate here, so no id in the list may be enabled while
            // nothing is selected.
            Assert.DoesNotContain(needSelection, TestHost.Enabled);
            Part a = Box(station, "A");
            TestHost.Select(a, AddFrame(station, "F", new Matrix4()));
            // For a part and a frame selected together, SetUCS and ModifyVisible stay disabled.
            Assert.False(TestHost.Enabled("SetUCS") || TestHost.Enabled("ModifyVisible"));
            TestHost.Select(Arm(station, MechanismType.Positioner));
            // A positioner leaves the work-envelope command disabled, unlike the robot used above.
            Assert.False(TestHost.Enabled("ShowWorkEnvelope"));

            // With no project and no window open, the station-wide and view commands are disabled
            // as well.
            Project.ActiveProject = null;
            foreach (Window w in UIEnvironment.Windows.ToList())
                w.Close();
            Assert.DoesNotContain(new[] { "CreateClipPlane", "ViewGfxStatistics", "SaveCurrentView", "ViewShowNames", "ViewShallowSelection" }, TestHost.Enabled);
        }
    }
}
