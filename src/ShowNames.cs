using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class ShowNames { internal static void Register() { } }
}
