using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    class MaterialCtrl : System.Windows.Forms.UserControl { public ABB.Robotics.RobotStudio.Stations.Material Material { get; set; } public bool TexCoords { get; set; } public event Action<RobotStudio.API.Internal.GfxMaterialFilter> MaterialChanged; }
}
