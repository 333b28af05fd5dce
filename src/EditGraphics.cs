/*
 * Handles the commands behind the graphics ribbon and menus. It shows and hides the Graphics
 * contextual tab, toggles display options on the active graphic control, picks the background
 * colour and opens the options pages. It also switches stereo and VR viewing. The constructor
 * registers the command IDs that the three switches below handle. OnExecuteCommand carries out
 * each command, OnUpdateUi sets its enabled and checked state, and OnTrack gives a disabled reason
 * for three of them. Stereo changes go through SetStereoMode, which saves the camera in two fields
 * when a stereo mode is entered and writes it back when stereo is turned off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABBInternal.GUISupport;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.Math;
using System.Linq;
using RobotStudio.API.Internal;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;

namespace RobotStudio.UI.Graphics
{
  /// <summary>
  /// Class for edit graphics commands.
  /// </summary>
  internal class EditGraphics : CommandHandlerBase
  {
    /// <summary>
    /// Contextual tab group looked up by the selection type "Graphics"; the EditGraphics command
    /// adds it to the visible tabs and CloseGraphics removes it.
    /// </summary>
    private readonly RibbonContextTabGroup _gfxTabGroup;
    /// <summary>
    /// Camera saved by SetStereoMode on each call with a non-Off mode, so it holds the camera from
    /// the most recent such call; it is written back to the control when the mode is set to Off.
    /// </summary>
    private Vector3 _stereoRestoreLookAt;
    private Vector3 _stereoRestoreLookFrom;
    /// <summary>
    /// Constructor
    /// </summary>
    public EditGraphics()
    {
      _gfxTabGroup = RibbonContextTabGroup.FromSelectionType("Graphics");
      // Each registered ID must match a case label in OnExecuteCommand and OnUpdateUi, or the
      // command gets no action or state.
      this.Register("EditGraphics");
      this.Register("CloseGraphics");
      this.Register("ViewAdvancedLighting");
      this.Register("ViewShowFloor");
      this.Register("ViewShowUCS");
      this.Register("ViewShowUCSFrame");
      this.Register("ViewShowCsys");
      this.Register("ViewShowButtons");
      this.Register("ViewBackgroundColor");
      this.Register("ViewResetFloorSize");
      this.Register("ViewGraphicOptions");
      this.Register("StereoModeOff");
      this.Register("StereoModeVR");
      this.Register("StereoModeOculusRift");
      this.Register("StereoModeOpenVR");
      this.Register("StereoSettings");
      this.Register("ViewAutoTransparency");
      // Side-by-side stereo is only registered on a build tagged "Developer"; on other builds its
      // entry is taken out of the stereo popup menu if that menu exists.
      if (ApiConfiguration.BuildTag == "Developer")
      {
        this.Register("StereoModeSideBySide");
      }
      else
      {
        var menu = CommandBarPopup.FromID("MenuStereoMode");
        if (menu != null)
        menu.Controls.Remove("StereoModeSideBySide");
      }
    }

    /// <summary>
    /// Called when execute event occurs.
    /// </summary>
    /// <param name="e">Event arguments</param>
    public override async void OnExecuteCommand(ExecuteCommandEventArgs e)
    {
      // Null when no graphics view is active, so most cases below check it and do nothing in that
      // case.
      GraphicControl gc = GraphicControl.ActiveGraphicControl;
      switch (e.Id)
      {
        case "EditGraphics":
          // The Contains check keeps the group from being added a second time when the command is
          // run again.
          if (!UIEnvironment.VisibleRibbonContextualTabs.Contains(_gfxTabGroup))
            UIEnvironment.VisibleRibbonContextualTabs.Add(_gfxTabGroup);
          // Brings the group's first tab to the front, whether the group was just added or was
          // already visible.
          UIEnvironment.ActiveRibbonTab = _gfxTabGroup.RibbonTabs[0];
          break;
        case "CloseGraphics":
          // Closing when the tab group is not shown does nothing.
          if (!UIEnvironment.VisibleRibbonContextualTabs.Contains(_gfxTabGroup))
            break;
          UIEnvironment.VisibleRibbonContextualTabs.Remove(_gfxTabGroup);
          break;
        case "ViewAdvancedLighting":
          if (gc == null)
            break;
          // Each view option command flips the current value, so running it twice restores the
          // first state.
          gc.AdvancedLighting = !gc.AdvancedLighting;
          break;
        case "ViewShowFloor":
          if (gc == null)
            break;
          gc.ShowFloor = !gc.ShowFloor;
          break;
        case "ViewShowUCS":
          if (gc == null)
            break;
          gc.ShowUCSGrid = !gc.ShowUCSGrid;
          break;
        case "ViewShowUCSFrame":
          if (gc == null)
            break;
          gc.ShowUCSFrame = !gc.ShowUCSFrame;
          break;
        case "ViewShowCsys":
          if (gc == null)
            break;
          gc.ShowCoordinateSystem = !gc.ShowCoordinateSystem;
          break;
        case "ViewShowButtons":
          if (gc == null)
            break;
          gc.ShowButtons = !gc.ShowButtons;
          break;
        case "ViewBackgroundColor":
          // The using block disposes the dialog, including when the break inside it leaves the
          // switch. Custom colours are saved only after OK, so a cancelled dialog leaves both the
          // stored custom colours and the background unchanged.
          using (ColorDialog colorDialog = new ColorDialog())
          {
            colorDialog.LoadCustomColors();
            if (colorDialog.ShowDialog(UIEnvironment.MainWindow) != DialogResult.OK)
              break;
            colorDialog.SaveCustomColors();
            gc.BackColor = colorDialog.Color;
          }
          break;
        case "ViewResetFloorSize":
          if (gc == null)
            break;
          // Resets the floor to a 2 by 2 rectangle with its corner at (-1, -1), so it spans -1 to
          // 1 on both axes around the origin.
          gc.FloorSize = new RectangleF(-1f, -1f, 2f, 2f);
          break;
        case "ViewGraphicOptions":
          UIEnvironment.ApplicationMenu.LaunchOptionsPage("GraphicAppearance");
          break;
        case "StereoModeOff":
          if(gc == null)
            break;
          SetStereoMode(gc, GraphicStereoMode.Off);
          break;
        case "StereoModeVR":
          if (gc == null)
            break;
          // Works as a toggle: any active stereo mode, side-by-side included, is turned off.
          // Otherwise Oculus Rift is preferred over OpenVR, and if neither is available nothing
          // happens.
          if (gc.StereoMode != GraphicStereoMode.Off)
          {
            SetStereoMode(gc, GraphicStereoMode.Off);
          }
          else if (GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OculusRift))
          {
            SetStereoMode(gc, GraphicStereoMode.OculusRift);
          }
          else if (GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OpenVR))
          {
            //starting OpenVR may not immediately stop compositor rendering from another program
            await Task.Delay(200);
            SetStereoMode(gc, GraphicStereoMode.OpenVR);
          }
          break;
        case "StereoModeOculusRift":
          if (gc == null)
            break;
          // These three commands toggle between their own mode and Off. Picking one while another
          // stereo mode is active switches straight to it.
          SetStereoMode(gc, gc.StereoMode == GraphicStereoMode.OculusRift ? GraphicStereoMode.Off : GraphicStereoMode.OculusRift);
          break;
        case "StereoModeSideBySide":
          if (gc == null)
            break;
          SetStereoMode(gc, gc.StereoMode == GraphicStereoMode.SideBySide ? GraphicStereoMode.Off : GraphicStereoMode.SideBySide);
          break;
        case "StereoModeOpenVR":
          if (gc == null)
            break;
          SetStereoMode(gc, gc.StereoMode == GraphicStereoMode.OpenVR ? GraphicStereoMode.Off : GraphicStereoMode.OpenVR);
          break;
        case "StereoSettings":
          UIEnvironment.ApplicationMenu.LaunchOptionsPage("Stereo");
          break;
        case "ViewAutoTransparency":
          if (gc != null)
           gc.AutoTransparency = !gc.AutoTransparency;
          break;
      }
    }

    /// <summary>
    /// Called to update UI
    /// </summary>
    /// <param name="id">Command id</param>
    /// <param name="args">Update command UI event arguments</param>
    public override void OnUpdateUi(string id, UpdateCommandUIEventArgs args)
    {
      // Read on every update call, so the state follows whichever view is active at that moment.
      GraphicControl activeGraphicControl = GraphicControl.ActiveGraphicControl;

      switch (id)
      {
        case "EditGraphics":
          // Graphics editing is enabled only when the active project is a Station.
          args.Enabled = Project.ActiveProject is Station;
          break;
        case "CloseGraphics":
          args.Enabled = true;
          break;
        case "ViewAdvancedLighting":
          // Advanced lighting can only be changed when the hardware supports it and stereo is off.
          // The checked state also requires support, so an unsupported control shows as unchecked
          // even if its property is true.
          args.Enabled = (activeGraphicControl != null) && GraphicControl.Capabilities.SupportsAdvancedLighting && activeGraphicControl.StereoMode == GraphicStereoMode.Off;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.AdvancedLighting && GraphicControl.Capabilities.SupportsAdvancedLighting;
          break;
        case "ViewShowFloor":
          args.Enabled = activeGraphicControl != null;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.ShowFloor;
          break;
        case "ViewShowUCS":
          args.Enabled = activeGraphicControl != null;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.ShowUCSGrid;
          break;
        case "ViewShowUCSFrame":
          args.Enabled = activeGraphicControl != null;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.ShowUCSFrame;
          break;
        case "ViewShowCsys":
          args.Enabled = activeGraphicControl != null;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.ShowCoordinateSystem;
          break;
        case "ViewShowButtons":
          args.Enabled = activeGraphicControl != null;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.ShowButtons;
          break;
        case "ViewBackgroundColor":
          args.Enabled = activeGraphicControl != null;
          break;
        case "ViewResetFloorSize":
          args.Enabled = activeGraphicControl != null;
          break;
        case "ViewGraphicOptions":
          args.Enabled = true;
          break;
        case "StereoModeOff":
          args.Enabled = activeGraphicControl != null;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.StereoMode == GraphicStereoMode.Off;
          break;
        case "StereoModeVR":
          // Enabled if either headset mode is available, and checked for either headset mode but
          // not for side-by-side, which matches the choices the execute case makes.
          args.Enabled = activeGraphicControl != null &&
                        (GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OculusRift) || GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OpenVR));
          args.Checked = (activeGraphicControl != null) && (activeGraphicControl.StereoMode == GraphicStereoMode.OculusRift || activeGraphicControl.StereoMode == GraphicStereoMode.OpenVR);
          break;
        case "StereoModeOculusRift":
          args.Enabled = activeGraphicControl != null && GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OculusRift);
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.StereoMode == GraphicStereoMode.OculusRift;
          break;
        case "StereoModeSideBySide":
          args.Enabled = activeGraphicControl != null && GraphicControl.IsStereoModeAvailable(GraphicStereoMode.SideBySide);
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.StereoMode == GraphicStereoMode.SideBySide;
          break;
        case "StereoModeOpenVR":
          // OpenVR availability is queried through ApiServices.Graphics, unlike the other stereo
          // cases, which ask GraphicControl.
          args.Enabled = activeGraphicControl != null && ApiServices.Graphics.IsStereoModeAvailable(GraphicStereoMode.OpenVR);
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.StereoMode == GraphicStereoMode.OpenVR;
          break;
        case "StereoSettings":
          args.Enabled = true;
          break;
        case "ViewAutoTransparency":
          args.Enabled = activeGraphicControl != null;
          args.Checked = (activeGraphicControl != null) && activeGraphicControl.AutoTransparency;
          break;
      }
    }

    /// <summary>
    /// Supplies the text shown for why a command is disabled, only for advanced lighting and the
    /// two headset commands when their feature is unavailable. Other IDs leave args untouched.
    /// </summary>
    public override void OnTrack(string id, TrackCommandBarControlEventArgs args)
    {
      switch(id)
      {
        case "ViewAdvancedLighting":
          if (!GraphicControl.Capabilities.SupportsAdvancedLighting)
          {
            args.DisabledReason = GraphicCommandsResource.GfxNotSupported;
          }
          break;
        case "StereoModeVR":
          if (!GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OculusRift) && !GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OpenVR))
          {
            args.DisabledReason = GraphicCommandsResource.HeadsetNotAvailable;
          }
          break;
        case "StereoModeOculusRift":
          if (!GraphicControl.IsStereoModeAvailable(GraphicStereoMode.OculusRift))
          {
            args.DisabledReason = GraphicCommandsResource.HeadsetNotAvailable;
          }
          break;
      }
    }

    /// <summary>
    /// Set stereo mode to graphic control
    /// </summary>
    /// <param name="gc">Graphic control</param>
    /// <param name="mode">Stereo mode</param>
    public void SetStereoMode(GraphicControl gc, GraphicStereoMode mode)
    {
      // Turning off when already off returns early. Without this the camera would jump to the
      // saved position from a session that already ended, or to whatever the fields held.
      if (gc == null || (mode == GraphicStereoMode.Off && gc.StereoMode == GraphicStereoMode.Off))
        return;
      // The camera is restored before the view leaves stereo, and it is saved before any stereo
      // case moves it.
      if (mode == GraphicStereoMode.Off)
      {
        gc.LookFrom = _stereoRestoreLookFrom;
        gc.LookAt = _stereoRestoreLookAt;
      }
      else
      {
        _stereoRestoreLookAt = gc.LookAt;
        _stereoRestoreLookFrom = gc.LookFrom;
      }
      switch (mode)
      {
        case GraphicStereoMode.Off:
          gc.GetView().StereoMode = GraphicStereoMode.Off;
          break;

        case GraphicStereoMode.OculusRift:
          gc.GetView().StereoMode = GraphicStereoMode.OculusRift;
          // Keeps the eye's x and y and sets its height z to 1.6. For example, LookFrom (2, 3, 5)
          // becomes (2, 3, 1.6); LookAt is not changed.
          Vector3 diff = gc.LookFrom;
          diff.z = 1.6;
          gc.LookFrom = diff;
          break;

        case GraphicStereoMode.OpenVR:
          Station activeStation = Station.ActiveStation;
          // Uses the first frame named "VR" in the active station. With no active station the
          // null-conditional gives a null frame, which leads to the fallback camera.
          Frame frame = activeStation?.Frames.FirstOrDefault<Frame>((Frame f) => f.Name == "VR");
          if (frame != null)
          {
            // Puts the eye at the frame's x and y on z = 0 and looks one unit along the frame's X
            // axis. For example, a frame at (4, 2) with X axis (0, 1, 0) gives LookFrom (4, 2, 0)
            // and LookAt (4, 3, 0).
            gc.LookFrom = new Vector3(frame.Transform.X, frame.Transform.Y, 0.0);
            gc.LookAt = gc.LookFrom + frame.Transform.Matrix.GetAxisVector(Axis.X);
          }
          else
          {
            // Without a VR frame the eye is placed at the origin, looking along +X.
            gc.LookAt = new Vector3(1.0, 0.0, 0.0);
            gc.LookFrom = new Vector3(0.0, 0.0, 0.0);
          }

          // Here the camera is placed before the view mode changes, while the Oculus Rift case
          // switches the mode first and then moves the eye.
          gc.GetView().StereoMode = GraphicStereoMode.OpenVR;
          break;

        case GraphicStereoMode.SideBySide:
          gc.GetView().StereoMode = GraphicStereoMode.SideBySide;
          break;
        
        default:
          // Any other GraphicStereoMode value throws. By this point the camera has already been
          // saved, because that step runs before the switch.
          throw new ArgumentOutOfRangeException(nameof(mode));
      }
    }
  }
}
