/*
 * A tool panel with a multiline text box and a Create button. Clicking it with non-empty text adds
 * a uniquely named markup at the active view's marker position and makes it the only selected
 * object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// Tool with a text box: its button creates a markup with the text at the marker position
    /// </summary>
    class CreateMarkupTool : ToolControlBase
    {
        protected TextBox _text;
        protected Button _button;

        public CreateMarkupTool()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _text = new TextBox { Location = new Point(8, 8), Size = new Size(220, 60), Multiline = true };
            _button = new Button { Text = "Create", Location = new Point(8, 76) };
            _button.Click += new EventHandler(button_Click);
            Controls.Add(_text);
            Controls.Add(_button);
            Size = new Size(240, 110);
        }

        private void button_Click(object sender, EventArgs e)
        {
            // An empty text box does nothing.
            if (_text.Text.Length > 0)
                Apply(_text.Text);
        }

        /// <summary>
        /// Being protected virtual, this lets a derived tool replace what happens with the text.
        /// </summary>
        protected virtual void Apply(string text)
        {
            Station stn = Station.ActiveStation;
            // Needs an active station and an active graphic control; the marker position comes
            // from that control's picker.
            Markup markup = new Markup { Text = text, Position = GraphicControl.ActiveGraphicControl.Picker.MarkerPosition };
            markup.Name = NamingManager.GetUniqueNameForType(typeof(Markup), stn);
            stn.Markups.Add(markup);
            // The selection is cleared first, so afterwards only the new markup is selected.
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(markup);
        }
    }
}
