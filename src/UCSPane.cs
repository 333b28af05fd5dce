using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class UCSPane { internal static void Init() { } }
}
