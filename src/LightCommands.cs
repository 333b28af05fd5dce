/*
 * Handles the light commands of the graphics view: creating infinite, spot and point lights,
 * resetting lights, saving and editing presets, opening the light properties tool and switching
 * the selected light on or off. The constructor registers every command id. OnExecuteCommand
 * dispatches on the id, and OnUpdateUi sets each command's enabled and checked state. New lights
 * go through AddNewLight, which adds, selects and shows the light. AddNewLight then calls
 * UpdateMaxLights. UpdateMaxLights keeps the number of enabled lights and shadow-casting lights
 * within Light's limits by switching off the last offenders and logging a warning for each, never
 * touching the light it was given.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.UI;
using ABBInternal.GUISupport;
using ABBInternal.StationLogic;

namespace RobotStudio.UI.Graphics
{
	/// <summary>
	/// Lights suport
	/// </summary>
	class LightCommands : CommandHandlerBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public LightCommands()
		{
			Register("CreateInfiniteLight");
			Register("CreateSpotLight");
			Register("CreatePointLight");
			Register("ResetLights");
            Register("SaveLightPreset");
            Register("EditLightPresets");

            // LightProperties is registered as a tool command in both the object browser and
            // graphics browser hosts, then as an ordinary command below.
            ToolControlManager.RegisterToolCommand("LightProperties", ToolControlManager.FindToolHost("ObjectBrowser"));
            ToolControlManager.RegisterToolCommand("LightProperties", ToolControlManager.FindToolHost("GraphicsBrowser"));
            Register("LightProperties");
			Register("LightEnabled");
		}

		public override void OnExecuteCommand(ABB.Robotics.RobotStudio.Environment.ExecuteCommandEventArgs e)
		{
            Station stn = Station.ActiveStation;
            // light is null when SingleSelectedObject is not a Light; of the execute cases only
            // LightEnabled reads it.
            Light light = Selection.SelectedObjects.SingleSelectedObject as Light;

			switch (e.Id)
			{
				case "CreateInfiniteLight":
                    Light infinite = Light.CreateInfiniteLight(new ABB.Robotics.Math.Vector3(-1, -1, -3));
                    infinite.Name = NamingManager.GetUniqueNameFromBaseName(GraphicCommandsResource.InfiniteLight, typeof(Light), stn);
                    // Shadows start on only while fewer than Light.MaxShadowCount enabled lights
                    // cast them; the new light is not yet in stn.Lights, so it is not counted.
                    infinite.CastShadows = (Enumerable.Count<Light>(stn.Lights, delegate(Light l) { return l.Enabled && l.CastShadows; }) < Light.MaxShadowCount );
                    AddNewLight(stn, infinite);
                    break;
				case "CreateSpotLight":
                    Light spot = Light.CreateSpotLight(new ABB.Robotics.Math.Vector3(1, 1, 3), new ABB.Robotics.Math.Vector3(-1, -1, -3));
                    spot.Name = NamingManager.GetUniqueNameFromBaseName(GraphicCommandsResource.Spotlight, typeof(Light), stn);
                    spot.CastShadows = (Enumerable.Count<Light>(stn.Lights, delegate(Light l) { return l.Enabled && l.CastShadows; }) < Light.MaxShadowCount);
                    AddNewLight(stn, spot);
                    break;
				case "CreatePointLight":
				{
                    // Unlike the other two types, CastShadows is not set here, so the point light
                    // keeps what CreatePointLight gives it, and UpdateMaxLights trims shadows
                    // afterwards.
                    Light point = Light.CreatePointLight(new ABB.Robotics.Math.Vector3(1, 1, 3));
                    point.Name = NamingManager.GetUniqueNameFromBaseName(GraphicCommandsResource.PointLight, typeof(Light), stn);
                    AddNewLight(stn, point);
					break;
				}
				case "ResetLights":
                    stn.Lights.ResetLights();
					break;
				case "LightProperties":
					ToolControlManager.ShowTool(typeof(EditLight), "LightProperties");
					break;
				case "LightEnabled":
					if (light != null)
					{
						// Turning a light on can exceed the limits, so UpdateMaxLights runs with
						// this light protected and other lights are switched off instead; turning
						// it off needs no check.
						light.Enabled = !light.Enabled;
						if (light.Enabled)
							UpdateMaxLights(stn, light);
					}
					break;
                case "SaveLightPreset":
                    LightManager.SavePreset();
                    break;
                case "EditLightPresets":
                    LightManager.EditPresets();
                    break;
			}
		}

		/// <summary>
		/// Adds a freshly created light to the station, makes it the only selection and opens its
		/// properties tool before enforcing the limits.
		/// </summary>
		private void AddNewLight(Station stn, Light light)
		{
            // Counted before Add, so with MaxLightCount lights already enabled the new light is
            // added switched off and stays so.
            light.Enabled = (Enumerable.Count<Light>(stn.Lights, delegate(Light l) { return l.Enabled; }) < Light.MaxLightCount);
            stn.Lights.Add(light);
			Selection.SelectedObjects.Clear();
			Selection.SelectedObjects.Add(light);
			ToolControlManager.ShowTool(typeof(EditLight), "LightProperties");
            // The new light is passed as dontDisable, so if shadows now exceed the limit, an older
            // light loses its shadows rather than the new one.
            UpdateMaxLights(stn, light);
		}

        /// <summary>
        /// Runs two loops, first for enabled lights, then for shadow-casting lights, each removing
        /// one offender per pass until the count is within the limit.
        /// </summary>
        internal static void UpdateMaxLights(Station stn, Light dontDisable)
        {
            while (Enumerable.Count<Light>(stn.Lights, delegate(Light l) { return l.Enabled; }) > Light.MaxLightCount)
            {
                // Picks the enabled light nearest the end of stn.Lights other than dontDisable;
                // e.g. if the limit is 8 and 10 are enabled, the last two eligible lights are
                // switched off, one per pass, each logged.
                Light l = Enumerable.LastOrDefault<Light>(stn.Lights, delegate(Light l2) { return l2.Enabled && l2 != dontDisable; });
                // A null result means only dontDisable is left to switch off, so the loop breaks
                // rather than spinning forever.
                if (l != null)
                {
                    l.Enabled = false;
                    Logger.AddMessage(new LogMessage(string.Format(GraphicCommandsResource.MsgMaxLights, Light.MaxLightCount, l), LogMessageSeverity.Warning));
                }
                else
                    break;
            }

            // Lights switched off by the first loop are no longer counted here, since only enabled
            // lights with shadows count.
            while (Enumerable.Count<Light>(stn.Lights, delegate(Light l) { return l.Enabled && l.CastShadows; }) > Light.MaxShadowCount)
            {
                Light l = Enumerable.LastOrDefault<Light>(stn.Lights, delegate(Light l2) { return l2.Enabled && l2.CastShadows && l2 != dontDisable; });
                if (l != null)
                {
                    l.CastShadows = false;
                    Logger.AddMessage(new LogMessage(string.Format(GraphicCommandsResource.MsgMaxShadows, Light.MaxShadowCount, l), LogMessageSeverity.Warning));
                }
                else
                    break;
            }
        }

		/// <summary>
		/// Update UI
		/// </summary>
		public override void OnUpdateUi(string id, ABB.Robotics.RobotStudio.Environment.UpdateCommandUIEventArgs e)
		{
            Station stn = Station.ActiveStation;
            Light light = Selection.SelectedObjects.SingleSelectedObject as Light;
            GraphicControl gc = GraphicControl.ActiveGraphicControl;
			switch( id )
			{
				case "CreateInfiniteLight":
				case "CreateSpotLight":
				case "CreatePointLight":
				case "ResetLights":
				case "SaveLightPreset":
				case "EditLightPresets":
                    // Creation, reset and preset commands need an active station and an active
                    // graphic control with AdvancedLighting on.
                    e.Enabled = (stn != null && gc != null && gc.AdvancedLighting);
					break;
				case "LightProperties":
					e.Enabled = (light != null);
					break;					
				case "LightEnabled":
					e.Enabled = (light != null);
					// The check mark mirrors the selected light's Enabled state, and is cleared
					// when no light is selected.
					e.Checked = (light != null && light.Enabled);
					break;
			}
		}
	}
}
