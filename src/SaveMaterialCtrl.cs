using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    class SaveMaterialCtrl : System.Windows.Forms.UserControl { public SaveMaterialCtrl(ABB.Robotics.RobotStudio.Stations.Material m) { } public NamedMaterial GetMaterial() => null; }
}
