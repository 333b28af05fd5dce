using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class AdjustTextures { internal static void Register() { } }
}
