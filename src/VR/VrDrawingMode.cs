/*
 * Draws freehand strokes. While the right trigger is held and a point is available, each frame
 * either starts a trace at the pointer tip or extends it in orange. Releasing ends the stroke, so
 * the next press begins a new one. Strokes live in a static list shared by all instances, which
 * lets Clear delete every stroke drawn by any instance.
 */
using RobotStudio.API.Internal;
using System.Collections.Generic;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.Services.Graphics;

namespace RobotStudio.UI.Graphics.VR
{
  class VrDrawingMode : VrInputMode
  {
    static List<TemporaryGraphic> _drawings = new List<TemporaryGraphic>();
    TemporaryGraphic _currentDrawing;

    public static void Clear()
    {
      foreach (var g in _drawings)
        g.Delete();
      _drawings.Clear();
    }

    public override void Activate()
    {

    }

    public override void Deactivate()
    {
      // Forgets the open stroke so reactivation starts a new one; drawn strokes stay.
      _currentDrawing = null;
    }

    public override void Update(VrSession session)
    {
      var point = GetDrawingPoint(session);      
      if (session.RightController.TriggerPressed && point != null)
      {
        if (_currentDrawing == null)
        {
          _currentDrawing = Station.ActiveStation.TemporaryGraphics.DrawTrace(point.Value, 2, 100);
          _drawings.Add(_currentDrawing);
        }
        else
        {
          _currentDrawing.ContinueTrace(point.Value, System.Drawing.Color.Orange, false);
        }
      }
      else
      {
        _currentDrawing = null;
      }
    }

    /// <summary>
    /// Virtual so a derived mode can supply another point or return null to stop drawing. The base
    /// returns the pointer tip in world space and is never null.
    /// </summary>
    public virtual Vector3? GetDrawingPoint(VrSession session)
    {
      return session.RightController.Transform.MultiplyPoint(OpenVrSession.RelativePointerPosition);
    }
  }
}
