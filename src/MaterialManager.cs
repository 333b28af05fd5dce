using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;
using ABBInternal.StationLogic;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// The user's saved materials, listed in the MaterialGallery popup, and the GraphicAppearance
    /// command. A gallery button only raises MaterialButtonUpdate/MaterialButtonExecute with its
    /// material: whoever listens (the open appearance page) decides what it does.
    /// </summary>
    static class MaterialManager
    {
        private const string ButtonPrefix = "UserMaterial";

        internal static event Action<NamedMaterial> MaterialButtonExecute;
        internal static event Action<NamedMaterial> MaterialButtonUpdate;
        internal static List<NamedMaterial> UserMaterials = new List<NamedMaterial>();

        // number of gallery button ids whose handlers are already added
        private static int _buttons;

        internal static void Init()
        {
            CommandBarGalleryPopup.FromID("MaterialGallery").UpdateContent += new EventHandler(gallery_UpdateContent);
            CommandBarButton btn = CommandBarButton.FromID("GraphicAppearance");
            btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
            btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // a single part that does not come from a library
            object obj = Selection.SelectedObjects.SingleSelectedObject;
            e.Enabled = obj is Part && !ObjectServices.IsLibraryOrChild(obj);
        }

        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            Part part = (Part)Selection.SelectedObjects.SingleSelectedObject;
            // disposing the page destroys its handle, which removes its gallery handlers
            using (AppearanceCtrl ctrl = new AppearanceCtrl(part))
            {
                if (DialogBox.Show(UIEnvironment.MainWindow, ctrl) == DialogResult.OK)
                    ctrl.Apply();
            }
        }

        /// <summary>
        /// Lists one button per user material. The registry keeps one button per id, so the
        /// handlers of an id are added only the first time it is listed.
        /// </summary>
        private static void gallery_UpdateContent(object sender, EventArgs e)
        {
            CommandBarPopup gallery = (CommandBarPopup)sender;
            gallery.Controls.Clear();
            for (int i = 0; i < UserMaterials.Count; i++)
            {
                CommandBarButton btn = CommandBarButton.FromID(ButtonPrefix + i);
                if (i >= _buttons)
                {
                    btn.UpdateCommandUI += new UpdateCommandUIEventHandler(materialBtn_UpdateCommandUI);
                    btn.ExecuteCommand += new ExecuteCommandEventHandler(materialBtn_ExecuteCommand);
                    _buttons++;
                }
                btn.Caption = UserMaterials[i].Name;
                Bitmap swatch = new Bitmap(16, 16);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(swatch))
                    g.Clear(UserMaterials[i].Material.Diffuse);
                btn.Image = swatch;
                gallery.Controls.Add(btn);
            }
        }

        private static NamedMaterial GetMaterial(string id)
        {
            return UserMaterials[int.Parse(id.Substring(ButtonPrefix.Length))];
        }

        private static void materialBtn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // disabled and unchecked unless a listener says otherwise
            NamedMaterial mat = GetMaterial(e.Id);
            mat.Enabled = mat.Checked = false;
            MaterialButtonUpdate?.Invoke(mat);
            e.Enabled = mat.Enabled;
            e.Checked = mat.Checked;
        }

        private static void materialBtn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            MaterialButtonExecute?.Invoke(GetMaterial(e.Id));
        }
    }
}
