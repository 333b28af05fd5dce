using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    class NamedMaterial { public ABB.Robotics.RobotStudio.Stations.Material Material; public bool Enabled, Checked; }
}
