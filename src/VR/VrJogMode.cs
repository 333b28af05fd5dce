/*
 * Hand-guided jogging. A right-trigger press on a picked part starts one of two drags that last
 * until release. A robot or external-axes link turns its revolute joint by the angle the
 * controller sweeps about the joint axis. A positioner instead drags the active tool of the first
 * robot found up its attachment chain, keeping the grab offset and solving joint values each
 * frame. Every frame's change runs inside an undo step.
 */
using RobotStudio.API.Internal;
using System.Threading.Tasks;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using static ABB.Robotics.RobotStudio.Project;
using RobotStudio.Services.Graphics;
using RobotStudio.Services.Kinematics;

namespace RobotStudio.UI.Graphics.VR
{
  public class VrJogMode : VrInputMode
  {
    VrPicker _picker = new VrPicker();
    Matrix4 _offset;

    Mechanism _linJogMechanism;
    Mechanism _jointJogMechanism;
    CKT_KinSolver _kinSolver;
    int _jogJointIndex;
    Vector3 _prevPoint;

    public VrJogMode()
    {
      _picker.PickMechanisms = true;
    }

    public override void Activate()
    {

    }

    public override void Deactivate()
    {
    }

    public override void Update(VrSession session)
    {     
      // During a drag the picker is not updated, so the grab holds even when the pointer leaves
      // the part.
      if (session.RightController.TriggerPressed)
      {
        if (_linJogMechanism != null)
        {
          LinJog(session);
          return;
        }
        else if (_jointJogMechanism != null)
        {
          JointJog(session);
          return;
        }
      }

      _picker.Update(session);
      if (session.RightController.TriggerPressed && _picker.PickedPart != null)
      {
        TrySelect(session);
        return;
      }
      else
      {
        // Releasing the trigger, or pressing it on nothing, ends any drag.
        _jointJogMechanism = null;
        _linJogMechanism = null;
        _kinSolver = null;
      }
    }

    private void TrySelect(VrSession session)
    {
      var mech = _picker.PickedPart.GetInternalParentOfType<Mechanism>();
      if (mech == null)
      {
        // A part with no mechanism parent may still belong to a smart component whose role object
        // is a mechanism.
        var smartComp = _picker.PickedPart.GetInternalParentOfType<SmartComponent>();
        mech = smartComp?.RoleObject as Mechanism;
        if (mech == null)
          return;
      }

      if (mech.MechanismType == MechanismType.Robot || mech.MechanismType == MechanismType.ExternalAxes)
      {
        var gc = _picker.PickedPart.GetInternalParentOfType<IMechanismLink>(true) as GraphicComponent;
        if (gc == null)
          return;

        // Gets the index of the joint that drives the picked link; only revolute joints are
        // jogged.
        if (!mech.GetParentJoint(gc, out _jogJointIndex))
          return;

        if (mech.GetJointTypes()[_jogJointIndex] != JointType.Revolute)
          return;

        // Starting point for measuring the controller's sweep.
        _prevPoint = session.RightController.Transform.Translation;
        _jointJogMechanism = mech;
      }
      else if (mech.MechanismType == MechanismType.Positioner)
      {
        var robot = GetFirstAttachedRobot(mech);
        if (robot == null)
          return;
        if (robot.Task == null)
          return;
        var tool = robot.Task.ActiveTool;
        // The tool pose relative to the controller; LinJog multiplies the current controller pose
        // by this to keep the grab offset constant.
        _offset = session.RightController.Transform.InverseRigid() * tool.Frame.GlobalMatrix;
        _linJogMechanism = robot;
        _kinSolver = new CKT_KinSolver(_linJogMechanism);
      }
    }

    private static Mechanism GetFirstAttachedRobot(Mechanism mech)
    {
      var attachment = mech.FindAttachment();
      if (attachment == null)
        return null;
      var parentMech = attachment.AttachmentParent.GetInternalParentOfType<Mechanism>();
      if (parentMech == null)
        return null;

      if (parentMech.MechanismType == MechanismType.Robot)
        return parentMech;

      // Climbs attachment parents until a robot is found, or returns null where the chain ends.
      return GetFirstAttachedRobot(parentMech);
    }

    private void JointJog(VrSession session)
    {
      // EndUndoStep runs in finally, so the step closes even when jogging throws.
      UndoContext.AppendToUndoStep("VR JointJog");
      try
      {
        Vector3 pos = session.RightController.Transform.Translation;

        var mat = _jointJogMechanism.Transform.GlobalMatrix * _jointJogMechanism.GetJointTransform(_jogJointIndex);

        // Both controller positions are projected onto the plane through the joint origin with
        // normal along the joint's Z axis. The angle between them is then made signed by the cross
        // product against the normal.
        var plane = new Plane(mat, Axis.Z);
        var v0 = (plane.ProjectPoint(pos) - mat.Translation);
        var v1 = (plane.ProjectPoint(_prevPoint) - mat.Translation);
        double a = v0.Angle(v1);

        var crossN = v1.Cross(v0);
        if (plane.Normal.Dot(crossN) < 0)
          a = -a;

        double[] lo, hi;
        _jointJogMechanism.GetJointLimits(out lo, out hi);

        var jointValues = _jointJogMechanism.GetJointValues();
        var j = jointValues[_jogJointIndex] + a;
        // Clamps to the joint limits; for example, 1.5 plus 0.2 with an upper limit of 1.6 gives
        // 1.6.
        if (j < lo[_jogJointIndex])
          j = lo[_jogJointIndex];
        if (j > hi[_jogJointIndex])
          j = hi[_jogJointIndex];
        jointValues[_jogJointIndex] = j;
        // Waiting means the next frame reads the joint values already applied.
        _jointJogMechanism.SetJointValuesAsync(jointValues, false).Wait();

        // Advancing the reference makes each frame add only its new sweep.
        _prevPoint = pos;
      }
      finally
      {
        UndoContext.EndUndoStep();
      }
    }

    private void LinJog(VrSession session)
    {
      UndoContext.AppendToUndoStep("VR LinJog");
      try
      {
        var toolTarget = session.RightController.Transform * _offset;
        toolTarget.CleanRigid();

        // Starts as true, so a throwing solver leaves nothing applied; only the haptic pulse
        // signals the failure.
        bool error = true;
        double[] rvals = null;
        try
        {
          rvals = _kinSolver.KinInverse(_linJogMechanism.GetJointValues(), toolTarget, out error);
        }
        catch
        {
          session.RightController.HapticFeedback(1);
        }
        if (rvals != null && !error)
          _linJogMechanism.SetJointValuesAsync(rvals, false).Wait();
      }
      finally
      {
        UndoContext.EndUndoStep();
      }
    }
  }
}
