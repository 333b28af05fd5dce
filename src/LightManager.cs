using System;
using System.Collections.Generic;

namespace RobotStudio.UI.Graphics
{
    static class LightManager { internal static void Init() { } internal static void SavePreset() { } internal static void EditPresets() { } }
}
