using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class SetUCS { internal static void Register() { } }
}
