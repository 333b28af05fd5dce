/*
 * Provides the two startup routines for the graphics UI. InitializeFull registers the full set of
 * graphics commands, managers and panes, then sets up VR. InitializeFree registers the smaller
 * set: frame size, names, visibility, the free camera commands, the graphic button manager, and
 * the zone and speed displays.
 */
using RobotStudio.UI.Graphics.VR;


namespace RobotStudio.UI.Graphics
{
	/// <summary>
	/// Summary description for Main.
	/// </summary>
	public class Main
	{
        public static void InitializeFull()
		{
            // add the node handlers
			CreateCommands.Register();
			CopyApplyOrientation.Register();
			SetUCS.Register();					
			SetColor.Register();
			GeometryCommands.Register();
			CollisionSetActive.Register();
			PickingEnabled.Register();
			MeasurementCommands.Register();
            MaterialManager.Init();
			WorkEnvelope.Register();
            CameraCommands.RegisterFull();
            // Constructing LightCommands registers its light commands in its constructor;
            // LightManager is initialized right after.
            LightCommands light = new LightCommands();
            LightManager.Init();
            ClipPlaneCommands.Register();
			AdjustTextures.Register();
			GfxStatistics.Register();
			MarkerPane.Init();
			UCSPane.Init();
			PickPane.Init();

            EditGraphics editGraphics = new EditGraphics();
            PickCommands.Register();
            
			VrSetup.Initialize();
        }

		public static void InitializeFree()
		{
            FrameSize.Register();
            ShowNames.Register();
            Visible.Register();
            CameraCommands.RegisterFree();
            GraphicButtonManager.Initialize();
            ShowZones.Register();
            ShowSpeeds.Register();
		}
	}
}
