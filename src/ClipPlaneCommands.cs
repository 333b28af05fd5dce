using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class ClipPlaneCommands { internal static void Register() { } }
}
