// Stand-in for the host program (not the real one): the station and its objects, with only the
// members the add-in calls. Parts are boxes; mechanisms are chains of revolute joints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.Math;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>What can be the station's UCS: it has a place in the world.</summary>
    public interface ICoordinateSystem
    {
        Matrix4 GlobalMatrix { get; }
    }

    public class ProjectObjectCollection<T> : IEnumerable<T> where T : ProjectObject
    {
        readonly ProjectObject _owner;
        protected readonly List<T> Items = new List<T>();
        internal ProjectObjectCollection(ProjectObject owner) { _owner = owner; }
        public int Count => Items.Count;
        public T this[int i] => Items[i];
        public int IndexOf(T item) => Items.IndexOf(item);
        public void Add(T item) { item.Parent = _owner; Items.Add(item); }
        public void Remove(T item) { Items.Remove(item); }
        public void Clear() { Items.Clear(); }
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }

    /// <summary>A frame relative to its owner's parent component; changes are recorded for undo.</summary>
    public class Transform
    {
        readonly Func<Matrix4> _parent;
        Matrix4 _matrix = Matrix4.Identity;

        internal Transform(Func<Matrix4> parent) { _parent = parent; }

        internal static Transform Of(ProjectObject owner)
        {
            return new Transform(() => (owner.Parent as GraphicComponent)?.Transform.GlobalMatrix ?? Matrix4.Identity);
        }

        public Matrix4 Matrix
        {
            get { return _matrix; }
            set
            {
                Matrix4 old = _matrix;
                Project.UndoContext.Record(() => _matrix = old);
                _matrix = value;
            }
        }

        internal void SetWithoutUndo(Matrix4 m) { _matrix = m; }

        public Matrix4 GlobalMatrix
        {
            get { return _parent() * _matrix; }
            set { Matrix = _parent().Inverse() * value; }
        }

        public double X => _matrix.Translation.x;
        public double Y => _matrix.Translation.y;

        public void SetRelativeTransform(ICoordinateSystem reference, Matrix4 m)
        {
            GlobalMatrix = reference == null ? m : reference.GlobalMatrix * m;
        }
    }

    public interface IHasGraphicComponents
    {
        ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
    }

    public abstract class GraphicComponent : ProjectObject, ICoordinateSystem
    {
        protected GraphicComponent() { Transform = Transform.Of(this); }
        public Transform Transform { get; }
        public bool Visible { get; set; } = true;
        public bool PickingEnabled { get; set; } = true;
        public bool Detectable { get; set; } = true;
        public Color Color { get; set; } = Color.Gray;
        Matrix4 ICoordinateSystem.GlobalMatrix => Transform.GlobalMatrix;

        public virtual void DeleteGeometry()
        {
            foreach (GraphicComponent c in Children.OfType<GraphicComponent>())
                c.DeleteGeometry();
        }
    }

    public class GraphicComponentGroup : GraphicComponent, IHasGraphicComponents
    {
        public GraphicComponentGroup() { GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this); }
        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
        internal override IEnumerable<ProjectObject> Children => GraphicComponents;
    }

    /// <summary>A component that comes from a library file.</summary>
    public class GraphicComponentLibrary : GraphicComponentGroup { }

    public class Part : GraphicComponent
    {
        readonly List<Vector3> _boxSizes = new List<Vector3>();
        internal global::RobotStudio.API.Internal.PartDef Definition;
        public List<Body> Bodies { get; } = new List<Body>();
        public bool HasGeometry => Bodies.Count > 0;
        internal IEnumerable<Vector3> BoxSizes => _boxSizes;
        internal override IEnumerable<ProjectObject> Children => Bodies;

        /// <summary>Host side: gives the part a box body (geometry and graphics) centred on its origin.</summary>
        public Body AddBox(Vector3 size)
        {
            var body = new Body(size) { Parent = this };
            Bodies.Add(body);
            _boxSizes.Add(size);
            return body;
        }

        public override void DeleteGeometry() { Bodies.Clear(); }

        public bool TryGetNormalToSurface(Vector3 point, out Vector3 hit, out Vector3 normal, out Face face)
        {
            hit = normal = new Vector3();
            face = null;
            double best = double.MaxValue;
            foreach (Face f in Bodies.SelectMany(b => b.Shells[0].Faces))
            {
                Vector3 p, n;
                f.GetNormalToSurface(point, out p, out n);
                if ((p - point).Length() < best)
                {
                    best = (p - point).Length();
                    hit = p; normal = n; face = f;
                }
            }
            return face != null;
        }

        public IntersectionType IntersectVolume(BoundingBox box, Matrix4 boxFrame)
        {
            Vector3 half = (box.max - box.min) * 0.5;
            var volume = new Geometry.Box(boxFrame * new Matrix4((box.max + box.min) * 0.5), half);
            Vector3 a = new Vector3(), b = new Vector3();
            return Bodies.Any(body => Geometry.Distance(volume.Closest, body.Box.Closest, ref a, ref b) < 1e-9)
                ? IntersectionType.Partial : IntersectionType.None;
        }
    }

    public enum IntersectionType { None, Partial }

    public class Body : ProjectObject
    {
        internal Body(Vector3 size)
        {
            Size = size;
            var shell = new Shell();
            for (int i = 0; i < 6; i++)
                shell.Faces.Add(new Face(this, i));
            Shells.Add(shell);
        }
        public Vector3 Size { get; }
        public List<Shell> Shells { get; } = new List<Shell>();
        internal Geometry.Box Box => new Geometry.Box(((Part)Parent).Transform.GlobalMatrix, Size * 0.5);
        internal override IEnumerable<ProjectObject> Children => Shells[0].Faces;
    }

    public class Shell
    {
        public List<Face> Faces { get; } = new List<Face>();
    }

    /// <summary>One side of a box body: index 0..5 is +X, -X, +Y, -Y, +Z, -Z.</summary>
    public class Face : ProjectObject
    {
        readonly int _side;
        internal Face(Body body, int side) { Parent = body; _side = side; }
        public Body Body => (Body)Parent;
        public bool NormalReversed { get; private set; }
        public void ReverseNormal() { NormalReversed = !NormalReversed; }

        internal Vector3 LocalNormal
        {
            get
            {
                var n = new Vector3(_side / 2 == 0 ? 1 : 0, _side / 2 == 1 ? 1 : 0, _side / 2 == 2 ? 1 : 0);
                return _side % 2 == 0 ? n : -n;
            }
        }

        internal Vector3 Closest(Vector3 p)
        {
            Geometry.Box box = Body.Box;
            Vector3 n = LocalNormal;
            Vector3 local = Geometry.Clamp(box.Pose.Inverse().MultiplyPoint(p), box.Half);
            Vector3 onPlane = local - n * n.Dot(local) + new Vector3(n.x * box.Half.x, n.y * box.Half.y, n.z * box.Half.z);
            return box.Pose.MultiplyPoint(onPlane);
        }

        public bool GetNormalToSurface(Vector3 point, out Vector3 hit, out Vector3 normal)
        {
            hit = Closest(point);
            normal = Body.Box.Pose.MultiplyVector(NormalReversed ? -LocalNormal : LocalNormal);
            return true;
        }
    }

    public enum MechanismType { Robot, ExternalAxes, Positioner }
    public enum JointType { Revolute, Prismatic }
    public interface IMechanismLink { }

    /// <summary>A moving body of a mechanism.</summary>
    public class Link : Part, IMechanismLink { }

    public class Mechanism : GraphicComponentGroup
    {
        readonly List<Matrix4> _offsets = new List<Matrix4>();
        readonly List<Link> _links = new List<Link>();
        double[] _values = new double[0], _lo = new double[0], _hi = new double[0];

        public MechanismType MechanismType { get; set; }
        public RsTask Task { get; set; }

        /// <summary>Host side: a revolute joint about the Z axis of offset (from the previous joint's frame) moving link.</summary>
        public void AddJoint(Matrix4 offset, double lo, double hi, Link link)
        {
            _offsets.Add(offset);
            _links.Add(link);
            _values = _values.Concat(new[] { 0.0 }).ToArray();
            _lo = _lo.Concat(new[] { lo }).ToArray();
            _hi = _hi.Concat(new[] { hi }).ToArray();
            GraphicComponents.Add(link);
            UpdateLinks();
        }

        /// <summary>The frame of joint i relative to the mechanism, before joint i's own turn.</summary>
        internal Matrix4 JointFrame(int i, double[] values)
        {
            Matrix4 m = _offsets[0];
            for (int k = 1; k <= i; k++)
                m = m * new Matrix4(Vector3.ZVector, values[k - 1]) * _offsets[k];
            return m;
        }

        /// <summary>The last link's frame in the world for the given joint values.</summary>
        internal Matrix4 FlangeMatrix(double[] values)
        {
            int last = _offsets.Count - 1;
            return Transform.GlobalMatrix * JointFrame(last, values) * new Matrix4(Vector3.ZVector, values[last]);
        }

        void UpdateLinks()
        {
            for (int i = 0; i < _links.Count; i++)
                _links[i].Transform.SetWithoutUndo(JointFrame(i, _values) * new Matrix4(Vector3.ZVector, _values[i]));
        }

        public bool GetParentJoint(GraphicComponent link, out int index)
        {
            index = _links.IndexOf(link as Link);
            return index >= 0;
        }

        public JointType[] GetJointTypes() => _links.Select(l => JointType.Revolute).ToArray();
        public Matrix4 GetJointTransform(int i) => JointFrame(i, _values);
        public double[] GetJointValues() => (double[])_values.Clone();

        public void GetJointLimits(out double[] lo, out double[] hi)
        {
            lo = (double[])_lo.Clone();
            hi = (double[])_hi.Clone();
        }

        /// <summary>
        /// This stub ignores checkLimits: it stores the values as given and reports true even when
        /// they fall outside the limits from GetJointLimits. In RobotStudio, passing true makes the
        /// call check the values against the joint limits.
        /// </summary>
        public Task<bool> SetJointValuesAsync(double[] values, bool checkLimits)
        {
            double[] old = _values;
            Project.UndoContext.Record(() => { _values = old; UpdateLinks(); });
            _values = (double[])values.Clone();
            UpdateLinks();
            return System.Threading.Tasks.Task.FromResult(true);
        }

        public Attachment FindAttachment()
        {
            return (Station.ActiveStation?.Attachments ?? Enumerable.Empty<Attachment>()).FirstOrDefault(a => a.AttachmentChild == this);
        }
    }

    public class Attachment : ProjectObject
    {
        public ProjectObject AttachmentParent { get; set; }
        public ProjectObject AttachmentChild { get; set; }
    }

    public class IOSignal
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    public class DynamicProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Looks up an item by name; a missing name gives null.</summary>
    public class NamedList<T> : List<T>
    {
        readonly Func<T, string> _name;
        internal NamedList(Func<T, string> name) { _name = name; }
        public T this[string name] => this.FirstOrDefault(i => _name(i) == name);
    }

    public class SmartComponent : GraphicComponentGroup
    {
        public string CodeBehindLocation { get; set; }
        public NamedList<DynamicProperty> Properties { get; } = new NamedList<DynamicProperty>(p => p.Name);
        public NamedList<IOSignal> IOSignals { get; } = new NamedList<IOSignal>(s => s.Name);
        public ProjectObject RoleObject { get; set; }
    }

    public class Frame : ProjectObject, ICoordinateSystem
    {
        public Frame() { Transform = Transform.Of(this); }
        public Transform Transform { get; }
        public double FrameSize { get; set; } = 0.1;
        Matrix4 ICoordinateSystem.GlobalMatrix => Transform.GlobalMatrix;
    }

    public class RsTarget : ProjectObject, ICoordinateSystem
    {
        public RsTarget() { Transform = Transform.Of(this); }
        public Transform Transform { get; }
        Matrix4 ICoordinateSystem.GlobalMatrix => Transform.GlobalMatrix;
    }

    public class RsWorkObject : ProjectObject, ICoordinateSystem
    {
        public RsWorkObject()
        {
            UserFrame = Transform.Of(this);
            ObjectFrame = new Transform(() => UserFrame.GlobalMatrix);
        }
        public Transform UserFrame { get; }
        public Transform ObjectFrame { get; }
        public double FrameSize { get; set; } = 0.1;
        Matrix4 ICoordinateSystem.GlobalMatrix => ObjectFrame.GlobalMatrix;
    }

    public class RsToolData : ProjectObject
    {
        public RsToolData() { Frame = Transform.Of(this); }
        /// <summary>The tool frame, relative to the component the tool is mounted on (its Parent).</summary>
        public Transform Frame { get; }
        /// <summary>Host side: mounts the tool on a component.</summary>
        public void MountOn(GraphicComponent gc) { Parent = gc; }
    }

    public enum ZoneVisualization { None, Programmed, Controller }

    public class RsPathProcedure : ProjectObject
    {
        public bool ShowSpeeds { get; set; }
        public ZoneVisualization ZoneVisualization { get; set; }
    }

    public class RsTask : ProjectObject
    {
        public Mechanism Mechanism { get; set; }
        public RsToolData ActiveTool { get; set; }
        public RsWorkObject ActiveWorkObject { get; set; }
    }

    public class RsIrc5Controller : ProjectObject
    {
        public Rapid.SystemState SystemState { get; set; }
        public Controllers.ControllerConnection ControllerConnection { get; } = new Controllers.ControllerConnection();
        public List<RsTask> Tasks { get; } = new List<RsTask>();
    }

    public class CollisionSet : ProjectObject
    {
        public bool Active { get; set; } = true;
    }

    public class Markup : ProjectObject
    {
        public string Text { get; set; }
        public Vector3 Position { get; set; }
    }

    public class ClipPlane : ProjectObject
    {
        public ClipPlane() { Transform = Transform.Of(this); }
        public Transform Transform { get; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>A saved view.</summary>
    public class Camera : ProjectObject
    {
        public Vector3 LookFrom { get; set; }
        public Vector3 LookAt { get; set; }
    }

    public enum LightType { Infinite, Spot, Point }

    public class Light : ProjectObject
    {
        public const int MaxLightCount = 8;
        public const int MaxShadowCount = 2;
        public LightType LightType { get; private set; }
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
        public bool Enabled { get; set; } = true;
        public bool CastShadows { get; set; }
        public Color Color { get; set; } = Color.White;
        public double AmbientIntensity { get; set; } = 0.2;
        public double SpecularIntensity { get; set; } = 1.0;

        public static Light CreateInfiniteLight(Vector3 direction) => new Light { LightType = LightType.Infinite, Direction = direction };
        public static Light CreateSpotLight(Vector3 position, Vector3 direction) => new Light { LightType = LightType.Spot, Position = position, Direction = direction };
        public static Light CreatePointLight(Vector3 position) => new Light { LightType = LightType.Point, Position = position };

        public Light Clone() => (Light)MemberwiseClone();
    }

    public class LightCollection : ProjectObjectCollection<Light>
    {
        internal LightCollection(ProjectObject owner) : base(owner) { }

        /// <summary>Back to the default lighting: one infinite light casting shadows.</summary>
        public void ResetLights()
        {
            Clear();
            Add(new Light { Name = "DefaultLight", Direction = new Vector3(-1, -1, -3), CastShadows = true });
        }
    }

    public class Station : Project, ICoordinateSystem, IHasGraphicComponents
    {
        public Station()
        {
            GraphicComponents = new ProjectObjectCollection<GraphicComponent>(this);
            CollisionSets = new ProjectObjectCollection<CollisionSet>(this);
            Lights = new LightCollection(this);
            Frames = new ProjectObjectCollection<Frame>(this);
            Markups = new ProjectObjectCollection<Markup>(this);
            ClipPlanes = new ProjectObjectCollection<ClipPlane>(this);
            Cameras = new ProjectObjectCollection<Camera>(this);
            Attachments = new ProjectObjectCollection<Attachment>(this);
            UCS = this;
            Lights.ResetLights();
        }

        public static Station ActiveStation => ActiveProject as Station;
        public ProjectObjectCollection<GraphicComponent> GraphicComponents { get; }
        public ProjectObjectCollection<CollisionSet> CollisionSets { get; }
        public LightCollection Lights { get; }
        public ProjectObjectCollection<Frame> Frames { get; }
        public ProjectObjectCollection<Markup> Markups { get; }
        public ProjectObjectCollection<ClipPlane> ClipPlanes { get; }
        public ProjectObjectCollection<Camera> Cameras { get; }
        public ProjectObjectCollection<Attachment> Attachments { get; }
        public List<RsIrc5Controller> Irc5Controllers { get; } = new List<RsIrc5Controller>();
        public RsTask ActiveTask { get; set; }
        public ICoordinateSystem UCS { get; set; }
        public Forms.TemporaryGraphicCollection TemporaryGraphics { get; } = new Forms.TemporaryGraphicCollection();
        Matrix4 ICoordinateSystem.GlobalMatrix => Matrix4.Identity;

        internal override IEnumerable<ProjectObject> Children =>
            GraphicComponents.Cast<ProjectObject>().Concat(CollisionSets).Concat(Lights).Concat(Frames)
            .Concat(Markups).Concat(ClipPlanes).Concat(Cameras);

        public GraphicComponent[] FindGraphicComponentsByType(Type type)
        {
            return Descendants().OfType<GraphicComponent>().Where(type.IsInstanceOfType).ToArray();
        }
    }

    /// <summary>Convex pieces of the box geometry and the distances between them.</summary>
    internal static class Geometry
    {
        internal class Box
        {
            internal Box(Matrix4 pose, Vector3 half) { Pose = pose; Half = half; }
            internal Matrix4 Pose { get; }
            internal Vector3 Half { get; }
            internal Vector3 Closest(Vector3 p) => Pose.MultiplyPoint(Clamp(Pose.Inverse().MultiplyPoint(p), Half));

            /// <summary>Distance along the ray to the box, or null when it misses.</summary>
            internal double? Hit(Vector3 origin, Vector3 dir)
            {
                Matrix4 inv = Pose.Inverse();
                Vector3 o = inv.MultiplyPoint(origin), d = inv.MultiplyVector(dir);
                double tMin = 0, tMax = double.MaxValue;
                double[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, hh = { Half.x, Half.y, Half.z };
                for (int i = 0; i < 3; i++)
                {
                    if (System.Math.Abs(dd[i]) < 1e-12)
                    {
                        if (System.Math.Abs(oo[i]) > hh[i]) return null;
                        continue;
                    }
                    double t1 = (-hh[i] - oo[i]) / dd[i], t2 = (hh[i] - oo[i]) / dd[i];
                    tMin = System.Math.Max(tMin, System.Math.Min(t1, t2));
                    tMax = System.Math.Min(tMax, System.Math.Max(t1, t2));
                }
                return tMin <= tMax ? tMin : (double?)null;
            }
        }

        internal static Vector3 Clamp(Vector3 p, Vector3 half)
        {
            return new Vector3(System.Math.Max(-half.x, System.Math.Min(half.x, p.x)), System.Math.Max(-half.y, System.Math.Min(half.y, p.y)), System.Math.Max(-half.z, System.Math.Min(half.z, p.z)));
        }

        /// <summary>Minimum distance between two convex sets given by their closest-point maps (alternating projections).</summary>
        internal static double Distance(Func<Vector3, Vector3> a, Func<Vector3, Vector3> b, ref Vector3 pa, ref Vector3 pb)
        {
            pa = a(new Vector3());
            pb = b(pa);
            for (int i = 0; i < 1000; i++)
            {
                Vector3 na = a(pb), nb = b(na);
                bool done = (na - pa).Length() < 1e-12 && (nb - pb).Length() < 1e-12;
                pa = na; pb = nb;
                if (done) break;
            }
            return (pb - pa).Length();
        }

        /// <summary>The convex pieces of a part, body or face (or of every part in a group).</summary>
        internal static IEnumerable<Func<Vector3, Vector3>> Pieces(ProjectObject o)
        {
            if (o is Face f) return new Func<Vector3, Vector3>[] { f.Closest };
            if (o is Body b) return new Func<Vector3, Vector3>[] { b.Box.Closest };
            if (o is Part p) return p.Bodies.Select(x => (Func<Vector3, Vector3>)x.Box.Closest);
            if (o is IHasGraphicComponents g) return g.GraphicComponents.SelectMany(Pieces);
            return Enumerable.Empty<Func<Vector3, Vector3>>();
        }
    }
}

namespace ABB.Robotics.RobotStudio.Stations.Rapid
{
    public enum SystemState { Stopped, Run }
}

namespace ABB.Robotics.RobotStudio.Controllers
{
    public class ControllerConnection
    {
        public global::RobotStudio.API.Internal.ApiControllerConnectionState State { get; set; }
    }
}

namespace StationLogic
{
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Stations;

    public static class CollisionDetector
    {
        /// <summary>Minimum distance between two objects' geometry and the nearest points; 0 when they touch.</summary>
        public static double MinimumDistance(ProjectObject a, ProjectObject b, ref Vector3 pa, ref Vector3 pb)
        {
            double best = double.MaxValue;
            foreach (var x in Geometry.Pieces(a))
                foreach (var y in Geometry.Pieces(b))
                {
                    Vector3 p = new Vector3(), q = new Vector3();
                    double d = Geometry.Distance(x, y, ref p, ref q);
                    if (d < best) { best = d; pa = p; pb = q; }
                }
            if (best == double.MaxValue)
                throw new InvalidOperationException("No geometry");
            return best < 1e-9 ? 0 : best;
        }
    }
}
