/*
 * Copies the orientation of one station object and pastes it onto others. The copy command stores
 * the selected object's global matrix in a static buffer. The apply command gives each selected
 * object that matrix, but with the object's own global translation put in first. Both command
 * buttons share one update handler and one execute handler, which tell the commands apart by e.Id.
 * A successful copy must set the buffer flag before apply is enabled, and a change of active
 * project clears that flag. Graphic components, work objects, their object frames, targets and
 * tool data are each handled through their own frame property.
 */
using System;
using ABB.Robotics;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.Math;
using ABBInternal.SpecialNodes;
using ABBInternal.StationLogic;

namespace RobotStudio.UI.Graphics
{
    public class CopyApplyOrientation
    {
        /// <summary>
        /// Holds the global matrix from the last copy. Each apply overwrites its translation, so
        /// only the rotation stays from the copy. For example, a frame copied at (100,0,0) and
        /// applied to a target at (0,50,0) is sent to the target with translation (0,50,0).
        /// </summary>
        private static Matrix4 m_Rot;
        /// <summary>
        /// Set only when CopyOrientation stores a matrix from a supported type. CanApplyOrientation
        /// requires it, and Project_ActiveProjectChanged resets it.
        /// </summary>
        private static Boolean m_objectInBuffer = false;

        public static void Register()
        {
            CommandBarButton cb = CommandBarButton.FromID("ModifyCopyOrientation");
            cb.UpdateCommandUI += CopyApplyOrientation_UpdateCommandUI;
            cb.ExecuteCommand += CopyApplyOrientation_ExecuteCommand;

            cb = CommandBarButton.FromID("ModifyApplyOrientation");
            cb.UpdateCommandUI += CopyApplyOrientation_UpdateCommandUI;
            cb.ExecuteCommand += CopyApplyOrientation_ExecuteCommand;

            // A project switch goes through this subscription, so an orientation copied in one
            // project cannot be applied in another.
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
        }

        private static void CopyApplyOrientation_UpdateCommandUI(Object sender, UpdateCommandUIEventArgs e)
        {
            switch (e.Id)
            {
                case "ModifyCopyOrientation":
                    // With no active project the handler breaks without assigning e.Enabled, so
                    // the button keeps whatever state the event args already carried.
                    if (Project.ActiveProject == null)
                        break;

                    e.Enabled = CopyApplyOrientation.CanCopyOrientation(Selection.SelectedObjects.SingleSelectedObject);
                    break;

                case "ModifyApplyOrientation":
                    if (Project.ActiveProject == null)
                        break;

                    e.Enabled = CopyApplyOrientation.CanApplyOrientation(Selection.SelectedObjects);
                    break;
            }
        }

        private static void CopyApplyOrientation_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            switch (e.Id)
            {
                case "ModifyCopyOrientation":
                    CopyApplyOrientation.CopyOrientation(Selection.SelectedObjects.SingleSelectedObject);
                    break;

                case "ModifyApplyOrientation":
                    CopyApplyOrientation.ApplyOrientation(Selection.SelectedObjects);
                    break;
            }
        }

        /// <summary>
        /// Puts the whole selection into one undo step. If applying to any object throws, the loop
        /// stops there, the step is cancelled with Rollback and an error is logged. EndUndoStep
        /// runs in finally, so it is reached on both paths.
        /// </summary>
        static void ApplyOrientation(ProjectSelection selection)
        {
            Project.UndoContext.BeginUndoStep();
            try
            {
                foreach (Object obj in selection)
                {
                    CopyApplyOrientation.ApplyOrientation(obj);
                }
            }
            catch (Exception)
            {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                Logger.AddMessage(new LogMessage(GraphicCommandsResource.ERROR_APPLY_ORIENTATION, LogMessageSeverity.Error));
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
        
        /// <summary>
        /// Objects of unlisted types are skipped without error. For each handled type, the buffered
        /// matrix takes the object's current global translation and is then set on its frame with a
        /// null reference argument.
        /// </summary>
        static void ApplyOrientation(Object obj)
        {
            if (obj is GraphicComponent)
            {
                GraphicComponent gc = obj as GraphicComponent;

                m_Rot.Translation = gc.Transform.GlobalMatrix.Translation;

                gc.Transform.SetRelativeTransform(null, m_Rot);
            }
            else if(obj is RsWorkObject)
            {
                RsWorkObject wObj = obj as RsWorkObject;

                m_Rot.Translation = wObj.UserFrame.GlobalMatrix.Translation;

                wObj.UserFrame.SetRelativeTransform(null, m_Rot);
            }
            else if (obj is SpecialNodeWobjObjectFrame)
            {
                SpecialNodeWobjObjectFrame of = obj as SpecialNodeWobjObjectFrame;
                // The object frame node does not carry the frame itself. Its parent work object's
                // ObjectFrame is read and set instead.
                RsWorkObject wObj = of.Parent as RsWorkObject;

                m_Rot.Translation = wObj.ObjectFrame.GlobalMatrix.Translation;
                wObj.ObjectFrame.SetRelativeTransform(null, m_Rot);
            }
            else if (obj is RsTarget)
            {
                RsTarget target = obj as RsTarget;

                m_Rot.Translation = target.Transform.GlobalMatrix.Translation;
                target.Transform.SetRelativeTransform(null, m_Rot);
            }
            else if (obj is RsToolData)
            {
                RsToolData tool = obj as RsToolData;

                m_Rot.Translation = tool.Frame.GlobalMatrix.Translation;
                tool.Frame.SetRelativeTransform(null, m_Rot);
            }
        }

        /// <summary>
        /// A null or unsupported object returns before the flag is set, so any earlier buffered
        /// matrix stays in place. The full matrix is stored here, translation included.
        /// </summary>
        static void CopyOrientation(Object obj)
        {
            if (obj != null)
            {
                if (obj is GraphicComponent)
                {
                    GraphicComponent gc = obj as GraphicComponent;

                    m_Rot = gc.Transform.GlobalMatrix;
                }
                else if (obj is RsWorkObject)
                {
                    RsWorkObject wObj = obj as RsWorkObject;

                    m_Rot = wObj.UserFrame.GlobalMatrix;
                }
                else if (obj is SpecialNodeWobjObjectFrame)
                {
                    SpecialNodeWobjObjectFrame of = obj as SpecialNodeWobjObjectFrame;
                    RsWorkObject wObj = of.Parent as RsWorkObject;

                    m_Rot = wObj.ObjectFrame.GlobalMatrix;
                }
                else if (obj is RsTarget)
                {
                    RsTarget target = obj as RsTarget;

                    m_Rot = target.Transform.GlobalMatrix;
                }
                else if (obj is RsToolData)
                {
                    RsToolData tool = obj as RsToolData;

                    m_Rot = tool.Frame.GlobalMatrix;
                }
                else
                {
                    return;
                }

                m_objectInBuffer = true;
            }
        }

        /// <summary>
        /// Accepts the same five types that CopyOrientation handles, so an enabled copy reaches a
        /// branch that sets the buffer flag.
        /// </summary>
        static Boolean CanCopyOrientation(Object obj)
        {
            Boolean res = false;

            if (Project.ActiveProject == null)
                return false;

            if (obj == null)
                return false;

            if ((obj is GraphicComponent) ||
                (obj is RsWorkObject) ||
                (obj is RsToolData) ||
                (obj is RsTarget) ||
                (obj is SpecialNodeWobjObjectFrame))
            {
                res = true;
            }

            return res;            
        }

        /// <summary>
        /// Every object in a non-empty selection must pass CheckIfApplyIsPossible. One failing
        /// object disables apply for the whole selection, for example tool0 selected together with
        /// two targets.
        /// </summary>
        static Boolean CanApplyOrientation(ProjectSelection selection)
        {
            if (Project.ActiveProject == null)
                return false;

            if (m_objectInBuffer == false)
                return false;

            if (selection == null)
                return false;

            // Check the objects in the selection
            if (selection.Count == 0)
                return false;


            foreach (Object obj in selection)
            {
                if (CheckIfApplyIsPossible(obj) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rejects graphic components that are library or mechanism children, objects named wobj0,
        /// wobj0_of or tool0, and any unlisted type. Targets pass with no further check.
        /// </summary>
        static Boolean CheckIfApplyIsPossible(Object obj)
        {
            Boolean res = false;

            if ((obj is GraphicComponent) &&
                (!ObjectServices.IsLibraryChild(obj) && (!ObjectServices.IsMechanismChild(obj))))
            {                                             
                res = true;
            }
            else if (obj is RsWorkObject)
            {
                if (((RsWorkObject)obj).Name != "wobj0")
                    res = true;
            }
            else if (obj is SpecialNodeWobjObjectFrame)
            {
                if (((SpecialNodeWobjObjectFrame)obj).Name != "wobj0_of")
                    res = true;
            }
            else if (obj is RsToolData)
            {
                if (((RsToolData)obj).Name != "tool0")
                    res = true;
            }
            else if (obj is RsTarget)
            {
                res = true;
            }

            return res;

        }

        /// <summary>
        /// Clears only the flag. m_Rot keeps its value but stays unusable until another copy.
        /// </summary>
        static void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            m_objectInBuffer = false;
        }
    }
}
