using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class Visible { internal static void Register() { } }
}
