/*
 * Lets the right controller grab and carry a station part. While nothing is held, VrPicker updates
 * each frame, and pressing the trigger on a picked part stores it with its pose relative to the
 * controller. Later frames with the trigger held move the part to keep that relative pose.
 * Releasing the trigger drops it. Each grab forms one undo step.
 */
using RobotStudio.Services.Graphics;
using ABB.Robotics.Math;
using RobotStudio.API.Internal;
using ABB.Robotics.RobotStudio.Stations;
using static ABB.Robotics.RobotStudio.Project;

namespace RobotStudio.UI.Graphics.VR
{
    public class VrMoveMode :VrInputMode
    {
        VrPicker _picker = new VrPicker();
        Part _movingPart;
        bool _newUndoStep;

        /// <summary>
        /// Part pose in the controller frame, taken at grab time as inverse(controller) * part, so
        /// controller * _offset reproduces the part's pose as the controller moves.
        /// </summary>
        Matrix4 _offset;

        public override void Activate()
        {
            
        }

        public override void Deactivate()
        {
           
        }

        public override void Update(VrSession session)
        {
            bool press = session.RightController.TriggerPressed;
            // The picker is not updated while carrying a part, so the grabbed part cannot change
            // mid-drag.
            if (_movingPart != null && press)
            {
                MoveObject(session);
            }
            else
            {
                _picker.Update(session);
                if (_picker.PickedPart != null && press)
                {
                    TryPickObject(session);
                }
                else
                {
                    _movingPart = null;
                }
            }
        }

        private bool TryPickObject(VrSession session)
        {
            // Library children and parts inside a mechanism are refused, and _movingPart stays
            // null.
            if (ABBInternal.StationLogic.ObjectServices.IsLibraryChild(_picker.PickedPart))
                return false;
            if (_picker.PickedPart.GetInternalParentOfType<Mechanism>() != null)
                return false;

            _movingPart = _picker.PickedPart;
            _offset = session.RightController.Transform.InverseRigid()*_movingPart.Transform.GlobalMatrix;
            _newUndoStep = true;
            return true;
        }


        private void MoveObject(VrSession session)
        {
            // The first move after a grab begins the "VR" step and later frames append to it, so a
            // whole drag undoes as one unit.
            if (_newUndoStep)
                UndoContext.BeginUndoStep("VR");
            else
                UndoContext.AppendToUndoStep("VR");
            _newUndoStep = false;
            try
            {
                var transform = session.RightController.Transform * _offset;
                transform.CleanRigid();
                _movingPart.Transform.GlobalMatrix = transform;
            }
            catch
            { }
            finally
            {
                // Runs even if moving throws, so every Begin or Append is paired with an End.
                UndoContext.EndUndoStep();
            }
        }
    }
}
