using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class FrameSize { internal static void Register() { } }
}
