using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// The markup tool on the markup selected when it is opened: its button changes that markup's text
    /// </summary>
    class ModifyMarkupTool : CreateMarkupTool
    {
        private readonly Markup _markup = Selection.SelectedObjects.SingleSelectedObject as Markup;

        public ModifyMarkupTool()
        {
            _text.Text = _markup.Text;
            _button.Text = "Apply";
        }

        protected override void Apply(string text)
        {
            _markup.Text = text;
        }
    }
}
