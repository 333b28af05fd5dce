// Example host: does the host program's part for the add-in, one typed line a time (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.SpecialNodes;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics;
using RobotStudio.UI.Graphics;

static class Program
{
    static Station _station;
    static readonly Dictionary<string, ProjectObject> _named = new Dictionary<string, ProjectObject>();

    /// <summary>
    /// Windows Forms needs a single-threaded apartment for modal dialogs and for OLE data such as
    /// the DataObject that the drag command builds.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // Supplies the host's own FileClose handlers: the command is enabled only while a project
        // is active, and executing it closes that project.
        CommandBarButton.FromID("FileClose").UpdateCommandUI += (s, e) => e.Enabled = Project.ActiveProject != null;
        CommandBarButton.FromID("FileClose").ExecuteCommand += (s, e) => Project.ActiveProject.Close();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Splitting on spaces with empty entries removed means repeated spaces never produce
            // empty tokens. A value can therefore never hold a space, and Input turns underscores
            // back into spaces for that reason.
            string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#"))
                continue;
            // The echo is written before the command runs, so any output or error that follows can
            // be matched to its line.
            Console.WriteLine("> " + line);
            try
            {
                Run(a);
            }
            catch (Exception ex)
            {
                // Any exception is printed and the loop goes on to the next line. Whatever the
                // command changed before it threw stays in effect.
                Console.WriteLine("error: " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same way whatever the machine's locale is.
    /// </summary>
    static double D(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Reads three consecutive tokens starting at index i, e.g. V(a, 2) of "part p 1 2 3" gives (1,
    /// 2, 3).
    /// </summary>
    static Vector3 V(string[] a, int i) => new Vector3(D(a[i]), D(a[i + 1]), D(a[i + 2]));
    /// <summary>
    /// Returns the token after the first occurrence of key, or null. Index 0 is refused so the
    /// command word is never treated as a key. For "tool t 0 0 0.1 on r1", "on" is at 5 and the
    /// result is "r1".
    /// </summary>
    static string Arg(string[] a, string key) => Array.IndexOf(a, key) is int i && i > 0 && i + 1 < a.Length ? a[i + 1] : null;

    static ProjectObject Find(string name)
    {
        ProjectObject o;
        string[] n = name.Split('.'); // PART.body, PART.fN: face N (+X -X +Y -Y +Z -Z) of its first body
        // The dotted form applies only when the text before the dot resolves to a Part. Otherwise
        // the whole name, dot included, goes through the lookups below. "box.f3" takes
        // Substring(1) of "f3" and indexes face 3.
        if (n.Length > 1 && Find(n[0]) is Part p)
            return n[1] == "body" ? (ProjectObject)p.Bodies[0] : p.Bodies[0].Shells[0].Faces[int.Parse(n[1].Substring(1))];
        // Objects registered through Add win over station objects that have the same name.
        if (_named.TryGetValue(name, out o))
            return o;
        // The search falls back to every station descendant by Name and gives null when no station
        // exists yet.
        return _station?.Descendants().FirstOrDefault(x => x.Name == name);
    }

    static T Add<T>(T o, string name) where T : ProjectObject
    {
        // A repeated name overwrites the earlier _named entry, so Find then returns the newest
        // object.
        o.Name = name;
        _named[name] = o;
        return o;
    }

    static void Place(GraphicComponent gc, string[] a, int i)
    {
        // The placement is a pure translation from three tokens; it has no rotation.
        gc.Transform.Matrix = new Matrix4(V(a, i));
        // With "in PARENT" the component goes into that object's graphic components. The cast
        // throws if the parent has none, and Main reports that.
        string parent = Arg(a, "in");
        (parent == null ? _station.GraphicComponents : ((IHasGraphicComponents)Find(parent)).GraphicComponents).Add(gc);
    }

    /// <summary>A six-axis arm (or a one-axis positioner) made of box links.</summary>
    static Mechanism Mechanism(string name, MechanismType type, string[] a)
    {
        // The mechanism is registered and placed from tokens 2..4 before its links are built.
        var m = Add(new Mechanism { MechanismType = type }, name);
        Place(m, a, 2);
        // The base link is not passed to Add, so only the station-descendant search in Find can
        // reach it.
        var base0 = new Link { Name = name + "_base" };
        base0.AddBox(new Vector3(0.3, 0.3, 0.2));
        m.GraphicComponents.Add(base0);
        // Each pair holds the joint frame given to AddJoint and the box size of the link moved by
        // that joint. A positioner gets one flat plate; a robot gets six joints.
        var joints = type == MechanismType.Positioner
            ? new[] { Tuple.Create(new Matrix4(new Vector3(0, 0, 0.2)), new Vector3(0.6, 0.6, 0.05)) }
            : new[]
            {
                Tuple.Create(new Matrix4(new Vector3(0, 0, 0.2)), new Vector3(0.2, 0.2, 0.3)),
                Tuple.Create(new Matrix4(new Vector3(0, 0, 0.3)) * new Matrix4(Vector3.XVector, Math.PI / 2), new Vector3(0.1, 0.6, 0.1)),
                Tuple.Create(new Matrix4(new Vector3(0, 0.6, 0)), new Vector3(0.5, 0.1, 0.1)),
                Tuple.Create(new Matrix4(new Vector3(0.5, 0, 0)) * new Matrix4(Vector3.YVector, Math.PI / 2), new Vector3(0.08, 0.08, 0.1)),
                Tuple.Create(new Matrix4(new Vector3(0, 0, 0.1)) * new Matrix4(Vector3.YVector, -Math.PI / 2), new Vector3(0.08, 0.08, 0.08)),
                Tuple.Create(new Matrix4(new Vector3(0.1, 0, 0)) * new Matrix4(Vector3.YVector, Math.PI / 2), new Vector3(0.06, 0.06, 0.02)),
            };
        for (int i = 0; i < joints.Length; i++)
        {
            // Links are named NAME_link1 to NAME_link6, counted from 1, and registered so commands
            // can refer to them.
            var link = Add(new Link(), name + "_link" + (i + 1));
            link.AddBox(joints[i].Item2);
            // Every joint gets the range -π to π.
            m.AddJoint(joints[i].Item1, -Math.PI, Math.PI, link);
        }
        return m;
    }

    /// <summary>
    /// Dispatches on the first token. Every other token is an argument read by position or, through
    /// Arg, after a keyword.
    /// </summary>
    static void Run(string[] a)
    {
        switch (a[0])
        {
            case "station":
                // Clearing the names keeps objects from an earlier station from resolving once the
                // new one is active.
                _named.Clear();
                Project.ActiveProject = _station = Add(new Station(), a[1]);
                break;
            case "part":
                var part = Add(new Part(), a[1]);
                // Syntax: part NAME sx sy sz x y z [in PARENT]. The box size comes from tokens
                // 2..4, the position from 5..7.
                part.AddBox(V(a, 2));
                Place(part, a, 5);
                break;
            case "group":
                // Five placeholder tokens are put in front, so index 2..4 read "0 0 0" and the
                // group sits at the origin. Arg still finds "in" further along the lengthened
                // array.
                Place(Add(a.Contains("library") ? new GraphicComponentLibrary() : new GraphicComponentGroup(), a[1]), new[] { "", "", "0", "0", "0" }.Concat(a).ToArray(), 2);
                break;
            case "frame":
                _station.Frames.Add(Add(new Frame(), a[1]));
                ((Frame)Find(a[1])).Transform.Matrix = new Matrix4(V(a, 2));
                break;
            case "target":
                Add(new RsTarget(), a[1]).Transform.Matrix = new Matrix4(V(a, 2));
                break;
            case "wobj":
                Add(new RsWorkObject(), a[1]).UserFrame.Matrix = new Matrix4(V(a, 2));
                // A special node is built on the work object and registered as NAME_of so it can
                // be selected and shown on its own.
                Add(new SpecialNodeWobjObjectFrame(Find(a[1])), a[1] + "_of");
                break;
            case "tool":
                var tool = Add(new RsToolData(), a[1]);
                tool.Frame.Matrix = new Matrix4(V(a, 2));
                // "on OBJECT" is optional; the named object must be a GraphicComponent for the
                // mount.
                if (Arg(a, "on") != null)
                    tool.MountOn((GraphicComponent)Find(Arg(a, "on")));
                break;
            case "robot":
            case "positioner":
                Mechanism(a[1], a[0] == "robot" ? MechanismType.Robot : MechanismType.Positioner, a);
                break;
            case "attach":
                _station.Attachments.Add(new Attachment { AttachmentChild = Find(a[1]), AttachmentParent = Find(a[2]) });
                break;
            case "controller":
                var mech = (Mechanism)Find(a[2]);
                // Syntax: controller NAME MECHANISM [tool T] [run] [connected]. The task is shared
                // by the mechanism, the station's active task and the controller.
                var task = new RsTask { Mechanism = mech, ActiveTool = Find(Arg(a, "tool") ?? "") as RsToolData };
                mech.Task = _station.ActiveTask = task;
                // Without "run" or "connected" the system state and the connection state keep
                // their enum defaults.
                var ctrl = Add(new RsIrc5Controller { SystemState = a.Contains("run") ? ABB.Robotics.RobotStudio.Stations.Rapid.SystemState.Run : default }, a[1]);
                ctrl.ControllerConnection.State = a.Contains("connected") ? ApiControllerConnectionState.Connected : default;
                ctrl.Tasks.Add(task);
                _station.Irc5Controllers.Add(ctrl);
                break;
            case "path":
                Add(new RsPathProcedure(), a[1]);
                break;
            case "sensor":
                // The smart component's behaviour comes from the class named in
                // CodeBehindLocation. Its PartLow property holds the object named by token 2, and
                // it gets one signal called Input.
                var sc = Add(new SmartComponent { CodeBehindLocation = "RobotStudio.Services.Modeling.BuiltIn.GraphicSwitch,RobotStudio.Services.Modeling" }, a[1]);
                sc.Properties.Add(new DynamicProperty { Name = "PartLow", Value = Find(a[2]) });
                sc.IOSignals.Add(new IOSignal { Name = "Input" });
                _station.GraphicComponents.Add(sc);
                break;
            case "collisionset":
                _station.CollisionSets.Add(Add(new CollisionSet(), a[1]));
                break;
            case "camera":
                _station.Cameras.Add(Add(new Camera { LookFrom = V(a, 2), LookAt = V(a, 5) }, a[1]));
                break;
            case "markup":
                // The markup text is tokens 2 onward joined by single spaces, so runs of spaces in
                // the typed line collapse to one.
                _station.Markups.Add(Add(new Markup { Text = string.Join(" ", a.Skip(2)) }, a[1]));
                break;
            case "headset":
                // The token must be a GraphicStereoMode member name; Enum.Parse throws for
                // anything else.
                ApiServices.Graphics.AvailableStereoModes.Add((GraphicStereoMode)Enum.Parse(typeof(GraphicStereoMode), a[1]));
                break;
            case "view":
                // An optional number picks the station camera by index for the new window.
                UIEnvironment.Windows.Add(a.Length > 1 ? new GraphicWindow(_station, int.Parse(a[1])) : new GraphicWindow(_station));
                Console.WriteLine("window: " + DocumentWindow.ActiveDocumentWindow.Caption);
                break;
            case "close":
                DocumentWindow.ActiveDocumentWindow?.Close();
                Console.WriteLine("windows: " + string.Join(", ", UIEnvironment.Windows.Select(w => w.Caption)) + "; project: " + Project.ActiveProject);
                break;
            case "start":
                // Both start stages run in this order, the free one first.
                RobotStudio.UI.Graphics.Main.InitializeFree();
                RobotStudio.UI.Graphics.Main.InitializeFull();
                Console.WriteLine("started");
                break;
            case "select":
                Selection.SelectedObjects.Clear();
                foreach (string n in a.Skip(1))
                    Selection.SelectedObjects.Add(Find(n) ?? throw new ArgumentException("no object " + n));
                break;
            case "exec":
                var e = CommandState(a[1]);
                // The command is executed even when it reports disabled; the message only records
                // that it was.
                if (!e.Enabled)
                    Console.WriteLine(a[1] + " is disabled");
                CommandBarButton.FromID(a[1]).Execute();
                break;
            case "state":
                foreach (string id in a.Skip(1))
                    Console.WriteLine(id + ": " + (CommandState(id).Enabled ? "enabled" : "disabled") + (CommandState(id).Checked ? ", checked" : ""));
                break;
            case "track":
                Console.WriteLine(a[1] + ": " + CommandBarButton.FromID(a[1]).RaiseTrack());
                break;
            case "pick":
                // "-" picks nothing at the given point, tokens 2..4.
                GraphicPicker.RaisePick(a[1] == "-" ? null : Find(a[1]), V(a, 2));
                break;
            case "undo":
                Project.UndoContext.Undo();
                break;
            case "idle":
                UIEnvironment.RaiseIdle();
                break;
            case "button":
                var gc = GraphicControl.ActiveGraphicControl;
                var b = gc.Buttons.First(x => x.Id == a[1]);
                // Any second word other than "click" tracks the button. Only tracking prints the
                // screen tip it shows.
                if (a[2] == "click") gc.ClickButton(b); else gc.TrackButton(b);
                if (a[2] != "click")
                    Console.WriteLine("screen tip: " + ABBInternal.StudioAppFramework.ScreenTipManager.Shown?.TrackedControl.Id + " at " + ABBInternal.StudioAppFramework.ScreenTipManager.Shown?.Location);
                break;
            case "popup":
                Console.WriteLine(a[1] + ": " + string.Join(" ", CommandBarPopup.FromID(a[1]).Controls.Select(c => c.Id)));
                break;
            case "dialog":
                // Syntax: dialog ok|cancel [ms] [KEY VALUE ...], given before the command that
                // opens the dialog. A Windows Forms timer ticks inside the modal dialog's message
                // loop, so the handler runs while the dialog is open. The default delay is 300 ms.
                var timer = new Timer { Interval = a.Length > 2 ? int.Parse(a[2]) : 300 };
                timer.Tick += (s, ev) =>
                {
                    // The timer is stopped first so it acts only once.
                    timer.Stop();
                    var f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                    if (f != null)
                        try { Console.WriteLine("dialog: " + f.GetType().Name); Input(f, a.Skip(3).ToArray()); }
                        finally { f.DialogResult = a[1] == "ok" ? DialogResult.OK : DialogResult.Cancel; }
                };
                timer.Start();
                break;
            case "input":
                var active = ToolControlManager.FindToolHost("ObjectBrowser").ActiveTool;
                Input(active, a.Skip(1).ToArray());
                // Each input is printed with the index that Input accepts as a key, followed by
                // its current value.
                Console.WriteLine(active.GetType().Name + ": " + string.Join(", ", Inputs(active).Select((c, i) => i + " " + c.GetType().Name + " " + (c is NumericUpDown n ? n.Value.ToString() : c is CheckBox k ? k.Checked.ToString() : c.Text))));
                break;
            case "menu":
                var items = CommandBarButtonGroup.FromID(a[1]).Display();
                // Items are counted from 1. Item4 is the enabled flag, and a disabled item is
                // listed but not executed.
                if (a.Length > 2 && items[int.Parse(a[2]) - 1].Item4)
                    CommandBarButtonGroup.FromID(a[1]).Execute(items[int.Parse(a[2]) - 1].Item2);
                Console.WriteLine(a[1] + ": " + string.Join(", ", items.Select(i => i.Item1 + (i.Item4 ? "" : " (disabled)"))));
                break;
            case "rightclick":
                GraphicControl.ActiveGraphicControl.RaiseMouseUp(new MouseEventArgs(MouseButtons.Right, 1, int.Parse(a[1]), int.Parse(a[2]), 0));
                Console.WriteLine("context menu: " + string.Join(", ", UIEnvironment.ContextMenuObjects.Cast<Type>().Select(t => t.Name)));
                break;
            case "drag":
                var data = new DataObject(DataFormats.FileDrop, new[] { a.Length > 4 ? a[4] : "" });
                var view = GraphicControl.ActiveGraphicControl;
                // DragEventArgs takes screen coordinates, so the typed client point is converted
                // first.
                var p = view.PointToScreen(new System.Drawing.Point(int.Parse(a[2]), int.Parse(a[3])));
                view.RaiseDrag(a[1], new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.None));
                PrintGraphics(view.TemporaryGraphics);
                break;
            case "window":
                UIEnvironment.Windows.Add(new Window { Id = a[1] });
                break;
            case "wait":
                // Messages are pumped every 10 ms until the time is up, so timers, including the
                // one set by the dialog command, can fire.
                for (var end = DateTime.Now.AddMilliseconds(int.Parse(a[1])); DateTime.Now < end; System.Threading.Thread.Sleep(10))
                    Application.DoEvents();
                break;
            case "ui":
                Console.WriteLine("selected: " + string.Join(", ", Selection.SelectedObjects.Select(o => o + (o is ProjectObject po && po.Parent != null ? " in " + po.Parent : ""))));
                Console.WriteLine("window: " + Window.ActiveWindow?.Id + "; options page: " + UIEnvironment.ApplicationMenu.OpenOptionsPage + "; tool: " + ToolControlManager.FindToolHost("ObjectBrowser").ActiveTool?.GetType().Name
                    + "; tabs: " + string.Join(" ", UIEnvironment.VisibleRibbonContextualTabs.Select(t => t.RibbonTabs[0].Name)) + "; active tab: " + UIEnvironment.ActiveRibbonTab?.Name);
                foreach (StatusBarPane sp in UIEnvironment.StatusBar.Panes)
                    Console.WriteLine("pane " + sp.Control.GetType().Name + " '" + sp.Control.Text + "' [" + string.Join(" ", ((sp.Control as ToolBarControl)?.CommandBar.Controls ?? new List<CommandBarControl>()).Select(c => c.Id))
                        + "] on " + string.Join(" ", new[] { "Home", "Modeling", "Simulation", "Controller", "RAPID", "Add-Ins" }.Where(sp.IsVisibleOn)));
                var v = GraphicControl.ActiveGraphicControl;
                foreach (string n in "AdvancedLighting ShowFloor ShowUCSGrid ShowUCSFrame ShowCoordinateSystem ShowButtons AutoTransparency BackColor FloorSize StereoMode".Split(' '))
                    Console.Write(v == null ? "" : n + "=" + typeof(GraphicControl).GetProperty(n).GetValue(v) + " ");
                Console.WriteLine(v == null ? "" : string.Join(" ", v.Buttons.Select(x => x.Id + (x.Enabled ? "+" : "-") + (x.Checked ? "*" : ""))));
                break;
            case "graphics":
                PrintGraphics(GraphicControl.ActiveGraphicControl.TemporaryGraphics);
                PrintGraphics(_station.TemporaryGraphics);
                break;
            case "boxselect":
                // The notification area is hidden first, so the printed text is only what the box
                // selection sets.
                UIEnvironment.HideNotificationArea();
                ABBInternal.StationLogic.StationsHelper.NotifyBoxSelection();
                Console.WriteLine("tip: " + UIEnvironment.NotificationText);
                break;
            case "look":
                var cam = GraphicControl.ActiveGraphicControl;
                Console.WriteLine("from " + cam.LookFrom + " at " + cam.LookAt + ", " + cam.Representation + ", " + cam.Projection + ", " + cam.Picker.SelectionMode + ", " + cam.Picker.FreehandMode + (cam.Cursor == Cursors.Default ? "" : ", ruler cursor"));
                break;
            case "show":
                // The remaining tokens are joined back together so names with spaces can be found.
                // Without a name the whole station is listed.
                Show(a.Length > 1 ? Find(string.Join(" ", a.Skip(1))) : null);
                break;
            case "texcoords":
                var shape = (GfxGeoShape)((PartDef)StationsApiExtensionMethods.GetDefinition((Part)Find(a[1]))).GfxPart.Shape;
                // Tokens 3 and 4 scale the u and v coordinates before they are read back.
                if (a.Length > 4)
                    shape.TransformTexCoords(-1, GfxTexCoordOp.Scale, float.Parse(a[3]), float.Parse(a[4]));
                var uv = TexCoords(shape);
                Console.WriteLine("u " + uv.Min(t => t.u) + ".." + uv.Max(t => t.u) + ", v " + uv.Min(t => t.v) + ".." + uv.Max(t => t.v));
                break;
            case "vr":
                var session = new OpenVrSession();
                VrEnvironment.Session = session;
                Console.WriteLine("vr ui: " + VrInternal.UserInterfaceServiceFactory?.Method.Name);
                // The input mode class is looked up by name in the graphics assembly's VR
                // namespace and created with its parameterless constructor.
                Type type = typeof(GraphicWindow).Assembly.GetType("RobotStudio.UI.Graphics.VR." + a[1]);
                session.ActiveInputMode = (VrInputMode)Activator.CreateInstance(type);
                break;
            case "vrframe":
                var ses = VrEnvironment.Session;
                Vector3 dir = V(a, 4);
                dir.Normalize();
                // The controller's -Z axis is made to point along dir. X is Z×dir, and the X axis
                // takes its place when dir is nearly vertical, where that cross product nears
                // zero. For dir (1,0,0): x = (0,1,0), z = (-1,0,0), y = (-dir)×x = (0,0,-1).
                Vector3 x = Math.Abs(dir.z) > 0.9 ? Vector3.XVector : Vector3.ZVector.Cross(dir);
                x.Normalize();
                ses.RightController.Transform = new Matrix4(x, (-dir).Cross(x), -dir, V(a, 1));
                ses.RightController.TriggerPressed = a.Length > 7 && a[7] == "trigger";
                // A haptic pulse is reported when the count grows while the input mode updates.
                int pulses = ses.RightController.HapticPulses;
                ses.ActiveInputMode.Update(ses);
                if (ses.RightController.HapticPulses > pulses)
                    Console.WriteLine("haptic pulse");
                break;
            case "vrclear":
                typeof(GraphicWindow).Assembly.GetType("RobotStudio.UI.Graphics.VR.VrDrawingMode").GetMethod("Clear").Invoke(null, null);
                break;
            default:
                Console.WriteLine("unknown line");
                break;
        }
    }

    static UpdateCommandUIEventArgs CommandState(string id)
    {
        bool enabled, check;
        // The update event is raised through the dispatcher and its results are copied into fresh
        // args, so callers see what the handlers decided.
        ABBInternal.EnvironmentAPI.EventDispatcher.RaiseUpdateUI(CommandBarButton.FromID(id), out enabled, out check);
        return new UpdateCommandUIEventArgs(id) { Enabled = enabled, Checked = check };
    }

    /// <summary>
    /// Walks the controls depth first, keeping text, up-down, button, list and combo controls and
    /// panels of exactly type Panel, and descending into any other control. This order defines the
    /// index keys used by Input.
    /// </summary>
    static IEnumerable<Control> Inputs(Control c) => c.Controls.Cast<Control>().SelectMany(k =>
        k is TextBoxBase || k is UpDownBase || k is ButtonBase || k is ListBox || k is ComboBox || k.GetType() == typeof(Panel) ? new[] { k } : Inputs(k));

    /// <summary>Sets controls of a tool or dialog as a person would: KEY (index or type name) VALUE pairs.</summary>
    static void Input(Control root, string[] a)
    {
        // Pairs are read two at a time; an odd trailing key is ignored.
        for (int i = 0; i + 1 < a.Length; i += 2)
        {
            // A number picks by index in Inputs. Other keys are tried as a control name searched
            // through all children, then as the type name of an input.
            Control c = int.TryParse(a[i], out int n) ? Inputs(root).ElementAt(n)
                : root.Controls.Find(a[i], true).FirstOrDefault() ?? Inputs(root).First(k => k.GetType().Name == a[i]);
            if (c is NumericUpDown nu) nu.Value = (decimal)D(a[i + 1]);
            else if (c is CheckBox cb) cb.Checked = bool.Parse(a[i + 1]);
            else if (c is RadioButton rb) rb.Checked = bool.Parse(a[i + 1]);
            else if (c is ListBox lb) lb.SelectedIndex = int.Parse(a[i + 1]);
            else if (c is Button b) b.PerformClick();
            else if (c is Panel) c.BackColor = System.Drawing.Color.FromName(a[i + 1]);
            else c.Text = a[i + 1].Replace('_', ' ');
        }
    }

    /// <summary>The texture coordinates of a one-box part's six faces (ids 2..7).</summary>
    static List<Vector2> TexCoords(GfxGeoShape shape) => Enumerable.Range(2, 6).SelectMany(id =>
    {
        // Only the coordinates are kept; the reversed flag and the angle are dropped.
        shape.GetFace(id, out bool reversed, out float? angle, out Vector2[] texCoords);
        return texCoords;
    }).ToList();

    static void PrintGraphics(TemporaryGraphicCollection g)
    {
        foreach (TemporaryGraphic t in g.Items)
            Console.WriteLine("  " + t.Kind + " " + string.Join(" ", t.Points) + (t.Text != null ? " \"" + t.Text.Replace(System.Environment.NewLine, " ") + "\"" : ""));
    }

    /// <summary>Prints an object's plain properties (the station's lists without a name).</summary>
    static void Show(ProjectObject o)
    {
        if (o == null)
        {
            // Bodies and faces are left out so the list shows only named station objects.
            foreach (ProjectObject c in _station.Descendants().Where(c => !(c is Body || c is Face)))
                Console.WriteLine("  " + c.GetType().Name + " " + c.Name);
            return;
        }
        Console.WriteLine(o.GetType().Name + " " + o.Name);
        foreach (var p in o.GetType().GetProperties())
        {
            // Indexed properties are skipped because GetValue would need index arguments.
            object v = p.GetIndexParameters().Length == 0 ? p.GetValue(o) : null;
            if (v is Transform t)
                v = t.GlobalMatrix.Translation + " x" + t.GlobalMatrix.GetAxisVector(Axis.X) + " z" + t.GlobalMatrix.GetAxisVector(Axis.Z);
            // Collections other than strings, and Parent, are left out so only plain values print.
            if (v != null && !(v is IEnumerable && !(v is string)) && p.Name != "Parent")
                Console.WriteLine("  " + p.Name + " = " + v);
        }
        if (o is Part pt && ((PartDef)StationsApiExtensionMethods.GetDefinition(pt)).GfxPart.Shape is IGfxGeoShape gs)
            Console.WriteLine("  shape: back faces " + gs.GetMeshFlag(-1, MeshFlags.RenderBackFaces) + ", diffuse " + gs.GetEffect(-1, GfxMaterialFilter.Diffuse | GfxMaterialFilter.DiffuseAlpha)?.Diffuse
                + ", texture coordinates " + gs.HasTexCoords(-1) + ", " + gs.GetMeshInfo().NumberOfVertices + " vertices, base texture "
                + (gs.GetEffect(-1, GfxMaterialFilter.BaseTexture)?.BaseTexture?.Bitmap.Size.ToString() ?? "none"));
        if (o is Mechanism m)
            Console.WriteLine("  joints = " + string.Join(" ", m.GetJointValues().Select(j => j.ToString("0.000"))));
        if (o is SmartComponent sc)
            foreach (IOSignal s in sc.IOSignals)
                Console.WriteLine("  signal " + s.Name + " = " + s.Value);
    }
}
