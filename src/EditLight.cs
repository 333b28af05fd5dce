using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    class EditLight : ABB.Robotics.RobotStudio.Environment.ToolControlBase { }
}
