/*
 * Runs interactive measurements in the active graphic view as a static state machine fed by pick
 * events. A toolbar command sets mode, and Init posts a prompt and shows the ruler cursor. Each
 * pick then stores a point or object in the shared fields, draws markers and advances pick. On the
 * final pick, the handler draws the result, logs it and calls Init to start the next measurement
 * in the same mode. Reset deletes the prompt and the current graphics, while sticky mode moves
 * finished results into a separate list so they stay visible.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Services;
using ABBInternal.GUISupport;
using StationLogic;
using RobStudioKinematics = RobotStudio.Services.Kinematics;

namespace RobotStudio.UI.Graphics
{
	public class MeasurementCommands
	{
		/// <summary>
		/// The command ID of the active measurement, or "" when none is active. MeasureSticky is
		/// never stored here.
		/// </summary>
		private static string mode = "";
		/// <summary>
		/// The number of picks accepted in the current measurement. It is also the next free index
		/// in points.
		/// </summary>
		private static int pick = 0;
		/// <summary>
		/// Graphics drawn by the current or most recent measurement. Reset deletes them, and Init
		/// moves them to stickyGfx when Sticky is on.
		/// </summary>
		private static ArrayList tempGfx = new ArrayList();
		/// <summary>
		/// Finished measurement graphics kept while Sticky is on. They are deleted only when Sticky
		/// is switched off.
		/// </summary>
		private static ArrayList stickyGfx = new ArrayList();
		private static Vector3[] points = new Vector3[3];
		/// <summary>
		/// The prompt message currently shown in the log. It is removed each time the next prompt
		/// replaces it.
		/// </summary>
		private static LogMessage curmsg = null;
		/// <summary>
		/// The first picked object in object-to-object mode; null until that pick.
		/// </summary>
		private static ProjectObject obj1 = null;
		private static Cursor m_Ruler;
		/// <summary>
		/// The graphic control whose cursor and temporary graphics are used. It is updated when the
		/// active control changes.
		/// </summary>
		private static GraphicControl m_ActiveGC = null;
		
		internal static void Register()
		{
			m_Ruler = Win32.LoadCursor("Ruler.cur");

			CommandBarButton.FromID("MeasurePointToPoint").UpdateCommandUI +=new UpdateCommandUIEventHandler(UpdateCommandUI) ;
			CommandBarButton.FromID("MeasurePointToPoint").ExecuteCommand +=new ExecuteCommandEventHandler(ExecuteCommand) ;
			CommandBarButton.FromID("MeasureObjectToObject").UpdateCommandUI +=new UpdateCommandUIEventHandler(UpdateCommandUI) ;
			CommandBarButton.FromID("MeasureObjectToObject").ExecuteCommand +=new ExecuteCommandEventHandler(ExecuteCommand) ;
			CommandBarButton.FromID("MeasureAngle").UpdateCommandUI +=new UpdateCommandUIEventHandler(UpdateCommandUI) ;;
			CommandBarButton.FromID("MeasureAngle").ExecuteCommand +=new ExecuteCommandEventHandler(ExecuteCommand) ;;
			CommandBarButton.FromID("MeasureCircle").UpdateCommandUI +=new UpdateCommandUIEventHandler(UpdateCommandUI) ;
			CommandBarButton.FromID("MeasureCircle").ExecuteCommand +=new ExecuteCommandEventHandler(ExecuteCommand) ;
			CommandBarButton.FromID("MeasureSticky").UpdateCommandUI +=new UpdateCommandUIEventHandler(UpdateCommandUI) ;
			CommandBarButton.FromID("MeasureSticky").ExecuteCommand +=new ExecuteCommandEventHandler(ExecuteCommand) ;
            
			GraphicPicker.GraphicPick += new GraphicPickEventHandler(GraphicPicker_GraphicPick);
			m_ActiveGC = GraphicControl.ActiveGraphicControl;
			GraphicControl.ActiveGraphicControlChanged += new EventHandler(GraphicControl_ActiveGraphicControlChanged);
			Project.ActiveProjectChanged += new EventHandler(Project_ActiveProjectChanged);
		}
		
		public static string CurrentMode {
			get {
				return MeasurementCommands.mode;
			}
		}

		public static bool Sticky
		{
			get;private set;
		}

		public MeasurementCommands()
		{
		}

		private static void UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			e.Enabled = Project.ActiveProject is Station;
			if(e.Id.Equals("MeasureSticky"))
				e.Checked = Sticky;
			else
				e.Checked = CurrentMode.Equals(e.Id);
		}

		/// <summary>
		/// Clicking the active mode's button turns measuring off, and clicking another mode
		/// switches to it. In both cases Reset runs before Init, so tempGfx is already empty and
		/// nothing moves into stickyGfx.
		/// </summary>
		private static void ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			if(e.Id.Equals("MeasureSticky"))
			{
				Sticky = !Sticky;
				if(!Sticky)
				{
					foreach(TemporaryGraphic g in stickyGfx)
					{
						g.Delete();
					}
					stickyGfx.Clear();
				}
			}
			else
			{
				if(CurrentMode.Equals(e.Id))
				{
					mode = "";
				}
				else
				{
					mode = e.Id;
				}
				Reset(true);
				Init();
			}
		}
		
		/// <summary>
		/// The pick handler passes false here, so the ruler cursor stays while an old result is
		/// cleared at the start of a new measurement.
		/// </summary>
		private static void Reset(bool bResetCursor)
		{
			pick = 0;
			obj1 = null;
			if(curmsg != null)
			{
				Logger.RemoveMessage(curmsg);	
				curmsg = null;
			}
			foreach(TemporaryGraphic tg in tempGfx)
				tg.Delete();
			tempGfx.Clear();
			if(bResetCursor && m_ActiveGC!=null)
				m_ActiveGC.Cursor = Cursors.Default;
		}

		
		/// <summary>
		/// Completed results are kept only when Init is called right after a measurement finishes.
		/// At that point tempGfx still holds the result, which goes to stickyGfx if Sticky is on;
		/// otherwise it stays until the next first pick resets it.
		/// </summary>
		private static void Init()
		{
			if(Sticky)
			{
				stickyGfx.AddRange(tempGfx);
				tempGfx.Clear();
			}
			
			pick = 0;
			obj1 = null;
			curmsg = null;

			switch(mode)
			{
				case "MeasurePointToPoint":
					curmsg = new LogMessage(GraphicCommandsResource.MEASURE_FIRST_POINT);
					break;
				case "MeasureAngle":
					curmsg = new LogMessage(GraphicCommandsResource.MEASURE_FIRST_POINT);
					break;
				case "MeasureCircle":
					curmsg = new LogMessage(GraphicCommandsResource.MEASURE_FIRST_POINT);
					break;
				case "MeasureObjectToObject":
					curmsg = new LogMessage(GraphicCommandsResource.MEASURE_FIRST_OBJECT);
					break;
			}
			
			// Only the four measuring modes set a prompt, so the ruler cursor appears only when a
			// mode is active.
			if(curmsg != null)
			{
				Logger.AddMessage(curmsg);
				if(m_ActiveGC!=null)
					m_ActiveGC.Cursor = m_Ruler;
			}
		}

		private static string FormatPoint(Vector3 p)
		{
			// Converts the world point into the station's user coordinate system by applying the
			// inverse of that system's global matrix.
			Matrix4 posMx = Station.ActiveStation.UCS.GlobalMatrix.Inverse();
			Vector3 inPosXcs = posMx.MultiplyPoint(p);
			MeasuringUnit mu = Quantity.Length.ActiveMeasuringUnit;
			return string.Format("[{0} {1} {2}]",mu.ConvertFromSIToDisplayString(inPosXcs.x),
				mu.ConvertFromSIToDisplayString(inPosXcs.y),
				mu.ConvertFromSIToDisplayString(inPosXcs.z));
		}

		private static string FormatDistance(Vector3 v,bool forGfx)
		{
			MeasuringUnit mu = Quantity.Length.ActiveMeasuringUnit;
			Matrix4 posMx = Station.ActiveStation.UCS.GlobalMatrix.Inverse();
			// MultiplyVector applies no translation, so only the components change frame. The
			// displayed length is taken from v itself.
			Vector3 inPosXcs = posMx.MultiplyVector(v);
			// The graphic label drops the distance caption and puts the coordinate components on a
			// second line. The log line keeps everything on one line, led by the caption.
			return string.Format(forGfx?"{1}{2}"+Environment.NewLine+"[{3} {4} {5}]":"{0} {1}{2} [{3} {4} {5}]",
				GraphicCommandsResource.MEASURE_DISTANCE,
				mu.ConvertFromSIToDisplayString(v.Length()),
				mu.DisplayName,
				mu.ConvertFromSIToDisplayString(inPosXcs.x),
				mu.ConvertFromSIToDisplayString(inPosXcs.y),
				mu.ConvertFromSIToDisplayString(inPosXcs.z));
		}
		
		/// <summary>
		/// Unnamed faces and bodies are labelled through their owner's name. Other unnamed objects
		/// give an empty string.
		/// </summary>
		private static string FormatObject(ProjectObject obj)
		{
			if(obj.Name.Length > 0)
				return obj.Name;
			if(obj is Face)
				return GraphicCommandsResource.MEASURE_FACE_OF + ((Face)obj).Body.Parent.Name;
			if(obj is Body)
				return GraphicCommandsResource.MEASURE_BODY_OF + obj.Parent.Name;
			
			return "";
		}
		
		private static void GraphicPicker_GraphicPick(object sender, GraphicPickEventArgs e)
		{
			// A first pick clears the previous result and prompt, so a non-sticky result stays on
			// screen until the next measurement begins.
			if(pick == 0)
				Reset(false);
			if(m_ActiveGC == null)
				return;

			TemporaryGraphicCollection gc = m_ActiveGC.TemporaryGraphics;
			MeasuringUnit mu = Quantity.Length.ActiveMeasuringUnit;
			MeasuringUnit ma = Quantity.Angle.ActiveMeasuringUnit;

			if(mode == "MeasureObjectToObject")
			{
				// Picks of other types are ignored, as is a second pick of the first object, so
				// the prompt stays as it is.
				if((e.PickedObject is GraphicComponent || e.PickedObject is Body || e.PickedObject is Face ||
					e.PickedObject is Frame || e.PickedObject is RsTarget || e.PickedObject is RsWorkObject
					|| e.PickedObject is RsToolData)
					&& (obj1 == null || e.PickedObject != obj1))
				{
					Logger.RemoveMessage(curmsg);	
					if(obj1 == null)
					{
						obj1 = e.PickedObject;
						// Frames, targets, work objects and tool data are measured from the picked
						// position rather than from their geometry, so that position is kept.
						if(obj1 is Frame || obj1 is RsTarget || obj1 is RsWorkObject || obj1 is RsToolData)
							points[0] = e.PickedPosition;
						Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_FIRST_OBJECT + FormatObject(obj1)));
						curmsg = new LogMessage(GraphicCommandsResource.MEASURE_SECOND_OBJECT);
						Logger.AddMessage(curmsg);
						pick++;
					}
					else
					{
						ProjectObject obj2 = e.PickedObject;
						Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_SECOND_OBJECT + FormatObject(obj2)));
						Vector3 pt1 = new Vector3();
						Vector3 pt2 = new Vector3();
						bool specialpath1 = true;
						bool specialpath2 = true;
						if(obj1 is Frame || obj1 is RsTarget || obj1 is RsWorkObject || obj1 is RsToolData)
							pt1 = points[0];
						else
							specialpath1 = false;
						if(obj2 is Frame || obj2 is RsTarget || obj2 is RsWorkObject || obj2 is RsToolData)
							pt2 = e.PickedPosition;
						else
							specialpath2 = false;
						try
						{
							double dist;
							// Two point-like picks give a straight line. One point-like pick is
							// projected onto the other object. Two shape objects use the collision
							// detector's minimum distance, which also fills in the nearest points.
							if(specialpath1 && specialpath2)
								dist = (pt2-pt1).Length();
							else if(specialpath1 && !specialpath2)
								dist = PointGraphicDistance(pt1,obj2,out pt2);
							else if(!specialpath1 && specialpath2)
								dist = PointGraphicDistance(pt2,obj1,out pt1);
							else
								dist = CollisionDetector.MinimumDistance(obj1,obj2,ref pt1,ref pt2);
							// PointGraphicDistance returns -1 when it cannot project, which is
							// logged as a failure. Zero means the objects touch or overlap.
							if(dist > 0.0)
							{
								AddGfx(gc.DrawLine(pt1,pt2,2.0,Color.LightYellow),false);
								AddGfx(gc.DrawText((pt1 + pt2)*0.5,FormatDistance(pt2 - pt1,true)),true);
								Logger.AddMessage(new LogMessage(FormatDistance(pt2 - pt1,false)));
								Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_POINT_1+FormatPoint(pt1)));
								Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_POINT_2+FormatPoint(pt2)));
							}
							else if(dist < 0.0)
								Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_FAILED));
							else
								Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_OBJECTS_INTERSECT));
						}
						catch(Exception ex)
						{
							Logger.AddMessage(new ExceptionLogMessage(GraphicCommandsResource.MEASURE_FAILED,ex));
						}
						// Object-to-object mode stays active for the next pair. A pick rejected by
						// the type check never reaches here.
						Init();
					}
					
				}
			}
			else if(mode != "")
			{
				//Don't process the same pick twice
				for(int i=0;i<pick;i++)
				{
					if(e.PickedPosition.Distance(points[i]) == 0)
						return;
				}
				// Each mode calls Init on its last pick, which resets pick to 0, so the index
				// stays within the three slots.
				points[pick] = e.PickedPosition;
				AddGfx(gc.DrawMarker(e.PickedPosition,25.0,2.0,true,Color.Yellow),false);
				pick++;
				Logger.RemoveMessage(curmsg);	
				
				if(pick == 1)
				{
					Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_FIRST_POINT+FormatPoint(points[0])));
					curmsg = new LogMessage(GraphicCommandsResource.MEASURE_SECOND_POINT);
					Logger.AddMessage(curmsg);
				}
				else if(pick == 2)
				{
					Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_SECOND_POINT+FormatPoint(points[1])));

				}
				else if(pick == 3)
				{
					Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_THIRD_POINT+FormatPoint(points[2])));
				}

				switch(mode)
				{
					case "MeasurePointToPoint":							
						if(pick==2)
						{
							AddGfx(gc.DrawLine(points[0],points[1],2.0,Color.LightYellow),false);
							AddGfx(gc.DrawText((points[0]+points[1])*0.5,FormatDistance(points[1]-points[0],true)),true);
							Logger.AddMessage(new LogMessage(FormatDistance(points[1]-points[0],false)));
							Init();
						}
						break;
					case "MeasureAngle":
						if(pick==2)
						{
							AddGfx(gc.DrawLine(points[0],points[1],2.0,Color.LightYellow),false);
							curmsg = new LogMessage(GraphicCommandsResource.MEASURE_THIRD_POINT);
							Logger.AddMessage(curmsg);
						}
						else if(pick==3)
						{
							AddGfx(gc.DrawLine(points[0],points[2],2.0,Color.LightYellow),false);
							Vector3 v1 = points[1] - points[0];
							Vector3 v2 = points[2] - points[0];
							double ang = v1.Angle(v2);
							// A zero angle means the points are collinear, so the cross product
							// would be zero and could not be normalized. In that case only the
							// label is drawn. Example: points (0,0,0), (1,0,0), (0,2,0) give
							// x=(1,0,0), n=(0,0,1), y=(0,1,0), an arc of radius 1 and a right
							// angle.
							if(ang > 0)
							{
								Vector3 x = v1; x.Normalize();
								Vector3 n = x.Cross(v2); n.Normalize();
								Vector3 y = n.Cross(x);
								Matrix4 axes = new Matrix4(x,y,n,points[0]);
								AddGfx(gc.DrawArc(axes,Math.Min(v1.Length(),v2.Length()),0,ang,2.0,Color.LightYellow),false);
							}
							AddGfx(gc.DrawText(points[0],ma.ConvertFromSIToDisplayString(ang)+ma.DisplayName),true);
							Logger.AddMessage(new LogMessage(GraphicCommandsResource.MEASURE_ANGLE+" "+ma.ConvertFromSIToDisplayString(ang)+ma.DisplayName));
							Init();
						}
						break;
					case "MeasureCircle":
						if(pick==2)
						{
							curmsg = new LogMessage(GraphicCommandsResource.MEASURE_THIRD_POINT);
							Logger.AddMessage(curmsg);
						}
						else if(pick==3)
						{
							double rad;
							Vector3 ctr,n;
							// The arc frame's X axis points from the centre to the first point, so
							// the full circle starts there. If no circle is returned, nothing is
							// drawn or logged, but Init still restarts the measurement.
							if(MathFunctions.ThreePointCircle(points[0],points[1],points[2],out rad,out ctr,out n))
							{
								Vector3 axisX = points[0]-ctr; axisX.Normalize();
								Vector3 axisZ = n; axisZ.Normalize();
								Vector3 axisY = axisZ.Cross(axisX);
								Matrix4 axes = new Matrix4(axisX,axisY,axisZ,ctr);
								AddGfx(gc.DrawArc(axes,rad,0,Math.PI*2,2.0,Color.LightYellow),false);
								AddGfx(gc.DrawMarker(ctr,25.0,2.0,true,Color.Red),false);
								AddGfx(gc.DrawText(ctr,mu.ConvertFromSIToDisplayString(rad*2.0)+mu.DisplayName),true);
								// Draws a diameter through the centre to the point opposite the
								// first one. For example, with centre (0,0,0) and first point
								// (1,0,0), it ends at (-1,0,0).
								AddGfx(gc.DrawLine(points[0],ctr*2.0-points[0],2.0,Color.LightYellow),false);
								Logger.AddMessage(new LogMessage(
									GraphicCommandsResource.MEASURE_DIAMETER
									+" "+mu.ConvertFromSIToDisplayString(rad*2.0)+mu.DisplayName + "  "+
									GraphicCommandsResource.MEASURE_CENTER + FormatPoint(ctr)));
							}
							Init();
						}
						break;
					default:
						break;
				}
			}
		}

		private static void Project_ActiveProjectChanged(object sender,EventArgs e)
		{
			mode = "";
			Reset(true);
		}

		private static void GraphicControl_ActiveGraphicControlChanged(object sender, EventArgs e)
		{
			// Reset runs while m_ActiveGC still refers to the old control, so its graphics and
			// cursor are cleared there. Init then re-posts the prompt in the new control, and mode
			// is kept.
			Reset(true);
			m_ActiveGC = sender as GraphicControl;
			if(m_ActiveGC!=null)
				Init();
		}
		
		private static double PointGraphicDistance(Vector3 pt1,ProjectObject g,out Vector3 hitPt)
		{
			hitPt = new Vector3();

			if(g is Part)
			{
				Vector3 dir;
				Face face;
				if(!((Part)g).TryGetNormalToSurface(pt1,out hitPt,out dir,out face))
					return -1;
				return (pt1-hitPt).Length();
			}
			else if(g is Body)
			{
				// 1.0e6 serves as a "not found" value, so a nearest foot point at that distance or
				// beyond is reported as -1.
				double mindist = 1.0e6;
				foreach(Shell s in ((Body)g).Shells)
				{
					foreach(Face f in s.Faces)
					{
						Vector3 pt;
						Vector3 n;
						if(f.GetNormalToSurface(pt1,out pt,out n))
						{
							double dist = (pt1 - pt).Length();
							if(dist < mindist)
							{
								mindist = dist;
								hitPt = pt;
							}
						}
					}
				}
				return mindist < 1.0e6 ? mindist : -1;
			}
			else if(g is Face)
			{
				Vector3 dir;
				if(!((Face)g).GetNormalToSurface(pt1,out hitPt,out dir))
					return -1;
				return (pt1-hitPt).Length();
			}
			else
				return -1;
		}

		private static void AddGfx(TemporaryGraphic tg,bool topMost)
		{
			// Labels are marked topmost so the geometry does not hide them. Lines, arcs and
			// markers keep the default.
			if(topMost)
				tg.Topmost = topMost;
			tempGfx.Add(tg);
		}
	}
}
