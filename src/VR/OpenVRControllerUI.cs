/*
 * Renders a four-page WPF panel into one 2048 by 512 texture and drives its buttons from pointer
 * positions, without real mouse input. Each Simulate method hit-tests a page-relative position,
 * marks the hovered or pressed button through its Tag, and raises the matching routed events. It
 * then calls UpdateTexture, which re-renders the whole control into a reused pixel buffer and
 * pushes the bytes to the native texture. Hover and press state is held in _mouseOverElem,
 * _mouseDownElem and _mouseOverPage. A press stays active until SimulateMouseUp releases it, flips
 * any toggle button and clears that state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;

namespace RobotStudio.UI.Graphics.VR
{
	public class VrButtonViewModel
	{
        public string Text { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Interaction logic for OpenVRControllerUI.xaml
    /// </summary>
    public partial class OpenVRControllerUI : UserControl
    {
        /// <summary>
        /// Created once in the constructor; each render overwrites its pixels in place, so
        /// GetTexture always returns this same instance.
        /// </summary>
        ABB.Robotics.RobotStudio.Stations.Texture _texture;

        const int _width = 2048;
        /// <summary>
        /// Four square pages side by side: 2048 / 4 = 512 pixels high, and each page is 512 wide.
        /// </summary>
        const int _height = _width / 4;
        /// <summary>
        /// Pbgra32 uses four bytes per pixel: 2048 * 4 = 8192 bytes per row, so _pixels holds 8192
        /// * 512 = 4,194,304 bytes.
        /// </summary>
        const int _bytesPerRow = (_width * 32 / 8);
        byte[] _pixels;
        FrameworkElement _mouseOverElem;
        FrameworkElement _mouseDownElem;
        /// <summary>
        /// Starts at -1; values outside 0..3 mean no page border is highlighted.
        /// </summary>
        int _mouseOverPage = -1;
        Border[] _pages;
        /// <summary>
        /// Set around the Simulate calls in the Preview handlers so a nested call cannot start a
        /// second press or release.
        /// </summary>
        bool _blockReentrancy;

        public OpenVRControllerUI()
        {
            InitializeComponent();

            bool StudioSupportVrDrawing = true;
            // The local is true, so the fourth page is _View4_Internal rather than _View4; the
            // array index is the page number the Simulate methods take.
            _pages = new Border[] { _View1, _View2, _View3, StudioSupportVrDrawing ? _View4_Internal : _View4 };

            _texture = new ABB.Robotics.RobotStudio.Stations.Texture(new System.Drawing.Bitmap(_width, _height));
            _pixels = new byte[_bytesPerRow * _height];
            UpdateTexture(true);
        }

        public ABB.Robotics.RobotStudio.Stations.Texture GetTexture()
        {
            return _texture;
        }

        /// <summary>
        /// Update existing texture based on a new rendering. 
        /// No new texture is allocated.
        /// </summary>
        /// <param name="measureArrange"></param>
        public void UpdateTexture(bool measureArrange = true)
        {
            // Any bitmap format is supported but BMP8 will not display in OpenVR, only BGRA32
            // Same pixel format as D3DFMT_A8R8G8B8
            var bmpSrc = new RenderTargetBitmap(_width, _height, 96, 96, PixelFormats.Pbgra32);

            // Only the constructor passes true; the Simulate methods pass false because the
            // control has already been laid out at 2048 by 512.
            if (measureArrange)
            {
                // Workaround for randering non-visual elements that have not been arranged on-screen
                MeasureArrange();
            }

            // At 96 DPI one device-independent unit is one pixel, so the layout size maps exactly
            // onto the bitmap.
            bmpSrc.Render(this);
            bmpSrc.CopyPixels(_pixels, _bytesPerRow, 0);

            RobotStudio.API.Internal.ApiServices.Graphics.TextureService.SetTextureBytes(
                _texture.NativeTexture,
                _pixels,
                _bytesPerRow);
        }

        public void SimulateMouseOver(int page, double x, double y)
        {
            bool needsUpdate = false;

            // Moving to another page moves the white highlight from the old page's border to the
            // new one; an out-of-range page only removes the old highlight.
            if (page != _mouseOverPage)
            {
                // Reset this UI panel to show if we were interacting with a different one
                if (_mouseOverPage >= 0 && _mouseOverPage <= 3)
                {
                    _pages[_mouseOverPage].BorderBrush = Brushes.Gray;
                }

                _mouseOverPage = page;

                if (_mouseOverPage >= 0 && _mouseOverPage <= 3)
                {
                    _pages[_mouseOverPage].BorderBrush = Brushes.White;
                }

                needsUpdate = true;
            }

            // Checked on every call, so hover also changes within one page; a position over no
            // button sets the marker to null.
            FrameworkElement hoverElem = GetElementAtPosition(page, x, y);
            if (hoverElem != _mouseOverElem)
            {
                if (_mouseOverElem != null)
                {
                    _mouseOverElem.Tag = null;
                }

                _mouseOverElem = hoverElem;

                if (_mouseOverElem != null)
                {
                    _mouseOverElem.Tag = "MouseOver";
                }

                needsUpdate = true;
            }

            // Nothing is rendered when neither the page nor the hovered element changed, so
            // repeated moves over one button cost no render.
            if (needsUpdate)
            {
                // Must be executed between setting,
                // as setting this will override MouseOver events
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() => { }));

                UpdateTexture(false);
            }
        }

        public async void SimulateMouseDown(int page, double x, double y)
        {
            FrameworkElement element = GetElementAtPosition(page, x, y);
            // Disabled buttons and positions outside any button are ignored, and the previous
            // press state is left untouched.
            if (element != null && element.IsEnabled)
            {
                var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                args.RoutedEvent = Mouse.MouseDownEvent;
                element.RaiseEvent(args);

                // Only a Button gets a Click here; a ToggleButton is a ButtonBase but not a
                // Button, and is flipped in SimulateMouseUp instead.
                if (element is System.Windows.Controls.Button)
                {
                    element.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }

                if (_mouseDownElem != null)
                {
                    _mouseDownElem.Tag = null;
                }

                _mouseDownElem = element;

                if (_mouseDownElem != null)
                {
                    _mouseDownElem.Tag = "MouseDown";
                }

                // Must be executed between set above and reset below
                // as setting this will override MouseDown events
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() => { }));

                UpdateTexture(false);

                // Poor mans button click animation, render again after a delay
                await Task.Delay(500);
                // The await returns control to the caller, and this render 500 ms later shows
                // whatever state the control has by then.
                UpdateTexture(false);
            }
        }

        public void SimulateMouseUp()
        {
            if (_mouseDownElem != null)
            {
                var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                args.RoutedEvent = Mouse.MouseUpEvent;
                _mouseDownElem.RaiseEvent(args);

                System.Windows.Controls.Primitives.ToggleButton toggleButton = _mouseDownElem as System.Windows.Controls.Primitives.ToggleButton;
                if (toggleButton != null)
                {
                    // IsChecked is a nullable bool: true becomes false and false becomes true,
                    // while null stays null.
                    toggleButton.IsChecked = !toggleButton.IsChecked;
                }

                _mouseDownElem.Tag = null;
                // Restores the hover marker so the element still under the pointer is drawn as
                // hovered after release.
                if (_mouseOverElem != null)
                {
                    _mouseOverElem.Tag = "MouseOver";
                }

                _mouseDownElem = null;

                // Invoke blocks until work queued at a priority higher than Background, such as
                // layout, has run, so the Tag changes are applied before the render.
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() => { }));

                UpdateTexture(false);
            }
        }

        FrameworkElement GetElementAtPosition(int page, double x, double y)
        {
            if (page < 0 || page > 3)
            {
                return null;
            }

            // Turns page plus a fraction into control pixels: page 2, x 0.5, y 0.25 gives (2.5 *
            // 512, 0.25 * 512) = (1280, 128).
            Point relativePoint = new Point((page + x) * _width / 4.0, y * _height);
            var visual = VisualTreeHelper.HitTest(this, relativePoint)?.VisualHit;

            FrameworkElement element = null;
            // Walks up to the first ButtonBase and stops at this control, so a hit on a button's
            // content resolves to the button and any other hit returns null.
            while (visual != this && visual != null)
            {
                element = visual as System.Windows.Controls.Primitives.ButtonBase;
                if (element != null)
                {
                    break;
                }

                visual = VisualTreeHelper.GetParent(visual);
            }

            return element;
        }

        void MeasureArrange()
        {
            // Fixes the size at 2048 by 512 so each Grid column is 512 wide, matching the page
            // arithmetic in GetElementAtPosition.
            Measure(new Size(_width, _height));
            Arrange(new Rect(new Size(_width, _height)));
        }

        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var point = e.GetPosition(this);
            // Passes page 0 with x scaled by 4 / _width, so x may exceed 1 and page + x maps back
            // to the same pixel: point.X 1280 gives x 2.5, which maps back to 1280.
            SimulateMouseOver(0, point.X * 4.0 / _width, point.Y / _height);
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (!_blockReentrancy)
            {
                var point = e.GetPosition(this);
                _blockReentrancy = true;
                SimulateMouseDown(0, point.X * 4.0 / _width, point.Y / _height);
                // Cleared as soon as SimulateMouseDown reaches its await, so the flag guards only
                // the synchronous part of the press.
                _blockReentrancy = false;
            }
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if (!_blockReentrancy)
            {
                _blockReentrancy = true;
                SimulateMouseUp();
                _blockReentrancy = false;
            }
        }

        /// <summary>
        /// Wired by the Click attribute of the button in _View3; it runs on real clicks and on the
        /// ClickEvent raised by SimulateMouseDown.
        /// </summary>
        void ClearDrawing_Click(object sender, RoutedEventArgs e)
        {
            VrDrawingMode.Clear();
        }

        /// <summary>A button of ApiCmdButtons executes its item's command id.</summary>
        void ApiCmdButton_Click(object sender, RoutedEventArgs e)
        {
            ABB.Robotics.RobotStudio.Environment.CommandBarButton.FromID(((VrButtonViewModel)((FrameworkElement)sender).DataContext).Id).Execute();
        }
    }
}
