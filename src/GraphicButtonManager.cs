/*
 * Links the on-screen buttons of the active graphic control to command bar commands. Initialize
 * must run first. It creates the shared screen tip manager and listens for active-control changes,
 * which move the Idle, click and tracking handlers onto the newly active control. Hovering a
 * button points the screen tip at its command, and clicking a button runs that command. Each Idle
 * pass copies every command's enabled and checked state onto its button.
 */
using System;
using ABBInternal.EnvironmentAPI;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;
using System.Drawing;
using Control = System.Windows.Forms.Control;

namespace RobotStudio.UI.Graphics
{
    public static class GraphicButtonManager
    {
        static ABBInternal.StudioAppFramework.ScreenTipManager _screenTipManager;
        static GraphicControl _activeGraphicControl = null;

        public static void Initialize()
        {
            // The tip manager starts with no parent; it gets one whenever a graphic control
            // becomes active.
            _screenTipManager = new ABBInternal.StudioAppFramework.ScreenTipManager((Control)null);
            GraphicControl.ActiveGraphicControlChanged += GraphicControl_ActiveGraphicControlChanged;
        }

        private static void GraphicControl_ActiveGraphicControlChanged(object sender, EventArgs e)
        {
            // Unsubscribing first keeps the Idle and button handlers from being attached twice, or
            // from staying on a control that is no longer active.
            if (_activeGraphicControl != null)
            {
                UIEnvironment.Idle -= UIEnvironment_Idle;
                _activeGraphicControl.GraphicButtonClicked -= _activeGraphicControl_GraphicButtonClicked;
                _activeGraphicControl.GraphicButtonTracked -= _activeGraphicControl_GraphicButtonTracked;
            }

            _activeGraphicControl = GraphicControl.ActiveGraphicControl;
            _screenTipManager.SetParentControl(_activeGraphicControl);

            if (_activeGraphicControl != null)
            {
                UIEnvironment.Idle += UIEnvironment_Idle;
                _activeGraphicControl.GraphicButtonClicked += _activeGraphicControl_GraphicButtonClicked;
                _activeGraphicControl.GraphicButtonTracked += _activeGraphicControl_GraphicButtonTracked;
            }
        }

        private static void _activeGraphicControl_GraphicButtonTracked(GraphicButton obj)
        {
            if (obj != null)
            {
                // The tip sits 20 pixels below the button's position, so a button at (100, 50)
                // gets its tip at (100, 70).
                _screenTipManager.Location = new Point(obj.Position.X, obj.Position.Y + 20);
                _screenTipManager.SetTrackedControl(CommandBarButton.FromID(obj.Id));
            }
            else
            {
                _screenTipManager.SetTrackedControl((CommandBarControl)null);
            }
        }

        private static void _activeGraphicControl_GraphicButtonClicked(GraphicButton obj)
        {
            var command = CommandBarButton.FromID(obj.Id);
            if (command != null)
            {
                command.ExecuteAsync(ExecuteCommandReason.Normal);
                // Refreshes button states at once instead of waiting for the next Idle pass.
                UIEnvironment_Idle(null, EventArgs.Empty);
            }
        }

        private static void UIEnvironment_Idle(object sender, EventArgs e)
        {
            if (_activeGraphicControl == null)
            {
                return;
            }
            foreach (var button in _activeGraphicControl.Buttons)
            {
                var command = CommandBarButton.FromID(button.Id);
                // A button whose Id has no matching command keeps its current Enabled and Checked
                // values.
                if (command != null)
                {
                    bool enabled, check;
                    EventDispatcher.RaiseUpdateUI(command, out enabled, out check);
                    button.Enabled = enabled;
                    button.Checked = check;
                }
            }
        }
    }
}
