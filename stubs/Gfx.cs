// Stand-in for the host program's renderer (not the real one): plain state with only the members the add-in calls.
// Nothing is drawn. Shapes are lists of boxes whose per-face state (material, flags, normals,
// texture coordinates) is kept for real, and a view picks its shapes with an orthographic camera.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;

namespace RobotStudio.API.Internal
{
    public static class ApiServices
    {
        public static GraphicsService Graphics { get; } = new GraphicsService();
    }

    public class GraphicsService
    {
        readonly Dictionary<object, GfxShapeModel> _models = new Dictionary<object, GfxShapeModel>();

        // Empty until a headset is there; the host fills it.
        public HashSet<GraphicStereoMode> AvailableStereoModes { get; } = new HashSet<GraphicStereoMode>();
        /// <summary>
        /// The stub fixes this to true whatever the graphics device is, whereas the host reports
        /// what the device supports.
        /// </summary>
        public GraphicsCaps Caps { get; } = new GraphicsCaps();
        public TextureService TextureService { get; } = new TextureService();

        public bool IsStereoModeAvailable(GraphicStereoMode mode) => AvailableStereoModes.Contains(mode);

        // One model per shape until it is released.
        public object AcquireGfxModel(object shape)
        {
            if (!_models.TryGetValue(shape, out GfxShapeModel model))
                _models[shape] = model = new GfxShapeModel((IGfxGeoShape)shape);
            return model;
        }

        public void ReleaseGfxModel(object shape) => _models.Remove(shape);

        /// <summary>
        /// The multisample count is ignored and each call returns a new view that renders nothing.
        /// </summary>
        public IApiGfxView CreateGfxView(int multiSampleCount) => new GfxView();
    }

    public class GraphicsCaps
    {
        public bool SupportsAdvancedLighting { get; set; } = true;
    }

    public class TextureService
    {
        // A copy of the last pixels sent for each native texture handle.
        internal readonly Dictionary<IntPtr, byte[]> Bytes = new Dictionary<IntPtr, byte[]>();

        public void SetTextureBytes(IntPtr nativeTexture, byte[] pixels, int bytesPerRow)
        {
            if (bytesPerRow <= 0 || pixels.Length % bytesPerRow != 0)
                throw new ArgumentException("The pixels are not whole rows of bytesPerRow bytes.");
            Bytes[nativeTexture] = (byte[])pixels.Clone();
        }
    }

    public interface IGfxShape
    {
        object Clone();
    }

    // gfxId: -1 is the whole shape, a body id its faces, a face id that face; unknown ids match no face.
    public interface IGfxGeoShape : IGfxShape, IDisposable
    {
        void SetEffect(int gfxId, GfxMaterialFilter filter, Material m);
        Material GetEffect(int gfxId, GfxMaterialFilter filter);
        void ReverseNormals(int gfxId);
        void SetMeshFlag(int gfxId, MeshFlags flag, bool on);
        bool? GetMeshFlag(int gfxId, MeshFlags flag);
        void TransformTexCoords(int gfxId, GfxTexCoordOp op, float u, float v);
        void GenerateNormals(int gfxId, float maxAngle);
        bool HasTexCoords(int gfxId);
        MeshInfo GetMeshInfo();
    }

    // Ids come from one counter starting at 1: each body takes an id and then its six faces take the
    // next six (1 and 2..7, 8 and 9..14, ...). Merging bodies gives the new body a fresh id; face ids
    // never change. A clone keeps the ids.
    public class GfxGeoShape : IGfxGeoShape
    {
        sealed class Face
        {
            internal int Id;
            internal Vector3[] Corners;           // 4, counter-clockwise seen from outside
            internal List<Vector2> TexCoords;     // one per corner, or none
            internal Material Material = new Material();
            internal MeshFlags Flags;
            internal bool NormalsReversed;
            internal float? NormalsAngle;         // max angle of the last GenerateNormals

            internal Face Clone() => new Face
            {
                Id = Id, Corners = (Vector3[])Corners.Clone(), TexCoords = new List<Vector2>(TexCoords),
                Material = Copy(Material), Flags = Flags, NormalsReversed = NormalsReversed, NormalsAngle = NormalsAngle
            };
        }

        sealed class Body
        {
            internal int Id;
            internal List<Face> Faces = new List<Face>();
            internal bool SharedVertices;         // faces share corners with equal position and tex coord
        }

        static readonly GfxMaterialFilter AllParts =
            Enum.GetValues(typeof(GfxMaterialFilter)).Cast<GfxMaterialFilter>().Aggregate((a, b) => a | b);
        List<Body> _bodies = new List<Body>();
        int _nextId = 1;
        MeshInfo _info;
        internal bool Disposed { get; private set; }

        // One body per size, each a box centred on the origin with tex coords (0,0),(1,0),(1,1),(0,1) on every face.
        public GfxGeoShape(IEnumerable<Vector3> boxSizes)
        {
            Vector3[] axes = { Vector3.XVector, Vector3.YVector, Vector3.ZVector };
            foreach (Vector3 size in boxSizes)
            {
                if (size.x < 0 || size.y < 0 || size.z < 0)
                    throw new ArgumentException("Box sizes cannot be negative.", nameof(boxSizes));
                Vector3 h = size * 0.5;
                Body body = new Body { Id = _nextId++ };
                for (int i = 0; i < 6; i++)
                {
                    // Faces +X, -X, +Y, -Y, +Z, -Z; a is picked so that a x b == n.
                    Vector3 n = i % 2 == 0 ? axes[i / 2] : -axes[i / 2];
                    Vector3 a = axes[(i / 2 + 1 + i % 2) % 3];
                    Vector3 b = n.Cross(a);
                    Vector3 c = Scale(n, h), sa = Scale(a, h), sb = Scale(b, h);
                    body.Faces.Add(new Face
                    {
                        Id = _nextId++,
                        Corners = new[] { c - sa - sb, c + sa - sb, c + sa + sb, c - sa + sb },
                        TexCoords = new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) }
                    });
                }
                _bodies.Add(body);
            }
            Rebuild();
        }

        public object Clone()
        {
            Live();
            GfxGeoShape copy = new GfxGeoShape(Enumerable.Empty<Vector3>());
            copy._bodies = _bodies.Select(b => new Body { Id = b.Id, SharedVertices = b.SharedVertices, Faces = b.Faces.Select(f => f.Clone()).ToList() }).ToList();
            copy._nextId = _nextId;
            copy._info = _info;
            return copy;
        }

        public void Dispose() => Disposed = true;

        public void SetEffect(int gfxId, GfxMaterialFilter filter, Material m)
        {
            foreach (Face f in Faces(gfxId))
                CopyParts(m, f.Material, filter);
        }

        // Only the filtered parts, the rest at Material's defaults; null when the faces differ (or none match).
        public Material GetEffect(int gfxId, GfxMaterialFilter filter)
        {
            List<Material> found = Faces(gfxId).Select(f =>
            {
                Material m = new Material();
                CopyParts(f.Material, m, filter);
                return m;
            }).Distinct().ToList();
            return found.Count == 1 ? found[0] : null;
        }

        public void ReverseNormals(int gfxId)
        {
            foreach (Face f in Faces(gfxId))
                f.NormalsReversed = !f.NormalsReversed;
        }

        public void SetMeshFlag(int gfxId, MeshFlags flag, bool on)
        {
            foreach (Face f in Faces(gfxId))
                f.Flags = on ? f.Flags | flag : f.Flags & ~flag;
        }

        public bool? GetMeshFlag(int gfxId, MeshFlags flag)
        {
            List<bool> found = Faces(gfxId).Select(f => (f.Flags & flag) == flag).Distinct().ToList();
            return found.Count == 1 ? found[0] : (bool?)null;
        }

        // Per face; an amount of 0 leaves that axis alone (Swap ignores the amounts).
        public void TransformTexCoords(int gfxId, GfxTexCoordOp op, float u, float v)
        {
            foreach (Face f in Faces(gfxId))
            {
                List<Vector2> t = f.TexCoords;
                if (t.Count == 0)
                    continue;
                double minU = t.Min(p => p.u), maxU = t.Max(p => p.u), minV = t.Min(p => p.v), maxV = t.Max(p => p.v);
                for (int i = 0; i < t.Count; i++)
                    t[i] = op == GfxTexCoordOp.Swap ? new Vector2(t[i].v, t[i].u)
                        : new Vector2(Transform(op, t[i].u, u, minU, maxU), Transform(op, t[i].v, v, minV, maxV));
            }
        }

        public void GenerateNormals(int gfxId, float maxAngle)
        {
            foreach (Face f in Faces(gfxId))
                f.NormalsAngle = maxAngle;
        }

        public bool HasTexCoords(int gfxId) => Faces(gfxId).Any(f => f.TexCoords.Count > 0);

        /// <summary>Host side: how the renderer draws a face (reversed normals, angle of the last GenerateNormals, tex coords).</summary>
        public void GetFace(int faceId, out bool normalsReversed, out float? normalsAngle, out Vector2[] texCoords)
        {
            Face f = Faces(faceId).Single();
            normalsReversed = f.NormalsReversed;
            normalsAngle = f.NormalsAngle;
            texCoords = f.TexCoords.ToArray();
        }

        // As of construction or the last Mesh.Rebuild.
        public MeshInfo GetMeshInfo()
        {
            Live();
            return _info;
        }

        internal void MergeBodies()
        {
            Live();
            if (_bodies.Count < 2)
                return;
            Body merged = new Body { Id = _nextId++, SharedVertices = _bodies.All(b => b.SharedVertices), Faces = _bodies.SelectMany(b => b.Faces).ToList() };
            _bodies = new List<Body> { merged };
        }

        internal void MergeVertices(bool preserveTexCoords)
        {
            Live();
            foreach (Body b in _bodies)
            {
                b.SharedVertices = true;
                if (!preserveTexCoords)
                    b.Faces.ForEach(f => f.TexCoords.Clear());
            }
        }

        // Two triangles per face; 4 vertices per face, or the distinct corners of a body with shared vertices.
        internal void Rebuild()
        {
            Live();
            int faces = _bodies.Sum(b => b.Faces.Count);
            int vertices = _bodies.Sum(b => b.SharedVertices ? b.Faces.SelectMany(VertexKeys).Distinct().Count() : 4 * b.Faces.Count);
            _info = new MeshInfo { NumberOfDetailLevels = 1, NumberOfFaces = 2 * faces, NumberOfVertices = vertices, PersistentBytes = 32L * vertices + 12L * 2 * faces };
        }

        internal IEnumerable<Vector3> Corners() => _bodies.SelectMany(b => b.Faces).SelectMany(f => f.Corners);

        // Nearest face hit by the ray (either side), with its distance along the ray.
        internal PickResult? Pick(PickRay ray, out double distance)
        {
            PickResult? hit = null;
            distance = double.MaxValue;
            foreach (Body b in _bodies)
                foreach (Face f in b.Faces)
                    if (HitQuad(f.Corners, ray, out double t) && t < distance)
                    {
                        distance = t;
                        hit = new PickResult { BodyID = b.Id, FaceID = f.Id };
                    }
            return hit;
        }

        IEnumerable<Face> Faces(int gfxId)
        {
            Live();
            if (gfxId == -1)
                return _bodies.SelectMany(b => b.Faces).ToList();
            Body body = _bodies.Find(b => b.Id == gfxId);
            return body != null ? body.Faces.ToList() : _bodies.SelectMany(b => b.Faces).Where(f => f.Id == gfxId).ToList();
        }

        void Live()
        {
            if (Disposed)
                throw new ObjectDisposedException(nameof(GfxGeoShape));
        }

        static IEnumerable<(double, double, double, bool, double, double)> VertexKeys(Face f)
        {
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = f.Corners[i];
                bool tex = f.TexCoords.Count > i;
                yield return (p.x + 0.0, p.y + 0.0, p.z + 0.0, tex, tex ? f.TexCoords[i].u : 0, tex ? f.TexCoords[i].v : 0);
            }
        }

        static double Transform(GfxTexCoordOp op, double x, float amount, double min, double max)
        {
            if (amount == 0)
                return x;
            switch (op)
            {
                case GfxTexCoordOp.Normalize:
                    return max > min ? (x - min) / (max - min) : x - min;
                case GfxTexCoordOp.Flip:
                    return 1 - x;
                case GfxTexCoordOp.Scale:
                    return x * amount;
                default:
                    return x + amount;
            }
        }

        static bool HitQuad(Vector3[] c, PickRay ray, out double t)
        {
            t = 0;
            Vector3 n = (c[1] - c[0]).Cross(c[3] - c[0]);
            double area = n.Length();
            double denom = n.Dot(ray.Direction);
            if (area == 0 || System.Math.Abs(denom) < 1e-12 * area)
                return false;
            t = n.Dot(c[0] - ray.Origin) / denom;
            if (t < 0)
                return false;
            Vector3 p = ray.Origin + ray.Direction * t;
            for (int i = 0; i < 4; i++)
                if ((c[(i + 1) % 4] - c[i]).Cross(p - c[i]).Dot(n) < -1e-9 * area * area)
                    return false;
            return true;
        }

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        static Material Copy(Material m)
        {
            Material copy = new Material { BlendMode = m.BlendMode, TextureLuminosity = m.TextureLuminosity };
            CopyParts(m, copy, AllParts);
            return copy;
        }

        static void CopyParts(Material from, Material to, GfxMaterialFilter f)
        {
            to.Ambient = Mix(to.Ambient, from.Ambient, f, GfxMaterialFilter.Ambient, GfxMaterialFilter.AmbientAlpha);
            to.Diffuse = Mix(to.Diffuse, from.Diffuse, f, GfxMaterialFilter.Diffuse, GfxMaterialFilter.DiffuseAlpha);
            to.Specular = Mix(to.Specular, from.Specular, f, GfxMaterialFilter.Specular, GfxMaterialFilter.SpecularAlpha);
            to.Emissive = Mix(to.Emissive, from.Emissive, f, GfxMaterialFilter.Emissive, GfxMaterialFilter.EmissiveAlpha);
            if ((f & GfxMaterialFilter.BaseTexture) != 0)
                to.BaseTexture = from.BaseTexture;
            if ((f & GfxMaterialFilter.NormalMap) != 0)
                to.NormalMap = from.NormalMap;
            if ((f & GfxMaterialFilter.SpecularExponent) != 0)
                to.SpecularExponent = from.SpecularExponent;
        }

        // The colour flag takes RGB from 'from', the alpha flag takes A from 'from'.
        static Color Mix(Color to, Color from, GfxMaterialFilter f, GfxMaterialFilter rgb, GfxMaterialFilter alpha)
        {
            Color c = (f & rgb) != 0 ? from : to;
            return Color.FromArgb(((f & alpha) != 0 ? from : to).A, c.R, c.G, c.B);
        }
    }

    public class PartDef
    {
        public GfxPart GfxPart { get; set; }
    }

    public class GfxPart
    {
        public GfxPart(IGfxShape shape)
        {
            Shape = shape ?? throw new ArgumentNullException(nameof(shape));
        }

        public IGfxShape Shape { get; }
    }

    public static class StationsApiExtensionMethods
    {
        // The part's definition, made from its box sizes on first use; null for anything but a Part.
        public static object GetDefinition(this GraphicComponent gc)
        {
            Part part = gc as Part;
            if (part == null)
                return null;
            return part.Definition ?? (part.Definition = new PartDef { GfxPart = new GfxPart(new GfxGeoShape(part.BoxSizes)) });
        }
    }

    public interface IApiGfxShapeModel
    {
        object NativeRenderList { get; }
        void SetSelection(IEnumerable<int> ids);
    }

    public class GfxShapeModel : IApiGfxShapeModel
    {
        internal readonly IGfxGeoShape Shape;
        internal readonly List<int> Selection = new List<int>();

        internal GfxShapeModel(IGfxGeoShape shape)
        {
            Shape = shape;
        }

        public object NativeRenderList => this;

        public void SetSelection(IEnumerable<int> ids)
        {
            Selection.Clear();
            Selection.AddRange(ids);
        }
    }

    public struct PickRay
    {
        internal Vector3 Origin;
        internal Vector3 Direction;
    }

    public struct PickResult
    {
        public int BodyID { get; internal set; }
        public int FaceID { get; internal set; }
    }

    public enum PickResultType
    {
        Model,
        GraphicsComponentFirst
    }

    public interface IApiGfxView
    {
        bool BackfaceCulling { get; set; }
        bool ShowCoordinateSystem { get; set; }
        bool ShowFloor { get; set; }
        bool ShowUCSFrame { get; set; }
        bool ShowUCSGrid { get; set; }
        bool RenderShadows { get; set; }
        bool SimpleLighting { get; set; }
        bool HighlightBackFaces { get; set; }
        Color BackgroundColorBottom { get; set; }
        Color BackgroundColorTop { get; set; }
        double NavigationSensitivity { get; set; }
        GraphicProjection Projection { get; set; }
        double ScreenSizeThreshold { get; set; }
        GraphicStereoMode StereoMode { get; set; }
        Control Control { get; }
        void AddRenderList(object renderList);
        void ViewAll(Vector3 direction, double time);
        PickRay PickRayFromScreenPos(double x, double y, double z);
        PickResult? SimplePick(PickRay ray, PickResultType type, bool a, bool b);
        void Redraw(bool a, bool b);
    }

    // Picks through an orthographic camera looking along the last ViewAll direction (down -Z before
    // any), centred on the shapes' bounds and scaled so they fill 90% of the control's client size.
    public class GfxView : IApiGfxView
    {
        readonly List<object> _renderLists = new List<object>();
        Vector3 _direction = -Vector3.ZVector;

        public bool BackfaceCulling { get; set; }
        public bool ShowCoordinateSystem { get; set; } = true;
        public bool ShowFloor { get; set; } = true;
        public bool ShowUCSFrame { get; set; } = true;
        public bool ShowUCSGrid { get; set; } = true;
        public bool RenderShadows { get; set; }
        public bool SimpleLighting { get; set; }
        public bool HighlightBackFaces { get; set; }
        public Color BackgroundColorBottom { get; set; } = Color.White;
        public Color BackgroundColorTop { get; set; } = Color.LightSteelBlue;
        public double NavigationSensitivity { get; set; } = 1;
        public GraphicProjection Projection { get; set; }
        public double ScreenSizeThreshold { get; set; }
        public GraphicStereoMode StereoMode { get; set; }
        public Control Control { get; } = new ViewControl();

        public class ViewControl : Panel
        {
            /// <summary>Host side: a mouse button goes down in the view.</summary>
            public void RaiseMouseDown(MouseEventArgs e) { OnMouseDown(e); }
        }

        public void AddRenderList(object renderList) => _renderLists.Add(renderList);

        public void ViewAll(Vector3 direction, double time)
        {
            if (direction.Length() == 0)
                throw new ArgumentException("The view direction is zero.", nameof(direction));
            direction.Normalize();
            _direction = direction;
        }

        // z is the depth: 0 on the near side of the shapes, 1 on the far side.
        public PickRay PickRayFromScreenPos(double x, double y, double z)
        {
            Camera(out Vector3 centre, out Vector3 right, out Vector3 up, out double pixelsPerUnit, out double radius);
            Size size = Control.ClientSize;
            Vector3 p = centre + right * ((x - size.Width / 2.0) / pixelsPerUnit) - up * ((y - size.Height / 2.0) / pixelsPerUnit);
            return new PickRay { Origin = p + _direction * (radius * (2 * z - 1)), Direction = _direction };
        }

        public PickResult? SimplePick(PickRay ray, PickResultType type, bool a, bool b)
        {
            PickResult? best = null;
            double bestDistance = double.MaxValue;
            foreach (GfxGeoShape shape in Shapes())
            {
                PickResult? hit = shape.Pick(ray, out double distance);
                if (hit.HasValue && distance < bestDistance)
                {
                    best = hit;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Only the view's panel is invalidated; nothing is rendered.
        /// </summary>
        public void Redraw(bool a, bool b) => Control.Invalidate();

        IEnumerable<GfxGeoShape> Shapes() =>
            _renderLists.OfType<GfxShapeModel>().Select(m => m.Shape).OfType<GfxGeoShape>().Where(s => !s.Disposed);

        void Camera(out Vector3 centre, out Vector3 right, out Vector3 up, out double pixelsPerUnit, out double radius)
        {
            List<Vector3> points = Shapes().SelectMany(s => s.Corners()).ToList();
            right = _direction.Cross(System.Math.Abs(_direction.z) > 0.999 ? Vector3.YVector : Vector3.ZVector);
            right.Normalize();
            up = right.Cross(_direction);
            centre = new Vector3();
            if (points.Count > 0)
            {
                Vector3 min = points[0], max = points[0];
                foreach (Vector3 p in points)
                {
                    min = new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
                    max = new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
                }
                centre = (min + max) * 0.5;
            }
            double halfWidth = 0, halfHeight = 0;
            radius = 1;
            foreach (Vector3 p in points)
            {
                Vector3 d = p - centre;
                halfWidth = System.Math.Max(halfWidth, System.Math.Abs(d.Dot(right)));
                halfHeight = System.Math.Max(halfHeight, System.Math.Abs(d.Dot(up)));
                radius = System.Math.Max(radius, d.Length());
            }
            Size size = Control.ClientSize;
            pixelsPerUnit = 0.9 * System.Math.Min(size.Width / (2 * halfWidth), size.Height / (2 * halfHeight));
            if (double.IsInfinity(pixelsPerUnit) || double.IsNaN(pixelsPerUnit) || pixelsPerUnit <= 0)
                pixelsPerUnit = 1;
        }
    }

    [Flags]
    public enum GfxMaterialFilter
    {
        Ambient = 1,
        Diffuse = 2,
        Specular = 4,
        Emissive = 8,
        BaseTexture = 16,
        NormalMap = 32,
        SpecularExponent = 64,
        AmbientAlpha = 128,
        DiffuseAlpha = 256,
        SpecularAlpha = 512,
        EmissiveAlpha = 1024
    }

    public enum GfxTexCoordOp
    {
        Swap,
        Normalize,
        Flip,
        Scale,
        Translate
    }

    // Collects rectangles (two triangles each) and turns them into a kept triangle shape.
    public class GfxSimpleShapeHelper
    {
        internal sealed class TriangleShape
        {
            internal Vector3[] Vertices;
            internal Vector2[] TexCoords;
            internal int[] Triangles;
            internal Material Material;
            internal MeshFlags Flags;
            internal PickResultType PickType;
        }

        readonly List<Vector3> _vertices = new List<Vector3>();
        readonly List<int> _triangles = new List<int>();

        public List<Vector2> TexCoords { get; } = new List<Vector2>();

        // Vertices corner, corner+side1, corner+side1+side2, corner+side2 with tex coords (0,0),(1,0),(1,1),(0,1).
        public void AddSurfaceRectangle(Vector3 corner, Vector3 side1, Vector3 side2)
        {
            int first = _vertices.Count;
            _vertices.AddRange(new[] { corner, corner + side1, corner + side1 + side2, corner + side2 });
            TexCoords.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
            _triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
        }

        // The handle is a GCHandle to a snapshot of the triangles (a TriangleShape).
        public IntPtr CreateTriangleShape(Material mat, MeshFlags flags, PickResultType pick, bool b)
        {
            if (_vertices.Count == 0 || TexCoords.Count != _vertices.Count)
                throw new InvalidOperationException("The shape needs vertices, each with one texture coordinate.");
            TriangleShape shape = new TriangleShape
            {
                Vertices = _vertices.ToArray(), TexCoords = TexCoords.ToArray(), Triangles = _triangles.ToArray(),
                Material = mat, Flags = flags, PickType = pick
            };
            return GCHandle.ToIntPtr(GCHandle.Alloc(shape));
        }
    }
}

namespace ABB.Robotics.RobotStudio.Stations
{
    // Value equality over every part; colours compare by ARGB, textures by reference.
    public class Material
    {
        public Material()
        {
        }

        public Material(Texture baseTexture)
        {
            BaseTexture = baseTexture;
        }

        public Color Ambient { get; set; } = Color.FromArgb(128, 128, 128);
        public Color Diffuse { get; set; } = Color.FromArgb(128, 128, 128);
        public Color Specular { get; set; } = Color.FromArgb(0, 0, 0);
        public Color Emissive { get; set; } = Color.FromArgb(0, 0, 0);
        public Texture BaseTexture { get; set; }
        public Texture NormalMap { get; set; }
        public float SpecularExponent { get; set; } = 10f;
        public BlendMode BlendMode { get; set; }
        public float TextureLuminosity { get; set; }

        public override bool Equals(object obj)
        {
            Material m = obj as Material;
            return m != null && Ambient.ToArgb() == m.Ambient.ToArgb() && Diffuse.ToArgb() == m.Diffuse.ToArgb()
                && Specular.ToArgb() == m.Specular.ToArgb() && Emissive.ToArgb() == m.Emissive.ToArgb()
                && BaseTexture == m.BaseTexture && NormalMap == m.NormalMap && SpecularExponent.Equals(m.SpecularExponent)
                && BlendMode == m.BlendMode && TextureLuminosity.Equals(m.TextureLuminosity);
        }

        public override int GetHashCode()
        {
            int h = Ambient.ToArgb();
            foreach (int x in new[] { Diffuse.ToArgb(), Specular.ToArgb(), Emissive.ToArgb(), BaseTexture?.GetHashCode() ?? 0,
                NormalMap?.GetHashCode() ?? 0, SpecularExponent.GetHashCode(), (int)BlendMode, TextureLuminosity.GetHashCode() })
                h = h * 31 + x;
            return h;
        }
    }

    public class Texture
    {
        static long _lastHandle;

        public Texture(Bitmap bmp)
        {
            Bitmap = bmp ?? throw new ArgumentNullException(nameof(bmp));
            NativeTexture = new IntPtr(System.Threading.Interlocked.Increment(ref _lastHandle));
        }

        public IntPtr NativeTexture { get; }
        public Bitmap Bitmap { get; }

        /// <summary>A texture from an image file: DDS decoded with Pfim (uncompressed or block-compressed, to 24 or 32 bits), other files as bitmaps.</summary>
        public static Texture FromFile(string fileName)
        {
            if (!string.Equals(System.IO.Path.GetExtension(fileName), ".dds", StringComparison.OrdinalIgnoreCase))
                return new Texture(new Bitmap(fileName));
            using (Pfim.IImage image = Pfim.Pfim.FromFile(fileName))
            {
                if (image.Format != Pfim.ImageFormat.Rgb24 && image.Format != Pfim.ImageFormat.Rgba32)
                    throw new ArgumentException("Only 24 and 32 bit DDS textures are read.");
                var bmp = new Bitmap(image.Width, image.Height, image.Format == Pfim.ImageFormat.Rgb24
                    ? System.Drawing.Imaging.PixelFormat.Format24bppRgb : System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                var data = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
                for (int y = 0; y < image.Height; y++)
                    Marshal.Copy(image.Data, y * image.Stride, data.Scan0 + y * data.Stride, image.Width * image.BitsPerPixel / 8);
                bmp.UnlockBits(data);
                return new Texture(bmp);
            }
        }
    }

    public enum BlendMode
    {
        None,
        AddSource
    }

    [Flags]
    public enum MeshFlags
    {
        None = 0,
        RenderBackFaces = 1
    }

    public struct MeshInfo
    {
        public int NumberOfDetailLevels { get; internal set; }
        public int NumberOfFaces { get; internal set; }
        public int NumberOfVertices { get; internal set; }
        public long PersistentBytes { get; internal set; }
    }

    public delegate void ProgressNotification(int percent);

    public class OptimizeMeshParameters
    {
        // A new set each time, so changing it changes no one else's.
        public static OptimizeMeshParameters Default => new OptimizeMeshParameters();

        public bool MergeBodies { get; set; }
        public bool MergeVertices { get; set; } = true;
        public bool PreserveTextureCoordinates { get; set; } = true;
        public bool PreserveWireframe { get; set; } = true;
        public bool PreserveSnapPoints { get; set; } = true;
    }

    // Works on the shape in place; what GetMeshInfo reports changes at Rebuild.
    public class Mesh
    {
        readonly GfxGeoShape _shape;

        public Mesh(IGfxGeoShape shape)
        {
            _shape = shape as GfxGeoShape ?? throw new ArgumentException("Not a shape of this renderer.", nameof(shape));
        }

        // MergeBodies joins all bodies into one with a new id; MergeVertices shares equal corners within
        // a body and drops tex coords unless they are preserved (then only corners with equal tex coords merge).
        public void Optimize(OptimizeMeshParameters p, ProgressNotification progress)
        {
            progress?.Invoke(0);
            if (p.MergeBodies)
                _shape.MergeBodies();
            progress?.Invoke(50);
            if (p.MergeVertices)
                _shape.MergeVertices(p.PreserveTextureCoordinates);
            progress?.Invoke(100);
        }

        public void Rebuild() => _shape.Rebuild();
    }
}
