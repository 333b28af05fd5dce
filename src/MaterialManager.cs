using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class MaterialManager { internal static void Init() { } internal static event Action<NamedMaterial> MaterialButtonExecute; internal static event Action<NamedMaterial> MaterialButtonUpdate; internal static List<NamedMaterial> UserMaterials = new List<NamedMaterial>(); }
}
