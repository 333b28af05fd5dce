using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class MarkerPane { internal static void Init() { } internal static ABB.Robotics.Math.Vector3 Value { get; set; } }
}
