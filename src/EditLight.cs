/*
 * A tool panel that edits one light's color, ambient and specular intensity and shadow casting.
 * Each control writes its change to the light as soon as it changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// Tool editing the light selected when it is opened; each change is written to the light at once
    /// </summary>
    class EditLight : ToolControlBase
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the light is taken from the
        /// selection when the tool is created and InitializeComponent reads it. The selected object
        /// must be a Light.
        /// </summary>
        private readonly Light _light = Selection.SelectedObjects.SingleSelectedObject as Light;
        private Button _color;
        private NumericUpDown _ambient;
        private NumericUpDown _specular;
        private CheckBox _shadows;

        public EditLight()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _color = new Button { Text = "Color", BackColor = _light.Color, Location = new Point(8, 8) };
            _color.Click += new EventHandler(color_Click);
            Controls.Add(_color);
            _ambient = AddIntensity(GraphicCommandsResource.AmbientIntensity, 40, _light.AmbientIntensity);
            _ambient.ValueChanged += delegate { _light.AmbientIntensity = (double)_ambient.Value; };
            _specular = AddIntensity(GraphicCommandsResource.SpecularIntensity, 70, _light.SpecularIntensity);
            _specular.ValueChanged += delegate { _light.SpecularIntensity = (double)_specular.Value; };
            _shadows = new CheckBox { Text = "Cast Shadows", Checked = _light.CastShadows, Location = new Point(8, 100), AutoSize = true };
            _shadows.CheckedChanged += delegate
            {
                _light.CastShadows = _shadows.Checked;
                LightCommands.UpdateMaxLights(Station.ActiveStation, _light);
            };
            Controls.Add(_shadows);
            Size = new Size(240, 130);
        }

        private NumericUpDown AddIntensity(string label, int y, double value)
        {
            Controls.Add(new Label { Text = label, Location = new Point(8, y + 3), AutoSize = true });
            // Maximum is assigned before Value in the initializer, so a value of up to 1 is
            // accepted. The minimum stays at the NumericUpDown default of 0, and the step is 0.05
            // with two decimals.
            NumericUpDown number = new NumericUpDown { Location = new Point(140, y), Width = 80, Maximum = 1, DecimalPlaces = 2, Increment = 0.05m, Value = (decimal)value };
            Controls.Add(number);
            return number;
        }

        private void color_Click(object sender, EventArgs e)
        {
            using (ColorDialog dlg = new ColorDialog { Color = _light.Color })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    _light.Color = _color.BackColor = dlg.Color;
            }
        }
    }
}
