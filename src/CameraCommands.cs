using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class CameraCommands { internal static void RegisterFree() { } internal static void RegisterFull() { } }
}
