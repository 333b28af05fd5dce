// Stand-in for the host program's VR runtime and kinematics (not the real ones): a session with two
// controllers whose poses the host sets each frame, a pointer picker over the box parts, and an
// inverse-kinematics solver for the joint chains. Only the members the add-in calls.
using System;
using System.Linq;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
    public abstract class VrInputMode
    {
        public abstract void Activate();
        public abstract void Deactivate();
        public abstract void Update(VrSession session);
    }

    public class VrController
    {
        public Matrix4 Transform { get; set; }
        public bool TriggerPressed { get; set; }
        public bool TouchPadTouched { get; set; }
        public Vector2 TouchPadPosition { get; set; }
        public int HapticPulses { get; private set; }
        public void HapticFeedback(int strength) { HapticPulses++; }
    }

    public class VrSession
    {
        VrInputMode _mode;
        public VrController LeftController { get; } = new VrController();
        public VrController RightController { get; } = new VrController();

        public VrInputMode ActiveInputMode
        {
            get { return _mode; }
            set
            {
                _mode?.Deactivate();
                _mode = value;
                _mode?.Activate();
            }
        }
    }

    public static class VrEnvironment
    {
        public static VrSession Session { get; set; }
    }

    public interface IVrUserInterfaceService
    {
        bool Update();
        void AddCommandButton(string text, string commandId);
        void AddInputModeButton(string text, Type inputModeType);
    }

    public static class VrInternal
    {
        public static Func<VrSession, IVrUserInterfaceService> UserInterfaceServiceFactory { get; set; }
    }

    /// <summary>Finds the nearest visible part that the right controller's pointer ray hits.</summary>
    public class VrPicker
    {
        public bool PickMechanisms { get; set; }
        public Part PickedPart { get; private set; }

        public void Update(VrSession session)
        {
            Matrix4 m = session.RightController.Transform;
            Vector3 origin = m.MultiplyPoint(Services.Graphics.OpenVrSession.RelativePointerPosition);
            Vector3 dir = m.MultiplyVector(Services.Graphics.OpenVrSession.RelativePointerDirection);
            PickedPart = Station.ActiveStation?.FindGraphicComponentsByType(typeof(Part)).Cast<Part>()
                .Where(p => p.Visible && p.PickingEnabled && (PickMechanisms || p.GetInternalParentOfType<Mechanism>() == null))
                .Select(p => new { p, t = p.Bodies.Select(b => b.Box.Hit(origin, dir)).Where(t => t != null).Min() })
                .Where(h => h.t != null).OrderBy(h => h.t).Select(h => h.p).FirstOrDefault();
        }
    }
}

namespace RobotStudio.Services.Graphics
{
    public class OpenVrSession : API.Internal.VrSession
    {
        /// <summary>The pointer tip and direction in the controller's frame.</summary>
        public static Vector3 RelativePointerPosition { get; } = new Vector3(0, 0, -0.05);
        public static Vector3 RelativePointerDirection { get; } = new Vector3(0, 0, -1);
        public void UpdateControllerShape(IntPtr shape, Matrix4 m) { }
    }
}

namespace RobotStudio.Services.Kinematics
{
    /// <summary>Inverse kinematics of a robot's active tool (its flange without one), by damped least squares; throws when the target is out of reach.</summary>
    public class CKT_KinSolver
    {
        readonly Mechanism _mech;
        public CKT_KinSolver(Mechanism mech) { _mech = mech; }

        Matrix4 Forward(double[] q)
        {
            RsToolData tool = _mech.Task?.ActiveTool;
            return _mech.FlangeMatrix(q) * (tool == null ? Matrix4.Identity : tool.Frame.Matrix);
        }

        static double[] Error(Matrix4 from, Matrix4 to)
        {
            Vector3 p = to.Translation - from.Translation;
            Vector3 r = new Vector3();
            foreach (Axis a in new[] { Axis.X, Axis.Y, Axis.Z })
                r = r + from.GetAxisVector(a).Cross(to.GetAxisVector(a)) * 0.5;
            return new[] { p.x, p.y, p.z, r.x, r.y, r.z };
        }

        public double[] KinInverse(double[] seed, Matrix4 target, out bool error)
        {
            double[] lo, hi, q = (double[])seed.Clone();
            _mech.GetJointLimits(out lo, out hi);
            int n = q.Length;
            for (int iter = 0; iter < 200; iter++)
            {
                Matrix4 pose = Forward(q);
                double[] e = Error(pose, target);
                if (Math.Sqrt(e.Take(3).Sum(x => x * x)) < 1e-6 && Math.Sqrt(e.Skip(3).Sum(x => x * x)) < 1e-5)
                {
                    error = false;
                    return q;
                }
                var J = new double[6, n];
                for (int j = 0; j < n; j++)
                {
                    double[] dq = (double[])q.Clone();
                    dq[j] += 1e-6;
                    double[] d = Error(pose, Forward(dq));
                    for (int i = 0; i < 6; i++)
                        J[i, j] = d[i] / 1e-6;
                }
                // (J^T J + l^2 I) dq = J^T e
                var A = new double[n, n + 1];
                for (int r = 0; r < n; r++)
                {
                    for (int c = 0; c < n; c++)
                        A[r, c] = Enumerable.Range(0, 6).Sum(i => J[i, r] * J[i, c]) + (r == c ? 1e-4 : 0);
                    A[r, n] = Enumerable.Range(0, 6).Sum(i => J[i, r] * e[i]);
                }
                double[] step = Solve(A, n);
                for (int j = 0; j < n; j++)
                    q[j] = Math.Max(lo[j], Math.Min(hi[j], q[j] + step[j]));
            }
            throw new InvalidOperationException("No joint values reach the target");
        }

        static double[] Solve(double[,] A, int n)
        {
            for (int c = 0; c < n; c++)
            {
                int pivot = Enumerable.Range(c, n - c).OrderByDescending(r => Math.Abs(A[r, c])).First();
                for (int k = 0; k <= n; k++)
                {
                    double t = A[c, k]; A[c, k] = A[pivot, k]; A[pivot, k] = t;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == c || A[c, c] == 0) continue;
                    double f = A[r, c] / A[c, c];
                    for (int k = c; k <= n; k++)
                        A[r, k] -= f * A[c, k];
                }
            }
            return Enumerable.Range(0, n).Select(r => A[r, r] == 0 ? 0 : A[r, n] / A[r, r]).ToArray();
        }
    }
}
