/*
 * Lets the right controller press switch parts in the VR scene. The constructor scans the active
 * station once for smart components whose code-behind is the GraphicSwitch type, pairing each
 * one's PartLow part with its Input signal. Each Update, SensePart tests a small box around the
 * pointer against those parts. Holding the trigger over a part latches it and sets its signal to
 * 1, and releasing the trigger sets it back to 0. With the trigger up, hovering over a part only
 * calls HapticFeedback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ABB.Robotics.Math;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Graphics.VR
{
    internal class VrDefaultMode : VrInputMode
    {
        class SensorPart
        {
            public ABB.Robotics.RobotStudio.Stations.Part Part;
            public ABB.Robotics.RobotStudio.Stations.IOSignal Signal;
        }

        /// <summary>
        /// Filled only in the constructor, so switch components added to the station later are not
        /// sensed by this instance.
        /// </summary>
        List<SensorPart> _sensorParts = new List<SensorPart>();

        public VrDefaultMode()
        {
            //Find all Sensors in the station
            var station = ABB.Robotics.RobotStudio.Stations.Station.ActiveStation;
            var smarts = station.FindGraphicComponentsByType(typeof(ABB.Robotics.RobotStudio.Stations.SmartComponent))
                .OfType<ABB.Robotics.RobotStudio.Stations.SmartComponent>()
                .Where(s => s.CodeBehindLocation == "RobotStudio.Services.Modeling.BuiltIn.GraphicSwitch,RobotStudio.Services.Modeling").ToList();

            foreach (var smart in smarts)
            {
                // The null-conditional and the as-cast turn a non-Part value into null, and pairs
                // with a null part or signal are skipped.
                var part = smart.Properties["PartLow"]?.Value as ABB.Robotics.RobotStudio.Stations.Part;
                var signal = smart.IOSignals["Input"];
                if (part != null && signal != null)
                    _sensorParts.Add(new SensorPart { Part = part, Signal = signal });

            }
        }

        /// <summary>
        /// When non-null, this sensor's signal has been set to 1 and still has to be reset on
        /// trigger release.
        /// </summary>
        SensorPart _pressedSensor;

        public override void Activate()
        {
            
        }

        public override void Deactivate()
        {
            
        }

        public override void Update(VrSession session)
        {
            if(_pressedSensor != null)
            {
                // Only the trigger release is checked here, so moving the pointer off the part
                // keeps the signal at 1 until the trigger is let go.
                if (!session.RightController.TriggerPressed)
                {
                    _pressedSensor.Signal.Value = 0;
                    _pressedSensor = null;
                }
            }
            else
            {
                if (session.RightController.TriggerPressed)
                {
                    // This runs every frame while the trigger is held and nothing is latched, so
                    // sliding onto a part with the trigger already down also presses it.
                    _pressedSensor = SensePart(session);
                    if(_pressedSensor != null)
                        _pressedSensor.Signal.Value = 1;
                }
                else
                {
                    var s = SensePart(session);
                    if (s != null)
                    {
                        session.RightController.HapticFeedback(1);
                    }
                }
            }
        }

        private SensorPart SensePart(VrSession session)
        {
            var tm = session.RightController.Transform;
            // These are half-extents: a pointer position p gives a box from p-0.02 to p+0.02 on
            // each axis, 0.04 along every edge.
            var size = new Vector3(.02, .02, .02);
            var rel = RobotStudio.Services.Graphics.OpenVrSession.RelativePointerPosition;
            var bb = new BoundingBox(rel - size, rel + size);
            // The first part in list order that touches the box wins when several overlap.
            foreach (var sensor in _sensorParts)
            {
                ABB.Robotics.RobotStudio.Stations.IntersectionType test = sensor.Part.IntersectVolume(bb, tm);
                if (test != ABB.Robotics.RobotStudio.Stations.IntersectionType.None)
                    return sensor;
            }
            return null;
        }
    }
}
