// Stand-in for the host program (not the real one): its command registry, windows, ribbon, status
// bar, tool windows and dialogs, with only the members the add-in calls, as plain state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{
    public class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id) { Id = id; }
        public string Id { get; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string id) { Id = id; }
        public string Id { get; }
    }

    public class TrackCommandBarControlEventArgs : EventArgs
    {
        public string DisabledReason { get; set; }
    }

    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);
    public delegate void TrackCommandBarControlEventHandler(object sender, TrackCommandBarControlEventArgs e);
    public enum ExecuteCommandReason { Normal }

    /// <summary>The registry: one control per id, made the first time the id is asked for.</summary>
    public class CommandBarControl
    {
        static readonly Dictionary<string, CommandBarControl> _all = new Dictionary<string, CommandBarControl>();
        public string Id { get; private set; }
        public Image Image { get; set; } = new Bitmap(16, 16);
        public string Caption { get; set; }

        protected internal static T FromID<T>(string id) where T : CommandBarControl, new()
        {
            CommandBarControl c;
            if (!_all.TryGetValue(id, out c))
                _all[id] = c = new T { Id = id };
            return c as T;
        }

        internal static CommandBarControl Find(string id)
        {
            CommandBarControl c;
            return _all.TryGetValue(id, out c) ? c : null;
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public event UpdateCommandUIEventHandler UpdateCommandUI;
        public event ExecuteCommandEventHandler ExecuteCommand;
        public event TrackCommandBarControlEventHandler TrackCommandBarControl;

        public static CommandBarButton FromID(string id) => FromID<CommandBarButton>(id);

        internal UpdateCommandUIEventArgs RaiseUpdate()
        {
            var e = new UpdateCommandUIEventArgs(Id);
            foreach (UpdateCommandUIEventHandler h in Routed(UpdateCommandUI))
                h(this, e);
            return e;
        }

        /// <summary>A document window's handlers hear its commands only while it is the active document window.</summary>
        static IEnumerable<Delegate> Routed(Delegate d)
        {
            return (d?.GetInvocationList() ?? new Delegate[0]).Where(h => !(h.Target is DocumentWindow w) || w == DocumentWindow.ActiveDocumentWindow).ToArray();
        }

        /// <summary>Runs the command when its update handlers say it is enabled.</summary>
        public void Execute()
        {
            if (RaiseUpdate().Enabled)
                foreach (ExecuteCommandEventHandler h in Routed(ExecuteCommand))
                    h(this, new ExecuteCommandEventArgs(Id));
        }

        public Task ExecuteAsync(ExecuteCommandReason reason)
        {
            Execute();
            return Task.FromResult(0);
        }

        /// <summary>Host side: the mouse rests on the control; gives the disabled reason.</summary>
        public string RaiseTrack()
        {
            var e = new TrackCommandBarControlEventArgs();
            TrackCommandBarControl?.Invoke(this, e);
            return e.DisabledReason;
        }
    }

    public class CommandBarControlCollection : List<CommandBarControl>
    {
        public void Remove(string id) { RemoveAll(c => c.Id == id); }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public static CommandBarPopup FromID(string id) => FromID<CommandBarPopup>(id);
        public CommandBarControlCollection Controls { get; } = new CommandBarControlCollection();

        // The host's ribbon defines the stereo, selection level and snap mode menus with their items.
        static CommandBarPopup()
        {
            foreach (string id in new[] { "StereoModeOff", "StereoModeVR", "StereoModeOculusRift", "StereoModeOpenVR", "StereoModeSideBySide" })
                FromID("MenuStereoMode").Controls.Add(CommandBarButton.FromID(id));
            foreach (string level in new[] { "Curve", "Surface", "Entity", "Part", "Assembly", "Mechanism", "Target", "Instruction", "Path" })
                FromID("MenuSelectionLevel").Controls.Add(CommandBarButton.FromID("ViewSelectionLevel" + level));
            foreach (string mode in new[] { "Object", "Center", "Mid", "End", "Edge", "Gravity", "LocalOrigin", "Grid" })
                FromID("MenuSnapMode").Controls.Add(CommandBarButton.FromID("ViewSnapMode" + mode));
        }
        public event EventHandler UpdateContent;
        internal void RaiseUpdateContent() { UpdateContent?.Invoke(this, EventArgs.Empty); }
    }

    public class CommandBarGalleryPopup : CommandBarPopup
    {
        public static new CommandBarGalleryPopup FromID(string id) => FromID<CommandBarGalleryPopup>(id);

        /// <summary>
        /// No popup appears and x, y are ignored; the stub only raises UpdateContent, whereas the
        /// host opens the gallery at that point.
        /// </summary>
        public void Show(int x, int y) { RaiseUpdateContent(); }
    }

    public class CommandBarComboBox : CommandBarControl
    {
        public int SelectedIndex { get; set; } = -1;
    }

    public class DisplayCommandGroupEventArgs : EventArgs
    {
        public List<Tuple<string, object, bool, bool>> Items { get; } = new List<Tuple<string, object, bool, bool>>();
        /// <summary>
        /// The image is dropped here; only label, tag, checked and enabled are kept for each item.
        /// </summary>
        public void AddItem(string label, object tag, Image image, bool isChecked, bool enabled)
        {
            Items.Add(Tuple.Create(label, tag, isChecked, enabled));
        }
    }

    public class CommandGroupExecuteCommandEventArgs : EventArgs
    {
        public CommandGroupExecuteCommandEventArgs(object tag) { Tag = tag; }
        public object Tag { get; }
    }

    public delegate void DisplayCommandGroupEventHandler(object sender, DisplayCommandGroupEventArgs e);
    public delegate void CommandGroupExecuteCommandEventHandler(object sender, CommandGroupExecuteCommandEventArgs e);

    /// <summary>A menu whose items the add-in lists when it is opened.</summary>
    public class CommandBarButtonGroup : CommandBarControl
    {
        public static CommandBarButtonGroup FromID(string id) => FromID<CommandBarButtonGroup>(id);
        public event DisplayCommandGroupEventHandler DisplayCommandGroup;
        public event CommandGroupExecuteCommandEventHandler ExecuteCommand;

        /// <summary>Host side: the menu opens; gives (label, tag, checked, enabled) per item.</summary>
        public List<Tuple<string, object, bool, bool>> Display()
        {
            var e = new DisplayCommandGroupEventArgs();
            DisplayCommandGroup?.Invoke(this, e);
            return e.Items;
        }

        /// <summary>Host side: an item is clicked.</summary>
        public void Execute(object tag) { ExecuteCommand?.Invoke(this, new CommandGroupExecuteCommandEventArgs(tag)); }
    }

    public class Window
    {
        bool _closing;
        public string Id { get; set; }
        public string Caption { get; set; }
        public Control Control { get; set; }
        public event CancelEventHandler Closing;
        public event EventHandler Closed;
        public static Window ActiveWindow { get; set; }

        public void Close()
        {
            if (_closing)
                return;
            _closing = true;
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            _closing = false;
            if (e.Cancel)
                return;
            UIEnvironment.Windows.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DocumentWindow : Window
    {
        static DocumentWindow _active;
        public static event EventHandler ActiveDocumentWindowChanged;

        protected DocumentWindow(string id) { Id = id; }

        /// <summary>The document window in front; its graphic control becomes the active one.</summary>
        public static DocumentWindow ActiveDocumentWindow
        {
            get { return _active; }
            set
            {
                _active = value;
                ActiveDocumentWindowChanged?.Invoke(null, EventArgs.Empty);
                GraphicControl.ActiveGraphicControl = value?.Control as GraphicControl;
            }
        }
    }

    public class WindowCollection : IEnumerable<Window>
    {
        readonly List<Window> _windows = new List<Window>();
        public Window this[string id] => _windows.FirstOrDefault(w => w.Id == id);

        /// <summary>Shows the window; a document window is brought to front.</summary>
        public void Add(Window w)
        {
            _windows.Add(w);
            if (w.Control != null && !w.Control.IsHandleCreated)
                w.Control.CreateControl();
            if (w is DocumentWindow dw)
                DocumentWindow.ActiveDocumentWindow = dw;
        }

        internal void Remove(Window w)
        {
            _windows.Remove(w);
            if (DocumentWindow.ActiveDocumentWindow == w)
                DocumentWindow.ActiveDocumentWindow = _windows.OfType<DocumentWindow>().LastOrDefault();
        }

        public IEnumerator<Window> GetEnumerator() => _windows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _windows.GetEnumerator();
    }

    public class RibbonTab
    {
        public string Name { get; set; }
    }

    public class RibbonContextTabGroup
    {
        static readonly Dictionary<string, RibbonContextTabGroup> _groups = new Dictionary<string, RibbonContextTabGroup>();
        public List<RibbonTab> RibbonTabs { get; } = new List<RibbonTab>();

        public static RibbonContextTabGroup FromSelectionType(string type)
        {
            RibbonContextTabGroup g;
            if (!_groups.TryGetValue(type, out g))
            {
                _groups[type] = g = new RibbonContextTabGroup();
                g.RibbonTabs.Add(new RibbonTab { Name = type });
            }
            return g;
        }
    }

    public class StatusBarPane
    {
        readonly Dictionary<string, bool> _tabs = new Dictionary<string, bool>();
        public StatusBarPane(Control control) { Control = control; }
        public Control Control { get; }
        public bool AutoSize { get; set; }
        public Point ControlOffset { get; set; }
        public bool DefaultTabVisibility { get; set; } = true;
        public void SetTabVisibility(string tab, bool visible) { _tabs[tab] = visible; }

        /// <summary>Host side: whether the pane shows while the named ribbon tab is active.</summary>
        public bool IsVisibleOn(string tab)
        {
            bool v;
            return _tabs.TryGetValue(tab, out v) ? v : DefaultTabVisibility;
        }
    }

    public class StatusBar
    {
        public List<StatusBarPane> Panes { get; } = new List<StatusBarPane>();
    }

    public class ApplicationMenu
    {
        public string OpenOptionsPage { get; private set; }
        public void LaunchOptionsPage(string page) { OpenOptionsPage = page; }
    }

    public static class UIEnvironment
    {
        public static WindowCollection Windows { get; } = new WindowCollection();
        /// <summary>
        /// This stub has no main window and always returns null, whereas the host returns its main
        /// application window.
        /// </summary>
        public static IWin32Window MainWindow => null;
        public static ApplicationMenu ApplicationMenu { get; } = new ApplicationMenu();
        public static List<RibbonContextTabGroup> VisibleRibbonContextualTabs { get; } = new List<RibbonContextTabGroup>();
        public static RibbonTab ActiveRibbonTab { get; set; }
        public static StatusBar StatusBar { get; } = new StatusBar();
        public static string NotificationText { get; private set; }
        public static object[] ContextMenuObjects { get; private set; }
        public static event EventHandler Idle;

        public static CommandBarControlIndexer CommandBarControls { get; } = new CommandBarControlIndexer();

        /// <summary>
        /// The image is ignored and nothing is shown; only the text is recorded for tests to read,
        /// whereas the host displays the notification area.
        /// </summary>
        public static void ShowNotificationArea(Image image, string text) { NotificationText = text; }
        public static void HideNotificationArea() { NotificationText = null; }
        /// <summary>
        /// The position is ignored and no menu opens; only the objects are recorded, whereas the
        /// host opens a context menu for them at x, y.
        /// </summary>
        public static void ShowContextMenu(object[] objects, int x, int y) { ContextMenuObjects = objects; }

        /// <summary>Host side: the application has gone idle.</summary>
        public static void RaiseIdle() { Idle?.Invoke(null, EventArgs.Empty); }
    }

    public class CommandBarControlIndexer
    {
        internal CommandBarControlIndexer()
        {
            CommandBarControl.FromID<CommandBarComboBox>("ComboFreehandReference");
        }
        public CommandBarControl this[string id] => CommandBarControl.Find(id);
    }

    /// <summary>A control for a tool window: ToolControlManager makes it and shows it in its host.</summary>
    public class ToolControlBase : UserControl { }

    public class ToolHost
    {
        public string Name { get; set; }
        public Control ActiveTool { get; set; }
    }

    public static class ToolControlManager
    {
        static readonly Dictionary<string, ToolHost> _hosts = new Dictionary<string, ToolHost>();
        static readonly Dictionary<string, ToolHost> _commands = new Dictionary<string, ToolHost>();

        public static ToolHost FindToolHost(string name)
        {
            ToolHost h;
            if (!_hosts.TryGetValue(name, out h))
                _hosts[name] = h = new ToolHost { Name = name };
            return h;
        }

        public static void RegisterToolCommand(string id, ToolHost host)
        {
            if (!_commands.ContainsKey(id))
                _commands[id] = host;
        }

        public static void ShowTool(Type type, string id)
        {
            ToolHost host;
            if (!_commands.TryGetValue(id, out host))
                return;
            host.ActiveTool = (Control)Activator.CreateInstance(type, true);
        }
    }

    public class ToolBarControl : UserControl
    {
        public CommandBar CommandBar { get; } = new CommandBar();
        public int PreferredWidth => CommandBar.Controls.Count * 26;
    }

    public class CommandBar
    {
        public List<CommandBarControl> Controls { get; } = new List<CommandBarControl>();
    }
}
