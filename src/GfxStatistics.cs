using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class GfxStatistics { internal static void Register() { } }
}
