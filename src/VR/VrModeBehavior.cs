/*
 * An attached InputMode property turns ToggleButtons into mutually exclusive selectors for the VR
 * session's input mode. The first time the property is set on a button, Checked, Unchecked and
 * Unloaded handlers are hooked. Checking a button unchecks the previously active one, then builds
 * a VrInputMode from the id string and assigns it to session.ActiveInputMode. Unchecking the
 * active button clears the mode. The static _activeModeButton is shared by every such button.
 * Unloading detaches the handlers, and the next Loaded restores them.
 */
using System.Windows;
using System.Windows.Controls;
using RobotStudio.API.Internal;
using System;
using System.Windows.Controls.Primitives;
using System.Reflection;

namespace RobotStudio.UI.Graphics.VR
{
    public static class VrModeBehavior
    {
        /// <summary>
        /// Registered as "InputMode" to match the GetInputMode and SetInputMode accessors, with a
        /// null default.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.RegisterAttached
            ("InputMode", typeof(string), typeof(VrModeBehavior),
                new UIPropertyMetadata(null, OnModeChanged));

        public static void SetInputMode(UIElement elem, string id)
        {
            elem.SetValue(ModeProperty, id);
        }

        public static string GetInputMode(UIElement elem)
        {
            return (string)elem.GetValue(ModeProperty);
        }

        private static void OnModeChanged(
             DependencyObject d,
             DependencyPropertyChangedEventArgs e)
        {

            // The cast means the property may only be set on a ToggleButton; any other element
            // throws InvalidCastException.
            ToggleButton btn = (ToggleButton)d;

            // Handlers are attached only on the first set from null, so changing one id to another
            // does not subscribe again.
            if (e.OldValue == null)
            {
                btn.Unloaded += new RoutedEventHandler(Btn_Unloaded);
                btn.Checked += new RoutedEventHandler(Btn_Checked);
                btn.Unchecked += new RoutedEventHandler(Btn_Unchecked);
            }
            
        }

        /// <summary>
        /// The one button whose mode is currently active, or null.
        /// </summary>
        static ToggleButton _activeModeButton;
        static void Btn_Unchecked(object sender, RoutedEventArgs e)
        {
            var btn = (ToggleButton)sender;
            if (_activeModeButton == btn)
            {   //We are changing mode
                SetMode(btn, false);
            }
        }

        static void SetMode(ToggleButton btn, bool set)
        {
            _activeModeButton = set ? btn : null;
            var session = VrEnvironment.Session;
            // _activeModeButton is updated before this return, so with no session only the active
            // button is recorded and no mode is created.
            if (session == null)
                return;
            if (set)
            {
                var id = GetInputMode(btn);
                
                // The expected form is "TypeName, AssemblyName": parts[0] is the type and parts[1]
                // the assembly, so "My.Mode, MyAssembly" becomes CreateInstance("MyAssembly",
                // "My.Mode"). Text after a second comma is ignored.
                if (id.Contains(","))
                {
                    //Assume it to be a type name
                    var parts = id.Split(',');
                    var mode = (VrInputMode)Activator.CreateInstance(parts[1].Trim(), parts[0].Trim()).Unwrap();
                    session.ActiveInputMode = mode;
                }
                else
                {
                    //Otherwise we look in the same assembly
                    var type = Assembly.GetExecutingAssembly().GetType(id);
                    // Needs the full namespace-qualified name, for example
                    // "RobotStudio.UI.Graphics.VR.VrMoveMode", and a public parameterless
                    // constructor.
                    var mode = (VrInputMode)Activator.CreateInstance(type);
                    session.ActiveInputMode = mode;
                }
            }
            else
            {
                session.ActiveInputMode = null;
            }
        }

        static void Btn_Checked(object sender, RoutedEventArgs e)
        {
            var btn = (ToggleButton)sender;
            if (_activeModeButton != btn && _activeModeButton != null)
            {
                // This raises the old button's Unchecked, whose SetMode(false) clears the session
                // mode and _activeModeButton before the new mode is set below.
                _activeModeButton.IsChecked = false;
            }
            
            SetMode(btn, true);
        }

        private static void Btn_Unloaded(object sender, RoutedEventArgs e)
        {
            var btn = (ToggleButton)sender;
            // Removing a new delegate works because delegates to the same static method compare
            // equal.
            btn.Unloaded -= new RoutedEventHandler(Btn_Unloaded);
            btn.Checked -= new RoutedEventHandler(Btn_Checked);
            btn.Unchecked -= new RoutedEventHandler(Btn_Unchecked);
            btn.Loaded += new RoutedEventHandler(Btn_Loaded);
        }

        private static void Btn_Loaded(object sender, RoutedEventArgs e)
        {
            var btn = (ToggleButton)sender;
            btn.Loaded -= new RoutedEventHandler(Btn_Loaded);
            btn.Unloaded += new RoutedEventHandler(Btn_Unloaded);
            btn.Checked += new RoutedEventHandler(Btn_Checked);
            btn.Unchecked += new RoutedEventHandler(Btn_Unchecked);
        }
    }
}
