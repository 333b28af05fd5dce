// Stand-in for the host program's math library (not the real one): only the members the add-in and the other stand-ins call.
using System;
using System.Globalization;

namespace ABB.Robotics.Math
{
    public struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public static readonly Vector3 XVector = new Vector3(1, 0, 0);
        public static readonly Vector3 YVector = new Vector3(0, 1, 0);
        public static readonly Vector3 ZVector = new Vector3(0, 0, 1);

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.x, -a.y, -a.z);
        }

        public static Vector3 operator *(Vector3 a, double s)
        {
            return new Vector3(a.x * s, a.y * s, a.z * s);
        }

        public static Vector3 operator *(double s, Vector3 a)
        {
            return new Vector3(a.x * s, a.y * s, a.z * s);
        }

        public double Length()
        {
            return System.Math.Sqrt(x * x + y * y + z * z);
        }

        public double Distance(Vector3 other)
        {
            return (this - other).Length();
        }

        public double Dot(Vector3 other)
        {
            return x * other.x + y * other.y + z * other.z;
        }

        public Vector3 Cross(Vector3 other)
        {
            return new Vector3(y * other.z - z * other.y, z * other.x - x * other.z, x * other.y - y * other.x);
        }

        // Unsigned angle in radians (0..pi); 0 when either vector has zero length.
        public double Angle(Vector3 other)
        {
            if (Length() == 0 || other.Length() == 0)
            {
                return 0;
            }
            return System.Math.Atan2(Cross(other).Length(), Dot(other));
        }

        // In place; a zero vector is left alone.
        public void Normalize()
        {
            double len = Length();
            if (len > 0)
            {
                x /= len;
                y /= len;
                z /= len;
            }
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "[" + x.ToString("F4", c) + " " + y.ToString("F4", c) + " " + z.ToString("F4", c) + "]";
        }
    }

    public struct Vector2
    {
        public double u;
        public double v;

        public Vector2(double u, double v)
        {
            this.u = u;
            this.v = v;
        }
    }

    public enum Axis
    {
        X,
        Y,
        Z
    }

    // Affine transform: rotation columns plus translation. The columns are stored as
    // offsets from the unit axes so that default(Matrix4) is the identity.
    public struct Matrix4
    {
        private Vector3 dx;
        private Vector3 dy;
        private Vector3 dz;
        private Vector3 t;

        public Matrix4(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis, Vector3 translation)
        {
            dx = xAxis - Vector3.XVector;
            dy = yAxis - Vector3.YVector;
            dz = zAxis - Vector3.ZVector;
            t = translation;
        }

        public Matrix4(Vector3 translation)
            : this(Vector3.XVector, Vector3.YVector, Vector3.ZVector, translation)
        {
        }

        // Rotation by angle (radians, right-hand rule) about the axis through the origin.
        public Matrix4(Vector3 axis, double angle)
        {
            axis.Normalize();
            double c = System.Math.Cos(angle);
            double s = System.Math.Sin(angle);
            double k = 1 - c;
            double ax = axis.x, ay = axis.y, az = axis.z;
            Vector3 cx = new Vector3(c + ax * ax * k, az * s + ay * ax * k, -ay * s + az * ax * k);
            Vector3 cy = new Vector3(-az * s + ax * ay * k, c + ay * ay * k, ax * s + az * ay * k);
            Vector3 cz = new Vector3(ay * s + ax * az * k, -ax * s + ay * az * k, c + az * az * k);
            this = new Matrix4(cx, cy, cz, new Vector3());
        }

        public static Matrix4 Identity
        {
            get { return new Matrix4(); }
        }

        public Vector3 Translation
        {
            get { return t; }
            set { t = value; }
        }

        private Vector3 X
        {
            get { return Vector3.XVector + dx; }
        }

        private Vector3 Y
        {
            get { return Vector3.YVector + dy; }
        }

        private Vector3 Z
        {
            get { return Vector3.ZVector + dz; }
        }

        public Vector3 GetAxisVector(Axis a)
        {
            return a == Axis.X ? X : a == Axis.Y ? Y : Z;
        }

        public Vector3 MultiplyVector(Vector3 v)
        {
            return X * v.x + Y * v.y + Z * v.z;
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            return MultiplyVector(p) + t;
        }

        // a applied after b.
        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return new Matrix4(a.MultiplyVector(b.X), a.MultiplyVector(b.Y), a.MultiplyVector(b.Z), a.MultiplyPoint(b.t));
        }

        public Matrix4 Inverse()
        {
            Vector3 a = X, b = Y, c = Z;
            Vector3 r0 = b.Cross(c);
            Vector3 r1 = c.Cross(a);
            Vector3 r2 = a.Cross(b);
            double det = a.Dot(r0);
            if (det == 0)
            {
                throw new InvalidOperationException("Matrix is singular.");
            }
            r0 = r0 * (1 / det);
            r1 = r1 * (1 / det);
            r2 = r2 * (1 / det);
            Matrix4 m = new Matrix4(new Vector3(r0.x, r1.x, r2.x), new Vector3(r0.y, r1.y, r2.y), new Vector3(r0.z, r1.z, r2.z), new Vector3());
            m.t = -m.MultiplyVector(t);
            return m;
        }

        public Matrix4 InverseRigid()
        {
            Vector3 a = X, b = Y, c = Z;
            Matrix4 m = new Matrix4(new Vector3(a.x, b.x, c.x), new Vector3(a.y, b.y, c.y), new Vector3(a.z, b.z, c.z), new Vector3());
            m.t = -m.MultiplyVector(t);
            return m;
        }

        // Re-orthonormalize the rotation in place.
        public void CleanRigid()
        {
            Vector3 a = X;
            a.Normalize();
            Vector3 c = a.Cross(Y);
            c.Normalize();
            Vector3 b = c.Cross(a);
            this = new Matrix4(a, b, c, t);
        }
    }

    // Points p with normal.Dot(p) + d == 0; normal kept at unit length.
    public struct Plane
    {
        private Vector3 n;
        private double d;

        public Plane(Matrix4 frame, Axis normalAxis)
        {
            n = frame.GetAxisVector(normalAxis);
            n.Normalize();
            d = -n.Dot(frame.Translation);
        }

        public Plane(Vector3 normal, double d)
        {
            double len = normal.Length();
            n = len > 0 ? normal * (1 / len) : normal;
            this.d = len > 0 ? d / len : d;
        }

        public Vector3 Normal
        {
            get { return n; }
        }

        public Vector3 ProjectPoint(Vector3 p)
        {
            return p - n * (n.Dot(p) + d);
        }

        // Intersection of the segment p0->p1 with the plane.
        public bool Intersect(Vector3 p0, Vector3 p1, out Vector3 result)
        {
            result = new Vector3();
            double s0 = n.Dot(p0) + d;
            double s1 = n.Dot(p1) + d;
            double denom = s0 - s1;
            if (System.Math.Abs(denom) < 1e-12)
            {
                return false;
            }
            double f = s0 / denom;
            if (f < -1e-12 || f > 1 + 1e-12)
            {
                return false;
            }
            result = p0 + (p1 - p0) * f;
            return true;
        }
    }

    public struct BoundingBox
    {
        public Vector3 min;
        public Vector3 max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public static class MathFunctions
    {
        // Circle through three points; false when they are collinear or two coincide.
        public static bool ThreePointCircle(Vector3 p1, Vector3 p2, Vector3 p3, out double radius, out Vector3 center, out Vector3 normal)
        {
            radius = 0;
            center = new Vector3();
            normal = new Vector3();
            Vector3 a = p1 - p3;
            Vector3 b = p2 - p3;
            Vector3 axb = a.Cross(b);
            double la = a.Length(), lb = b.Length(), lc = (a - b).Length();
            double cross = axb.Length();
            if (la == 0 || lb == 0 || lc == 0 || cross <= 1e-12 * la * lb)
            {
                return false;
            }
            double c2 = 2 * cross * cross;
            center = p3 + (b * a.Dot(a) - a * b.Dot(b)).Cross(axb) * (1 / c2);
            radius = la * lb * lc / (2 * cross);
            normal = axb * (1 / cross);
            return true;
        }
    }
}
