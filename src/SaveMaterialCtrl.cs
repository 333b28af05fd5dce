using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// Asks the name to save a material under; shown in a dialog by the appearance page.
    /// </summary>
    class SaveMaterialCtrl : UserControl
    {
        private readonly Material _material;
        private TextBox textName;

        public SaveMaterialCtrl(Material material)
        {
            // a copy, so later edits in the page do not change the saved material
            _material = MaterialCtrl.Copy(material);
            Label label = new Label { Text = "Name:", AutoSize = true, Location = new Point(6, 9) };
            textName = new TextBox { Name = "textName", Location = new Point(60, 6), Width = 180 };
            this.Controls.Add(label);
            this.Controls.Add(textName);
            this.Text = GraphicCommandsResource.SaveMaterial;
            this.Size = new Size(250, 34);
        }

        public NamedMaterial GetMaterial()
        {
            return new NamedMaterial(textName.Text, _material);
        }
    }
}
