using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class PickCommands { internal static void Register() { } }
}
