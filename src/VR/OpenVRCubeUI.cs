/*
 * Shows a four-sided textured cube menu on the left controller and lets the right controller's
 * pointer click it. The constructor binds the controller UI to this object, so its button
 * collections feed the view, and hands the cube mesh to the session. Each frame, Update turns the
 * cube with horizontal swipes on the left touch pad and eases it back to the nearest quarter turn
 * after release. HandleUIInteraction then casts the right pointer against each face and forwards
 * mouse down, up and hover events, with a face index and 0..1 face coordinates, to the UI. It
 * returns true while the pointer is on a face.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Internal;
using RobotStudio.Services.Graphics;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RobotStudio.UI.Graphics.VR
{
  public class OpenVRCubeUI : IVrUserInterfaceService, IDisposable
  {
    public ObservableCollection<VrButtonViewModel> ApiCmdButtons { get; } = new ObservableCollection<VrButtonViewModel>();
    public ObservableCollection<VrButtonViewModel> ApiModeButtons { get; } = new ObservableCollection<VrButtonViewModel>();

    OpenVRControllerUI _ui;
    OpenVrSession _session;

    /// <summary>
    /// Null while the pad is untouched; otherwise the last touch position, so each frame uses only
    /// the change since the previous one.
    /// </summary>
    Vector2? _leftTouchPadPosition;
    /// <summary>
    /// Rotation of the cube about -Z by _uiRotation, relative to the left controller.
    /// </summary>
    Matrix4 _uiMatrix = Matrix4.Identity;
    /// <summary>
    /// Accumulated cube rotation in radians; it is never wrapped, so snapping works on any multiple
    /// of a quarter turn.
    /// </summary>
    double _uiRotation;
    /// <summary>
    /// Half the cube's edge length, and so also the distance from the cube centre to each face
    /// plane.
    /// </summary>
    const double _uiSize = 0.1;
    /// <summary>
    /// Length of the probe segment cast from the pointer tip; only faces within this reach are hit.
    /// </summary>
    const double _pointerUiDist = 0.15;
    /// <summary>
    /// Trigger state from the previous frame, used to turn the trigger level into press and release
    /// events.
    /// </summary>
    bool _uiMouseDown;
    TemporaryGraphic _laser;

    public OpenVRCubeUI(OpenVrSession session)
    {
      _session = session;

      // Setup the UI
      _ui = new OpenVRControllerUI();
      // Binding to this object lets the UI read ApiCmdButtons and ApiModeButtons.
      _ui.DataContext = this;

      CreateCubeGraphics();
    }

    public void Dispose()
    {
      _laser?.Delete();
    }

    /// <summary>
    /// Create a GFX shape for the textured UI surface
    /// </summary>
    void CreateCubeGraphics()
    {
      // Create a box out of 4 rectangular surfaces
      var helper = new GfxSimpleShapeHelper();

      var size = _uiSize;
      var v0 = new Vector3(size, 0, 0);
      var v1 = new Vector3(0, size, 0);
      var v2 = new Vector3(0, 0, -size);
      // The four faces lie at y=+size, x=+size, y=-size and x=-size, each spanning z from +size to
      // -size. The ends along Z stay open, so the cube turns about Z like a drum. The face order
      // matches the face indices used in hit testing.
      helper.AddSurfaceRectangle(-v0 + v1 - v2, v0 * 2, v2 * 2);
      helper.AddSurfaceRectangle(v0 + v1 - v2, -v1 * 2, v2 * 2);
      helper.AddSurfaceRectangle(v0 - v1 - v2, -v0 * 2, v2 * 2);
      helper.AddSurfaceRectangle(-v0 - v1 - v2, v1 * 2, v2 * 2);

      // Define the surface UV:s. The texture has four interface/overlay views
      for (int i = 0; i < 4; i++)
        helper.TexCoords[i] = new Vector2(helper.TexCoords[i].u * 0.25 + 0, helper.TexCoords[i].v);
      for (int i = 4; i < 8; i++)
        helper.TexCoords[i] = new Vector2(helper.TexCoords[i].u * 0.25 + 0.25, helper.TexCoords[i].v);
      for (int i = 8; i < 12; i++)
        helper.TexCoords[i] = new Vector2(helper.TexCoords[i].u * 0.25 + 0.5, helper.TexCoords[i].v);
      for (int i = 12; i < 16; i++)
        helper.TexCoords[i] = new Vector2(helper.TexCoords[i].u * 0.25 + 0.75, helper.TexCoords[i].v);

      var tex = _ui.GetTexture();
      var mat = new Material(tex);
      mat.BlendMode = BlendMode.AddSource;
      mat.Specular = System.Drawing.Color.Black;
      mat.TextureLuminosity = 1f;
      var shape = helper.CreateTriangleShape(mat, MeshFlags.None, PickResultType.GraphicsComponentFirst, false);
      // Identity is the starting orientation; later calls pass IntPtr.Zero with a new matrix.
      _session.UpdateControllerShape(shape, Matrix4.Identity);
    }

    public bool Update()
    {
      if (_session.LeftController.TouchPadTouched)
      {
        HandleTouchPadTouch(_session.LeftController.TouchPadPosition);
      }
      else if(_leftTouchPadPosition != null )
      {
        // The release frame only clears the stored position; snapping starts on the next frame.
        _leftTouchPadPosition = null;
      }
      else
      {
        // When not touching the touch pad, keep the UI aligned to a 90 degree rotation
        // from the start position
        double relativeRotation = 2 * _uiRotation / System.Math.PI;
        double nearest90Step = relativeRotation - System.Math.Round(relativeRotation);
        // Once within the tolerance the matrix is no longer resent.
        if (System.Math.Abs(nearest90Step) > 0.000001)
        {
          double rot = -nearest90Step * System.Math.PI / 2;
          // Caps the correction at 0.2 rad per frame so the snap animates over several frames.
          double maxRot = 0.2;
          if (rot > maxRot)
            rot = maxRot;
          if (rot < -maxRot)
            rot = -maxRot;

          _uiRotation += rot;
          _uiMatrix = new Matrix4(new Vector3(0, 0, -1), _uiRotation);
          _session.UpdateControllerShape(IntPtr.Zero, _uiMatrix);
        }
      }

      // Pointer interaction runs whatever the touch pad state is.
      return HandleUIInteraction();
    }

    void HandleTouchPadTouch(Vector2 pos)
    {
      // The first touching frame only records a reference point, so the cube never jumps at
      // touch-down.
      if (_leftTouchPadPosition == null)
      {
        _leftTouchPadPosition = pos;
        return;
      }

      double dx = pos.u - _leftTouchPadPosition.Value.u;
      _leftTouchPadPosition = pos;
      // One unit of horizontal pad travel turns the cube a quarter turn.
      double touchToRadians = System.Math.PI / 2;

      _uiRotation += dx * touchToRadians;
      _uiMatrix = new Matrix4(new Vector3(0, 0, -1), _uiRotation);
      _session.UpdateControllerShape(IntPtr.Zero, _uiMatrix);

      // A haptic pulse fires only on fast swipes of more than 0.007 pad units per frame.
      if (System.Math.Abs(dx) > 0.007)
        _session.LeftController.HapticFeedback(1);
    }

    public bool HandleUIInteraction()
    {
      const bool selfLocate = true;
      bool mouseDown = false;
      bool mouseUp = false;
      // Edge detection: mouseDown or mouseUp is set only on the frame the trigger changes.
      if (_uiMouseDown != _session.RightController.TriggerPressed)
      {
        _uiMouseDown = _session.RightController.TriggerPressed;
        if (_uiMouseDown)
          mouseDown = true;
        else
          mouseUp = true;
      }

      // The release is sent before hit testing, so a drag that ends off the cube still receives
      // its mouse-up.
      if (mouseUp)
        _ui.SimulateMouseUp();

      if (selfLocate)
      {
        // The laser is cleared every frame and redrawn only when a face is hit.
        if(_laser!=null)
        {
          _laser.Delete();
          _laser = null;
        }

        double distance = (_session.LeftController.Transform.Translation - _session.RightController.Transform.Translation).Length();
        // With the controllers more than 0.6 apart, no hit test runs and false is returned without
        // clearing hover.
        if (distance > 0.6)
          return false;

        for (int i = 0; i < 4; i++)
        {
          // Turning by i extra quarter turns brings face i onto the y=_uiSize plane, so one plane
          // test serves every face.
          var matUrot = new Matrix4(new Vector3(0, 0, -1), _uiRotation + System.Math.PI * i / 2);
          var worldFromFace = _session.LeftController.Transform * matUrot;
          // Expresses the right controller's pose in face i's frame.
          var faceFromController = worldFromFace.InverseRigid() * _session.RightController.Transform;

          var pointInFace = faceFromController.MultiplyPoint(OpenVrSession.RelativePointerPosition);
          var pointerDir = faceFromController.MultiplyVector(OpenVrSession.RelativePointerDirection);
          var target = pointInFace + pointerDir * _pointerUiDist;
          // A pointer tip already below the face plane, inside or behind it, cannot hit face i.
          if (pointInFace.y < _uiSize)
            continue;

          var plane = new Plane(-Vector3.YVector, _uiSize);
          Vector3 result;
          if (plane.Intersect(pointInFace, target, out result))
          {
            var worldPos = worldFromFace.MultiplyPoint(result);
            // Scaling by 1/_uiSize maps the face onto -1..1 in x and z.
            result *= 1/_uiSize;

            if (System.Math.Abs(result.x) > 1 || System.Math.Abs(result.z) > 1)
              continue;

            if (mouseDown)
              _ui.SimulateMouseDown(i, 0.5 + result.x / 2, 0.5 + result.z / 2);
            else
              _ui.SimulateMouseOver(i, 0.5 + result.x / 2, 0.5 + result.z / 2);

            if(_laser != null)
              _laser.Delete();
            _laser = Station.ActiveStation.TemporaryGraphics.DrawLine(_session.RightController.Transform.MultiplyPoint(OpenVrSession.RelativePointerPosition),
              worldPos, 1f, System.Drawing.Color.LightBlue);

            // The first face hit wins; later faces are not tested.
            return true;
          }
        }

        // Face index -1 clears the hover state in the UI.
        _ui.SimulateMouseOver(-1, 0, 0);
      }
      else
      {
        var mousePoint = _session.RightController.Transform.MultiplyPoint(OpenVrSession.RelativePointerPosition);
        var tp = UIHitTest(mousePoint);
        if (tp != null)
        {
          if (mouseDown)
            _ui.SimulateMouseDown(tp.Item1, 0.5 + tp.Item2 / 2, 0.5 + tp.Item3 / 2);
          else
            _ui.SimulateMouseOver(tp.Item1, 0.5 + tp.Item2 / 2, 0.5 + tp.Item3 / 2);
          return true;
        }
        else
          _ui.SimulateMouseOver(-1, 0, 0);
      }

      return false;
    }

    /// <summary>
    /// Tests whether a point touches the cube, rather than pointing at it. The point is taken into
    /// cube units, where each face spans -1..1. It counts as a hit only inside a shell 0.9 to 1.5
    /// units out from a face. The result holds the face index, two in-face coordinates with
    /// per-face sign flips, and the outward depth. For example, (0.3, 1.2, -0.5) gives (0, 0.3,
    /// -0.5, 1.2).
    /// </summary>
    private Tuple<int, double, double, double> UIHitTest(Vector3 mousePoint)
    {
      var size = _uiSize;
      var invMat = (_session.LeftController.Transform * _uiMatrix).InverseRigid();
      var modelSpaceMousePoint = invMat.MultiplyPoint(mousePoint) * (1 / size);

      double m = 0.9;
      double M = 1.5;
      if (modelSpaceMousePoint.z > -1 && modelSpaceMousePoint.z < 1)
      {
        if (modelSpaceMousePoint.x > -1 && modelSpaceMousePoint.x < 1)
        {
          if (modelSpaceMousePoint.y > m && modelSpaceMousePoint.y < M)
            return Tuple.Create(0, modelSpaceMousePoint.x, modelSpaceMousePoint.z, modelSpaceMousePoint.y);
          else if (modelSpaceMousePoint.y < -m && modelSpaceMousePoint.y > -M)
            return Tuple.Create(2, -modelSpaceMousePoint.x, modelSpaceMousePoint.z, -modelSpaceMousePoint.y);
        }

        if (modelSpaceMousePoint.y > -1 && modelSpaceMousePoint.y < 1)
        {
          if (modelSpaceMousePoint.x > m && modelSpaceMousePoint.x < M)
            return Tuple.Create(1, -modelSpaceMousePoint.y, modelSpaceMousePoint.z, modelSpaceMousePoint.x);
          else if (modelSpaceMousePoint.x < -m && modelSpaceMousePoint.x > -M)
            return Tuple.Create(3, modelSpaceMousePoint.y, modelSpaceMousePoint.z, -modelSpaceMousePoint.x);
        }
      }

      return null;
    }

    public void AddCommandButton(string text, string commandId)
    {
      var vm = new VrButtonViewModel() { Text = text, Id = commandId };
      ApiCmdButtons.Add(vm);
    }

    public void AddInputModeButton(string text, Type inputModeType)
    {
      // The Id is the type's assembly-qualified name, a string that names the type across
      // assemblies.
      var vm = new VrButtonViewModel() { Text = text, Id = inputModeType.AssemblyQualifiedName };
      ApiModeButtons.Add(vm);
    }
  }
}
