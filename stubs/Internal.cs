// Stand-in for the host program's internal services (not the real ones): command handler base,
// dialogs, screen tips, object services and saved views, with only the members the add-in calls.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace ABB.Robotics.RobotStudio.UI
{
    public static class Images
    {
        public static Image Information { get; } = new Bitmap(16, 16);
    }
}

namespace RobotStudio.API.Internal
{
    public enum ApiControllerConnectionState { Disconnected, Connected }

    public static class ApiConfiguration
    {
        public static string BuildTag { get; set; } = "Release";
    }
}

namespace ABBInternal.GUISupport
{
    /// <summary>Registers a handler's commands and routes their events to its overrides.</summary>
    public abstract class CommandHandlerBase
    {
        protected void Register(string id)
        {
            CommandBarButton b = CommandBarButton.FromID(id);
            b.UpdateCommandUI += (s, e) => OnUpdateUi(e.Id, e);
            b.ExecuteCommand += (s, e) => OnExecuteCommand(e);
            b.TrackCommandBarControl += (s, e) => OnTrack(id, e);
        }

        public virtual void OnExecuteCommand(ExecuteCommandEventArgs e) { }
        public virtual void OnUpdateUi(string id, UpdateCommandUIEventArgs e) { }
        public virtual void OnTrack(string id, TrackCommandBarControlEventArgs e) { }
    }

    public interface IDialogPageBase
    {
        string Caption { get; }
    }

    public interface IDialogPage
    {
        bool Apply();
    }

    /// <summary>A window the host can print; declared without members (see the README).</summary>
    public interface IWpfPrintableWindow { }

    public static class DialogBox
    {
        /// <summary>Shows the control in a modal dialog with OK and Cancel.</summary>
        public static DialogResult Show(IWin32Window owner, Control page)
        {
            using (var form = new Form { Text = (page as IDialogPageBase)?.Caption ?? page.Text })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
                page.Dock = DockStyle.Fill;
                form.ClientSize = new Size(page.Width, page.Height + 2 * ok.Height);
                form.Controls.Add(page);
                form.Controls.Add(ok);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // taken out before the dialog's handles are destroyed, so the caller still has a live page
                form.FormClosed += (s, e) => form.Controls.Remove(page);
                DialogResult r = form.ShowDialog(owner);
                return r;
            }
        }
    }

    public class ProgressDialog
    {
        public bool SupportsProgress { get; set; } = true;
        public static Task<ProgressDialog> ShowThreaded(IWin32Window owner) => Task.FromResult(new ProgressDialog());
        public void Close() { }
    }

    public static class Win32
    {
        /// <summary>Loads a cursor that the calling assembly embeds under that name.</summary>
        public static Cursor LoadCursor(string name)
        {
            Assembly asm = Assembly.GetCallingAssembly();
            string res = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name, StringComparison.Ordinal));
            using (Stream s = res == null ? null : asm.GetManifestResourceStream(res))
                return s == null ? Cursors.Default : new Cursor(s);
        }

        public static bool DeleteObject(IntPtr handle) => true;
    }

    public static class ColorDialogExtensions
    {
        static int[] _custom = new int[0];
        public static void LoadCustomColors(this ColorDialog dialog) { dialog.CustomColors = _custom; }
        public static void SaveCustomColors(this ColorDialog dialog) { _custom = dialog.CustomColors; }
    }

    public static class FileServices
    {
        public static string GetFileSizeString(long bytes) => (bytes + 1023) / 1024 + " KB";
    }
}

namespace ABBInternal.EnvironmentAPI
{
    public static class EventDispatcher
    {
        public static void RaiseUpdateUI(CommandBarControl command, out bool enabled, out bool check)
        {
            UpdateCommandUIEventArgs e = (command as CommandBarButton)?.RaiseUpdate() ?? new UpdateCommandUIEventArgs(command.Id);
            enabled = e.Enabled;
            check = e.Checked;
        }

        public static void RaiseUpdateContent(CommandBarPopup popup) { popup.RaiseUpdateContent(); }
    }
}

namespace ABBInternal.StudioAppFramework
{
    /// <summary>Shows the tip of the control the mouse rests on, with its disabled reason.</summary>
    public class ScreenTipManager
    {
        public ScreenTipManager(Control parent) { ParentControl = parent; }
        /// <summary>Host side: the manager whose tip is on screen (it tracks a control), or null.</summary>
        public static ScreenTipManager Shown { get; private set; }
        public Control ParentControl { get; private set; }
        public Point Location { get; set; }
        public CommandBarControl TrackedControl { get; private set; }
        public string DisabledReason { get; private set; }
        public void SetParentControl(Control parent) { ParentControl = parent; }

        public void SetTrackedControl(CommandBarControl control)
        {
            TrackedControl = control;
            Shown = control != null ? this : Shown == this ? null : Shown;
            DisabledReason = (control as CommandBarButton)?.RaiseTrack();
        }
    }
}

namespace ABBInternal.SpecialNodes
{
    /// <summary>The browser node of a work object's object frame.</summary>
    public class SpecialNodeWobjObjectFrame : ProjectObject
    {
        public SpecialNodeWobjObjectFrame(ProjectObject wobj)
        {
            Parent = wobj;
            Name = wobj.Name + "_of";
        }
    }
}

namespace ABBInternal.StationLogic
{
    public static class ObjectServices
    {
        public static bool HasGeometry(GraphicComponent gc)
        {
            return gc is Part p ? p.HasGeometry : gc is IHasGraphicComponents g && g.GraphicComponents.Any(HasGeometry);
        }

        public static bool IsLibraryOrChild(object o) => o is GraphicComponentLibrary || IsLibraryChild(o);
        public static bool IsLibraryChild(this object o) => (o as ProjectObject)?.Parent?.GetInternalParentOfType<GraphicComponentLibrary>(true) != null;
        public static bool IsMechanismChild(this object o) => (o as ProjectObject)?.GetInternalParentOfType<Mechanism>() != null;
    }

    public static class ComponentServices
    {
        public static bool CanDrop(IDataObject data) => data != null && data.GetDataPresent(DataFormats.FileDrop);

        /// <summary>Imports the dropped library files at the point.</summary>
        public static void HandleDrop(IDataObject data, Vector3? point)
        {
            foreach (string file in (string[])data.GetData(DataFormats.FileDrop))
                Logger.AddMessage(new LogMessage("Imported " + Path.GetFileName(file) + " at " + point));
        }
    }

    public static class StationsHelper
    {
        public static event Action BoxSelectionNotify;

        /// <summary>Host side: the user has made a box selection.</summary>
        public static void NotifyBoxSelection() { BoxSelectionNotify?.Invoke(); }

        /// <summary>Puts saved view n of the station into the control; its name is the caption.</summary>
        public static void LoadView(Station station, int n, GraphicControl gc, float time, out string caption)
        {
            Camera cam = station.Cameras[n];
            gc.LookFrom = cam.LookFrom;
            gc.LookAt = cam.LookAt;
            caption = cam.Name;
        }
    }
}
