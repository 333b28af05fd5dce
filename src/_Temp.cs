using System;
using System.Collections.Generic;
namespace RobotStudio.UI.Graphics
{
    static class SetUCS { internal static void Register() { } }
    static class SetColor { internal static void Register() { } }
    static class CollisionSetActive { internal static void Register() { } }
    static class Visible { internal static void Register() { } }
    static class ShowNames { internal static void Register() { } }
    static class FrameSize { internal static void Register() { } }
    static class PickCommands { internal static void Register() { } }
    static class GfxStatistics { internal static void Register() { } }
    static class ClipPlaneCommands { internal static void Register() { } }
    static class WorkEnvelope { internal static void Register() { } }
    static class AdjustTextures { internal static void Register() { } }
    static class CameraCommands { internal static void RegisterFree() { } internal static void RegisterFull() { } }
    static class UCSPane { internal static void Init() { } }
    static class MarkerPane { internal static void Init() { } internal static ABB.Robotics.Math.Vector3 Value { get; set; } }
    static class LightManager { internal static void Init() { } internal static void SavePreset() { } internal static void EditPresets() { } }
    class EditLight : ABB.Robotics.RobotStudio.Environment.ToolControlBase { }
    class CreateMarkupTool : ABB.Robotics.RobotStudio.Environment.ToolControlBase { }
    class ModifyMarkupTool : ABB.Robotics.RobotStudio.Environment.ToolControlBase { }
    static class MaterialManager { internal static void Init() { } internal static event Action<NamedMaterial> MaterialButtonExecute; internal static event Action<NamedMaterial> MaterialButtonUpdate; internal static List<NamedMaterial> UserMaterials = new List<NamedMaterial>(); }
    class NamedMaterial { public ABB.Robotics.RobotStudio.Stations.Material Material; public bool Enabled, Checked; }
    class MaterialCtrl : System.Windows.Forms.UserControl { public ABB.Robotics.RobotStudio.Stations.Material Material { get; set; } public bool TexCoords { get; set; } public event Action<RobotStudio.API.Internal.GfxMaterialFilter> MaterialChanged; }
    class SaveMaterialCtrl : System.Windows.Forms.UserControl { public SaveMaterialCtrl(ABB.Robotics.RobotStudio.Stations.Material m) { } public NamedMaterial GetMaterial() => null; }
}
