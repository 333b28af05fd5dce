// Stand-in for the host program's 3D view (not the real one): the renderer is not rebuilt. The
// graphic control is a plain Windows Forms control that keeps its settings and camera, and the
// temporary graphics keep what is drawn. Only the members the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using RobotStudio.API.Internal;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public enum GraphicStereoMode { Off, SideBySide, OculusRift, OpenVR }
    public enum GraphicRepresentation { Surface, Wire, SurfaceAndWire, HiddenLineRemoval }
    public enum GraphicProjection { Perspective, Orthographic }
    public enum SnapMode { None, ObjectFrame, Center, Mid, End, Edge, FaceGravity, LocalOrigin, Grid }
    public enum FreehandReference { Global, Local, UCS, Wobj, Tool }
    public enum FreehandMode { None, Move, Rotate, JogJoint, JogLinear, JogReorient }

    [Flags]
    public enum SelectionModes
    {
        None = 0, Assembly = 1, Mechanism = 2, Part = 4, Entity = 8, Surface = 16, Edge = 32,
        Target = 64, Path = 128, Instruction = 256
    }

    [Flags]
    public enum ScreenshotOptions { None = 0, SaveCoordinateSystems = 1, SaveViewpoint = 2, ShowScale = 4 }

    public class GraphicPickEventArgs : EventArgs
    {
        public GraphicPickEventArgs(ProjectObject picked, Vector3 position)
        {
            PickedObject = picked;
            PickedPosition = position;
        }
        public ProjectObject PickedObject { get; }
        public Vector3 PickedPosition { get; }
    }

    public delegate void GraphicPickEventHandler(object sender, GraphicPickEventArgs e);

    public class GraphicPicker
    {
        public static event GraphicPickEventHandler GraphicPick;
        public SelectionModes SelectionMode { get; set; }
        public SnapMode SnapMode { get; set; }
        public FreehandReference FreehandReference { get; set; }
        public FreehandMode FreehandMode { get; set; }
        public Vector3 MarkerPosition { get; set; }
        public bool MultiJog { get; set; }
        public ArrayList MultiJogExclude { get; set; } = new ArrayList();
        public bool ShallowSelection { get; set; }

        /// <summary>Host side: a click in the active view hit an object at a point; the marker moves there.</summary>
        public static void RaisePick(ProjectObject picked, Vector3 position)
        {
            GraphicControl gc = GraphicControl.ActiveGraphicControl;
            if (gc != null)
                gc.Picker.MarkerPosition = position;
            GraphicPick?.Invoke(gc, new GraphicPickEventArgs(picked, position));
        }
    }

    public class TemporaryGraphic
    {
        readonly TemporaryGraphicCollection _owner;
        Matrix4 _matrix;
        internal TemporaryGraphic(TemporaryGraphicCollection owner, string kind, Color color, params Vector3[] points)
        {
            _owner = owner;
            _matrix = new Matrix4(points[0]);
            Kind = kind;
            Color = color;
            Points.AddRange(points);
        }
        public string Kind { get; }
        public Color Color { get; }
        public List<Vector3> Points { get; } = new List<Vector3>();
        public string Text { get; set; }
        public bool Topmost { get; set; }
        public bool FixedSize { get; set; }

        /// <summary>Where it is drawn: moving it moves its points.</summary>
        public Matrix4 Matrix
        {
            get { return _matrix; }
            set
            {
                for (int i = 0; i < Points.Count; i++)
                    Points[i] += value.Translation - _matrix.Translation;
                _matrix = value;
            }
        }
        public void Delete() { _owner.Items.Remove(this); }
        public void ContinueTrace(Vector3 point, Color color, bool b) { Points.Add(point); }
    }

    public class TemporaryGraphicCollection
    {
        public List<TemporaryGraphic> Items { get; } = new List<TemporaryGraphic>();

        TemporaryGraphic Add(string kind, Color color, params Vector3[] points)
        {
            var g = new TemporaryGraphic(this, kind, color, points);
            Items.Add(g);
            return g;
        }

        /// <summary>
        /// Line width, marker size and the other drawing arguments are ignored; each draw call
        /// records only its kind, colour and points.
        /// </summary>
        public TemporaryGraphic DrawLine(Vector3 from, Vector3 to, double width, Color color) => Add("Line", color, from, to);
        public TemporaryGraphic DrawMarker(Vector3 p, double size, double width, bool b, Color color) => Add("Marker", color, p);
        public TemporaryGraphic DrawSphere(Vector3 p, double radius, Color color) => Add("Sphere", color, p);
        public TemporaryGraphic DrawTrace(Vector3 start, int width, int maxPoints) => Add("Trace", Color.Orange, start);

        public TemporaryGraphic DrawText(Vector3 p, string text)
        {
            TemporaryGraphic g = Add("Text", Color.Black, p);
            g.Text = text;
            return g;
        }

        public TemporaryGraphic DrawArc(Matrix4 axes, double radius, double start, double end, double width, Color color)
        {
            TemporaryGraphic g = Add("Arc", color, axes.Translation);
            g.Matrix = axes;
            g.Text = radius + " " + start + " " + end;
            return g;
        }
    }

    public class GraphicButton
    {
        public string Id { get; set; }
        public Point Position { get; set; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
    }

    public class GraphicButtonCollection : IEnumerable<GraphicButton>
    {
        readonly List<GraphicButton> _buttons = new List<GraphicButton>();
        public void Add(string id, int x, int y, Bitmap image) { _buttons.Add(new GraphicButton { Id = id, Position = new Point(x, y) }); }
        public IEnumerator<GraphicButton> GetEnumerator() => _buttons.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _buttons.GetEnumerator();
    }

    public class GraphicControlSettings
    {
        public int MultiSampleCount { get; set; }
    }

    public class GraphicControl : Control
    {
        static GraphicControl _active;
        readonly GfxView _view = new GfxView();
        ProjectObject _examined;
        bool _examinedPoint;

        public GraphicControl(GraphicControlSettings settings)
        {
            Size = new Size(800, 600);
            LoadOptions(true);
        }

        public static event EventHandler ActiveGraphicControlChanged;
        public static GraphicsCaps Capabilities => ApiServices.Graphics.Caps;
        public static bool IsStereoModeAvailable(GraphicStereoMode mode) => ApiServices.Graphics.IsStereoModeAvailable(mode);

        public static GraphicControl ActiveGraphicControl
        {
            get { return _active; }
            internal set
            {
                if (_active == value)
                    return;
                _active = value;
                ActiveGraphicControlChanged?.Invoke(value, EventArgs.Empty);
            }
        }

        /// <summary>Raised once the view is ready to draw (here: when its handle is made).</summary>
        public event EventHandler Initialized;
        public event Action<GraphicButton> GraphicButtonClicked;
        public event Action<GraphicButton> GraphicButtonTracked;

        public ProjectObject RootObject { get; set; }
        public GraphicPicker Picker { get; } = new GraphicPicker();
        public TemporaryGraphicCollection TemporaryGraphics { get; } = new TemporaryGraphicCollection();
        public GraphicButtonCollection Buttons { get; } = new GraphicButtonCollection();
        public bool AdvancedLighting { get; set; }
        public bool ShowFloor { get; set; }
        public bool ShowUCSGrid { get; set; }
        public bool ShowUCSFrame { get; set; }
        public bool ShowCoordinateSystem { get; set; }
        public bool ShowButtons { get; set; }
        public bool AutoTransparency { get; set; }
        public RectangleF FloorSize { get; set; }
        public GraphicRepresentation Representation { get; set; }
        public GraphicProjection Projection { get; set; }
        public double NavigationSensitivity { get; set; }
        public double ScreenSizeCulling { get; set; }
        public Vector3 LookFrom { get; set; }
        public Vector3 LookAt { get; set; }
        public GraphicStereoMode StereoMode => _view.StereoMode;
        public IApiGfxView GetView() => _view;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Reads the graphics options; with loadDefaults the view goes back to its default settings.</summary>
        public void LoadOptions(bool loadDefaults)
        {
            // With loadDefaults false this stub changes nothing, whereas the host reads the saved
            // graphics options into the view.
            if (!loadDefaults)
                return;
            AdvancedLighting = ShowFloor = ShowUCSFrame = ShowCoordinateSystem = ShowButtons = true;
            ShowUCSGrid = AutoTransparency = false;
            FloorSize = new RectangleF(-5f, -5f, 10f, 10f);
            Representation = GraphicRepresentation.Surface;
            Projection = GraphicProjection.Perspective;
            NavigationSensitivity = 1.0;
            BackColor = Color.LightSteelBlue;
            LookFrom = new Vector3(5, -5, 5);
            LookAt = new Vector3();
            Picker.SelectionMode = SelectionModes.Part | SelectionModes.Target;
            Picker.SnapMode = SnapMode.None;
            Picker.FreehandMode = FreehandMode.None;
            Picker.FreehandReference = FreehandReference.Global;
        }

        public static void CopySettings(GraphicControl from, GraphicControl to)
        {
            to.AdvancedLighting = from.AdvancedLighting;
            to.ShowFloor = from.ShowFloor;
            to.ShowUCSGrid = from.ShowUCSGrid;
            to.ShowUCSFrame = from.ShowUCSFrame;
            to.ShowCoordinateSystem = from.ShowCoordinateSystem;
            to.ShowButtons = from.ShowButtons;
            to.AutoTransparency = from.AutoTransparency;
            to.FloorSize = from.FloorSize;
            to.Representation = from.Representation;
            to.Projection = from.Projection;
            to.BackColor = from.BackColor;
            to.LookFrom = from.LookFrom;
            to.LookAt = from.LookAt;
            to.Picker.SelectionMode = from.Picker.SelectionMode;
            to.Picker.SnapMode = from.Picker.SnapMode;
        }

        // Camera: LookFrom orbits LookAt.
        Vector3 ViewRight
        {
            get
            {
                Vector3 r = (LookAt - LookFrom).Cross(Vector3.ZVector);
                r.Normalize();
                return r;
            }
        }

        /// <summary>
        /// Here the time argument of Zoom, Rotate, Pan, ViewAll, ViewCenter and Examine is ignored
        /// and the camera jumps at once, whereas the host moves it over that time.
        /// </summary>
        public void Zoom(float percent, float time) { LookFrom = LookAt + (LookFrom - LookAt) * (1 - percent / 100.0); }

        public void Rotate(float degreesX, float degreesY, float time)
        {
            Vector3 v = LookFrom - LookAt;
            v = new Matrix4(Vector3.ZVector, degreesX * System.Math.PI / 180).MultiplyVector(v);
            v = new Matrix4(ViewRight, degreesY * System.Math.PI / 180).MultiplyVector(v);
            LookFrom = LookAt + v;
        }

        public void Pan(float percentX, float percentY, float time)
        {
            Vector3 up = ViewRight.Cross(LookAt - LookFrom);
            up.Normalize();
            Vector3 d = (ViewRight * percentX + up * percentY) * ((LookFrom - LookAt).Length() / 100);
            LookFrom += d;
            LookAt += d;
        }

        public void ViewAll(float time) { ViewAll(LookAt - LookFrom, time); }

        /// <summary>Looks along direction at the station's origin.</summary>
        public void ViewAll(Vector3 direction, float time)
        {
            // The stub keeps the current distance and aims at the origin instead of fitting the
            // station's contents into the view as the host does.
            direction.Normalize();
            double dist = (LookFrom - LookAt).Length();
            LookAt = new Vector3();
            LookFrom = LookAt - direction * dist;
        }

        public void ViewCenter(Vector3 point, float time)
        {
            LookFrom += point - LookAt;
            LookAt = point;
        }

        public bool CanExamineObject(ProjectObject o) => o is ICoordinateSystem && !(o is Station);

        public void ExamineObject(ProjectObject o, float time)
        {
            _examined = o;
            ViewCenter(((ICoordinateSystem)o).GlobalMatrix.Translation, time);
        }

        public void ExaminePoint(Vector3 point, double size, float time)
        {
            _examinedPoint = true;
            ViewCenter(point, time);
        }

        public bool CanUnexamine() => _examined != null || _examinedPoint;

        public void Unexamine(float time)
        {
            _examined = null;
            _examinedPoint = false;
        }

        /// <summary>The floor point under a client pixel: one pixel is a millimetre around LookAt; snapping rounds to 10 cm.</summary>
        public Vector3? ProjectPointOnFloor(int x, int y, bool snap)
        {
            if (!ClientRectangle.Contains(x, y))
                return null;
            double px = LookAt.x + (x - Width / 2) / 1000.0, py = LookAt.y - (y - Height / 2) / 1000.0;
            if (snap)
            {
                px = System.Math.Round(px * 10) / 10;
                py = System.Math.Round(py * 10) / 10;
            }
            return new Vector3(px, py, 0);
        }

        /// <summary>
        /// The stub returns a blank bitmap the size of the control and ignores the options, whereas
        /// the host renders the view into the image.
        /// </summary>
        public Bitmap ScreenShot(ScreenshotOptions options) => new Bitmap(System.Math.Max(1, Width), System.Math.Max(1, Height));

        /// <summary>Host side: the user clicks or rests on a graphic button.</summary>
        public void ClickButton(GraphicButton b) { GraphicButtonClicked?.Invoke(b); }
        public void TrackButton(GraphicButton b) { GraphicButtonTracked?.Invoke(b); }

        /// <summary>Host side: mouse and drag events as the user makes them.</summary>
        public void RaiseMouseUp(MouseEventArgs e) { OnMouseUp(e); }

        public void RaiseDrag(string kind, DragEventArgs e)
        {
            switch (kind)
            {
                case "enter": OnDragEnter(e); break;
                case "over": OnDragOver(e); break;
                case "drop": OnDragDrop(e); break;
                default: OnDragLeave(EventArgs.Empty); break;
            }
        }
    }
}
