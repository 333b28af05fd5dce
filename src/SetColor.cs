using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class SetColor { internal static void Register() { } }
}
