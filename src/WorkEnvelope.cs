using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class WorkEnvelope { internal static void Register() { } }
}
