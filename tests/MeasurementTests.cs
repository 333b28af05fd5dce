/*
 * Exercises the measurement modes by raising picks directly through GraphicPicker. Results are
 * read from two places: the logger's message texts and the kinds of temporary graphics on the
 * active graphic control. Start makes a new station, clears the log and then starts one mode, so
 * only that mode's messages remain. Lengths are logged in millimetres and points relative to the
 * station's UCS. Executing the active mode's command again turns the mode off, restores the
 * default cursor and clears the drawings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Xunit;
using static GraphicCommands.Tests.TestHost;

namespace GraphicCommands.Tests
{
    /// <summary>Measuring through picks raised as the host raises them; results read from the log and the view.</summary>
    public class MeasurementTests
    {
        static Station Start(string mode)
        {
            Station station = NewStation();
            Logger.Messages.Clear();
            Execute(mode);
            return station;
        }

        /// <summary>
        /// A 0.2 m cube, so each box added with it reaches 0.1 m from its centre along every axis.
        /// </summary>
        static readonly Vector3 Box = new Vector3(0.2, 0.2, 0.2);

        static void Pick(double x, double y, double z, ProjectObject o = null) => GraphicPicker.RaisePick(o, new Vector3(x, y, z));
        static List<string> Log => Logger.Messages.Select(m => m.Text).ToList();
        /// <summary>
        /// The kinds of the temporary graphics currently on the active view, in the order the
        /// assertions expect them.
        /// </summary>
        static List<string> Drawn => GraphicControl.ActiveGraphicControl.TemporaryGraphics.Items.Select(g => g.Kind).ToList();

        [Fact]
        public void PointToPointInUcsAndActiveUnitWithRulerCursor()
        {
            Station station = Start("MeasurePointToPoint");
            var ucs = new Frame();
            // The UCS sits at (1, 1, 0), so the pick at (1, 1, 1) logs as [0 0 1000] mm. The
            // second pick at (2, 3, 1) is offset by (1, 2, 0), a distance of √5 m = 2236.07 mm.
            ucs.Transform.Matrix = new Matrix4(new Vector3(1, 1, 0));
            station.UCS = ucs;
            Assert.True(Checked("MeasurePointToPoint"));
            Assert.NotEqual(Cursors.Default, GraphicControl.ActiveGraphicControl.Cursor);
            Pick(1, 1, 1);
            Pick(1, 1, 1); // the same point again is ignored
            // A repeated point must not move the mode on to its second pick.
            Assert.DoesNotContain(Log, t => t.StartsWith("Pick the second point["));
            Pick(2, 3, 1);
            Assert.Contains("Pick the first point[0.00 0.00 1000.00]", Log);
            Assert.Contains("Measure distance 2236.07mm [1000.00 2000.00 0.00]", Log);
            // Each pick draws a marker, and the finished measurement adds a line and its text.
            Assert.Equal(new[] { "Marker", "Marker", "Line", "Text" }, Drawn);

            Execute("MeasurePointToPoint"); // the active mode again: off
            Assert.False(Checked("MeasurePointToPoint"));
            Assert.Equal(Cursors.Default, GraphicControl.ActiveGraphicControl.Cursor);
            Assert.Empty(Drawn);
        }

        [Fact]
        public void AngleAtFirstOfThreePoints()
        {
            Start("MeasureAngle");
            Pick(0, 0, 0);
            Pick(1, 0, 0);
            Assert.DoesNotContain(Log, t => t.StartsWith("Measure angle"));
            Pick(1, 1, 0);
            // The angle is taken at the first point, between the directions to the other two
            // points. Those directions, (1, 0, 0) and (1, 1, 0), are 45 degrees apart.
            Assert.Equal("Measure angle 45.00deg", Log.Single(t => t.StartsWith("Measure angle")));
            Assert.Contains("Arc", Drawn);
        }

        [Fact]
        public void CircleDiameterAndCentre()
        {
            Start("MeasureCircle");
            Pick(1, 0, 0);
            Pick(0, 1, 0);
            Assert.DoesNotContain(Log, t => t.StartsWith("Measure diameter"));
            Pick(-1, 0, 0);
            // The three picks lie on the unit circle about the origin in the XY plane, which gives
            // a 2 m diameter and the centre [0 0 0].
            Assert.Equal("Measure diameter 2000.00mm  Measure center[0.00 0.00 0.00]", Log.Single(t => t.StartsWith("Measure diameter")));
        }

        [Fact]
        public void ObjectToObjectMinimumDistanceBetweenParts()
        {
            Station station = Start("MeasureObjectToObject");
            Part a = AddPart(station, "A", Box, new Vector3());
            Part b = AddPart(station, "B", Box, new Vector3(1, 0, 0.5));
            Pick(0, 0, 0, a);
            Pick(0, 0, 0, a); // the same object again is ignored
            // Completing the pair logs the gap vector and its length, √(0.8² + 0.3²) = √0.73 ≈
            // 0.8544 m, or 854.40 mm. It then logs the two nearest points and asks for a first
            // object again.
            Pick(1, 0, 0.5, b);
            // boxes 0.1 m from their centres: gap 0.8 m in X and 0.3 m in Z
            Assert.Equal(new[] { "Pick the first objectA", "Pick the second objectB", "Measure distance 854.40mm [800.00 0.00 300.00]",
                "Measure point 1[100.00 0.00 100.00]", "Measure point 2[900.00 0.00 400.00]", "Pick the first object" }, Log);
            // After the measurement only its line and its text remain drawn.
            Assert.Equal(new[] { "Line", "Text" }, Drawn);
        }

        [Fact]
        public void ObjectToObjectFramesFacesBodiesAndTouching()
        {
            Station station = Start("MeasureObjectToObject");
            Part a = AddPart(station, "A", Box, new Vector3());
            Part c = AddPart(station, "C", Box, new Vector3(0.15, 0.1, 0));
            var frame = new Frame { Name = "F" };
            Body body = a.Bodies[0];
            // The logged gap (0, −0.9, 0.1) from the face point (0, 0.1, 0.1) puts the frame's end
            // at the picked point (0, 1, 0). Its length, √0.82 m, is 905.54 mm.
            Pick(0, 1, 0, frame);
            Pick(0, 0, 0.1, body.Shells[0].Faces[4]); // +Z face: nearest (0, 0.1, 0.1)
            // The body is picked first, then the frame. The body's nearest point is (0, 0.1, 0),
            // which lies 0.9 m from (0, 1, 0) along +Y.
            Pick(0, 0, 0, body);
            Pick(0, 1, 0, frame);
            // A spans −0.1..0.1 in X and C spans 0.05..0.25, so the boxes overlap. For that pair
            // the log's second-to-last line holds the failure message instead of a distance.
            Pick(0, 0, 0, a);
            Pick(0, 0, 0, c);
            Assert.Contains("Pick the second objectMeasure face ofA", Log);
            Assert.Contains("Measure distance 905.54mm [0.00 -900.00 100.00]", Log);
            Assert.Contains("Measure point 1[0.00 100.00 0.00]", Log);
            Assert.Contains("Measure distance 900.00mm [0.00 900.00 0.00]", Log);
            Assert.Equal("Measuring failed. Objects must intersect.", Log[Log.Count - 2]);
            var mech = new Mechanism { Name = "M" };
            station.GraphicComponents.Add(mech);
            Pick(0, 1, 0, frame);
            Pick(0, 0, 0, mech); // not a part, body or face: no distance
            Assert.Equal("Measuring failed", Log[Log.Count - 2]);
        }

        [Fact]
        public void StickyKeepsDrawingsUntilOffAndViewOrProjectChangeResets()
        {
            // With sticky on, each finished measurement stays drawn: two point pairs leave two
            // lines, and turning sticky off removes them all.
            Start("MeasurePointToPoint");
            Execute("MeasureSticky");
            Pick(0, 0, 0); Pick(0, 0, 1);
            Pick(0, 0, 2); Pick(0, 0, 3);
            Assert.Equal(2, Drawn.Count(k => k == "Line"));
            Execute("MeasureSticky");
            Assert.Empty(Drawn);

            Pick(0, 0, 4);
            // Opening another graphic window moves the mode to the new active view. The old view
            // loses its drawings and its ruler cursor, the new view gets the cursor, and the mode
            // restarts with a first-point prompt.
            GraphicControl first = GraphicControl.ActiveGraphicControl;
            UIEnvironment.Windows.Add(new RobotStudio.UI.Graphics.GraphicWindow(Station.ActiveStation));
            Assert.Empty(first.TemporaryGraphics.Items);
            Assert.Equal(Cursors.Default, first.Cursor);
            Assert.NotEqual(Cursors.Default, GraphicControl.ActiveGraphicControl.Cursor);
            Assert.Equal("Pick the first point", Log.Last());

            // Replacing the active project switches the measuring mode off.
            Project.ActiveProject = new Station();
            Assert.False(Checked("MeasurePointToPoint"));
            Assert.Equal(Cursors.Default, GraphicControl.ActiveGraphicControl.Cursor);
        }
    }
}
