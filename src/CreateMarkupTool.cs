using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    class CreateMarkupTool : ABB.Robotics.RobotStudio.Environment.ToolControlBase { }
}
