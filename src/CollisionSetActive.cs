using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class CollisionSetActive { internal static void Register() { } }
}
