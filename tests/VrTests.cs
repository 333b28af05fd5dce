/*
 * Runs the VR input modes without a headset. Each test builds a station through TestHost, then
 * creates a session whose mode class is found by reflection, then steps that mode one frame at a
 * time. Frame sets the right controller's pose and trigger and calls the mode's Update. The test
 * then reads the station back: IO signal values, global transforms, joint values, temporary
 * graphics and the undo step count. It also reads the haptic pulses counted per frame. Every test
 * builds its station before calling Session.
 */
using System;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics;
using RobotStudio.UI.Graphics;
using Xunit;

namespace GraphicCommands.Tests
{
    /// <summary>Does the VR runtime's part: a session in a mode named as the controller UI names it, then frames.</summary>
    public class VrTests
    {
        /// <summary>
        /// Builds the full type name from the mode name, so Mode("VrMoveMode") looks up
        /// "RobotStudio.UI.Graphics.VR.VrMoveMode" in the assembly that holds Main. An unknown name
        /// gives null, and Activator.CreateInstance then throws.
        /// </summary>
        static Type Mode(string name) => typeof(Main).Assembly.GetType("RobotStudio.UI.Graphics.VR." + name);

        static VrSession Session(string mode)
        {
            var session = new OpenVrSession();
            // The session is also installed as the static VrEnvironment.Session, so each call
            // replaces the one from an earlier test.
            VrEnvironment.Session = session;
            session.ActiveInputMode = (VrInputMode)Activator.CreateInstance(Mode(mode));
            return session;
        }

        /// <summary>One frame with the right controller at m; returns the haptic pulses it gave.</summary>
        static int Frame(VrSession s, Matrix4 m, bool trigger)
        {
            s.RightController.Transform = m;
            s.RightController.TriggerPressed = trigger;
            // Reads the pulse count before Update, so the returned difference counts only the
            // pulses this one frame gave. For example, 0 before and 1 after returns 1.
            int pulses = s.RightController.HapticPulses;
            s.ActiveInputMode.Update(s);
            return s.RightController.HapticPulses - pulses;
        }

        /// <summary>The controller at x y z pointing down (its pointer tip 0.05 below).</summary>
        static Matrix4 Down(double x, double y, double z) => new Matrix4(new Vector3(x, y, z));

        static Mechanism Mech(Station station, MechanismType type, Vector3 at)
        {
            var m = new Mechanism { MechanismType = type };
            // Places the mechanism at the given point, and the link's 0.2 box sits at that point
            // too. The move test reads the link's translation back as (3, 0, 0).
            m.Transform.Matrix = new Matrix4(at);
            station.GraphicComponents.Add(m);
            var link = new Link();
            link.AddBox(new Vector3(0.2, 0.2, 0.2));
            // The jog test sweeps the joint past 1 but reads back exactly 1, so the -1 and 1 here
            // bound it.
            m.AddJoint(Matrix4.Identity, -1, 1, link);
            return m;
        }

        /// <summary>
        /// Compares points by the length of their difference with a tolerance of 1e-4. On failure
        /// it prints the actual value.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).Length() < 1e-4, actual.ToString());

        /// <summary>The factory itself cannot run under Mono: its body names OpenVRCubeUI, whose field is a WPF control.</summary>
        [Fact]
        public void StartSetsUserInterfaceFactory()
        {
            TestHost.NewStation();
            // Checks the factory delegate by name only, through the declaring type of the type
            // that declares its method. A null factory yields null here, so the assert fails.
            Assert.Equal("VrSetup", VrInternal.UserInterfaceServiceFactory?.Method.DeclaringType.DeclaringType.Name);
        }

        [Fact]
        public void DefaultModePressesSensorAndBuzzesOnHover()
        {
            Station station = TestHost.NewStation();
            Part part = TestHost.AddPart(station, "P", new Vector3(0.1, 0.1, 0.1), new Vector3(1, 0, 0.5));
            var sensor = new SmartComponent { CodeBehindLocation = "RobotStudio.Services.Modeling.BuiltIn.GraphicSwitch,RobotStudio.Services.Modeling" };
            sensor.Properties.Add(new DynamicProperty { Name = "PartLow", Value = part });
            sensor.IOSignals.Add(new IOSignal { Name = "Input" });
            station.GraphicComponents.Add(sensor);
            VrSession s = Session("VrDefaultMode");

            // At z 0.8 the pointer tip is at 0.75 and gives no pulse. At z 0.6 the tip is at 0.55
            // and gives one hover pulse.
            Assert.Equal(0, Frame(s, Down(1, 0, 0.8), false));
            Assert.Equal(1, Frame(s, Down(1, 0, 0.6), false));
            Frame(s, Down(1, 0, 0.6), true);
            Assert.Equal(1, sensor.IOSignals["Input"].Value);
            // Releasing the trigger at the same spot drops Input back to 0, so the switch follows
            // the trigger rather than latching.
            Frame(s, Down(1, 0, 0.6), false);
            Assert.Equal(0, sensor.IOSignals["Input"].Value);
        }

        [Fact]
        public void MoveModeDragsPartInOneUndoStep()
        {
            Station station = TestHost.NewStation();
            Part part = TestHost.AddPart(station, "P", new Vector3(0.1, 0.1, 0.1), new Vector3(1, 0, 0.5));
            var library = new GraphicComponentLibrary();
            station.GraphicComponents.Add(library);
            var libPart = new Part();
            libPart.AddBox(new Vector3(0.1, 0.1, 0.1));
            libPart.Transform.Matrix = new Matrix4(new Vector3(2, 0, 0.5));
            library.GraphicComponents.Add(libPart);
            Link link = (Link)Mech(station, MechanismType.Robot, new Vector3(3, 0, 0)).GraphicComponents[0];
            VrSession s = Session("VrMoveMode");
            // Taken after all setup, so any new step comes from the drag alone.
            int steps = Project.UndoContext.StepCount;

            Frame(s, Down(1, 0, 1), true);
            Frame(s, Down(1.1, 0, 1), true);
            Frame(s, Down(1.3, 0.2, 1), true);
            // The release frame ends the drag. The part moved by the controller's offset (0.3,
            // 0.2, 0) and kept its z of 0.5.
            Frame(s, Down(1.3, 0.2, 1), false);
            Near(new Vector3(1.3, 0.2, 0.5), part.Transform.GlobalMatrix.Translation);
            // All four frames of the drag add up to a single undo step, and one Undo restores the
            // start point.
            Assert.Equal(steps + 1, Project.UndoContext.StepCount);
            Project.UndoContext.Undo();
            Near(new Vector3(1, 0, 0.5), part.Transform.GlobalMatrix.Translation);

            // Drags a part held in a library and a robot link by 0.3 in x. Both must stay where
            // they were.
            foreach (GraphicComponent gc in new GraphicComponent[] { libPart, link })
            {
                Vector3 at = gc.Transform.GlobalMatrix.Translation;
                Frame(s, Down(at.x, 0, 1), true);
                Frame(s, Down(at.x + 0.3, 0, 1), true);
                Frame(s, Down(at.x + 0.3, 0, 1), false);
                Near(at, gc.Transform.GlobalMatrix.Translation);
            }
        }

        [Fact]
        public void DrawingModeDrawsTracesAndClearDeletesThem()
        {
            Station station = TestHost.NewStation();
            VrSession s = Session("VrDrawingMode");
            // Three pressed frames make one trace of three points. The released frame at x 0.3
            // adds no point. The next press starts a second trace with one point.
            foreach (double x in new[] { 0, 0.1, 0.2 })
                Frame(s, Down(x, 0, 1), true);
            Frame(s, Down(0.3, 0, 1), false);
            Frame(s, Down(0, 1, 1), true);

            var traces = station.TemporaryGraphics.Items;
            Assert.Equal(new[] { 3, 1 }, traces.Select(t => t.Points.Count));
            // Points are stored at the pointer tip, 0.05 below the controller, so x 0.2 at z 1
            // gives (0.2, 0, 0.95).
            Near(new Vector3(0.2, 0, 0.95), traces[0].Points[2]);
            // Clear is static, so it is invoked with no target. The traces collection read before
            // the call is the one checked after it.
            Mode("VrDrawingMode").GetMethod("Clear").Invoke(null, null);
            Assert.Empty(traces);
        }

        [Fact]
        public void JogModeTurnsJointAndDragsPositionerRobotTool()
        {
            Station station = TestHost.NewStation();
            Mechanism robot = Mech(station, MechanismType.Robot, new Vector3());
            var tool = new RsToolData();
            // The tool frame sits 0.5 along X from the robot's joint at the origin, so turning the
            // joint moves it on a circle of radius 0.5.
            tool.Frame.Matrix = new Matrix4(new Vector3(0.5, 0, 0));
            tool.MountOn(robot.GraphicComponents[0]);
            robot.Task = new RsTask { Mechanism = robot, ActiveTool = tool };
            Mechanism positioner = Mech(station, MechanismType.Positioner, new Vector3(0, 2, 0));
            station.Attachments.Add(new Attachment { AttachmentChild = positioner, AttachmentParent = robot.GraphicComponents[0] });
            VrSession s = Session("VrJogMode");

            // Pointing along -X at the robot's link, then sweeping 0.5 and then a quarter turn about its joint axis (Z).
            Func<double, Matrix4> side = a => new Matrix4(Vector3.YVector, Vector3.ZVector, Vector3.XVector, new Vector3(0.5 * Math.Cos(a), 0.5 * Math.Sin(a), 0));
            Frame(s, side(0), true);
            Frame(s, side(0.5), true);
            Assert.Equal(0.5, robot.GetJointValues()[0], 6);
            // A quarter turn is about 1.571, but the joint stops at its upper bound of 1.
            Frame(s, side(Math.PI / 2), true);
            Assert.Equal(1, robot.GetJointValues()[0], 6);
            Frame(s, side(Math.PI / 2), false);

            // On the positioner: turning the controller by -0.3 about Z drags the tool there.
            Frame(s, Down(0, 2, 0.5), true);
            // Turning the controller by -0.3 on the positioner turns the robot's joint from 1 to
            // 0.7. The tool then reaches about (0.382, 0.322, 0) from cos 0.7 and sin 0.7.
            Matrix4 turned = new Matrix4(Vector3.ZVector, -0.3) * Down(0, 2, 0.5);
            Assert.Equal(0, Frame(s, turned, true));
            Assert.Equal(0.7, robot.GetJointValues()[0], 4);
            Near(new Vector3(0.5 * Math.Cos(0.7), 0.5 * Math.Sin(0.7), 0), tool.Frame.GlobalMatrix.Translation);

            // Out of reach: a pulse, nothing moves.
            Assert.Equal(1, Frame(s, new Matrix4(new Vector3(0, 0, 1)) * turned, true));
            // After the refused move, the joint keeps 0.7.
            Assert.Equal(0.7, robot.GetJointValues()[0], 4);
        }
    }
}
