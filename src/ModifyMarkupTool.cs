using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    class ModifyMarkupTool : ABB.Robotics.RobotStudio.Environment.ToolControlBase { }
}
