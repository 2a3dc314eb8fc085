/*
 * Records the insertion of a camera way point as an undoable command. The constructor captures the
 * pose, field of view and near clip plane, and looks up the main camera controller as an
 * AnimatedCameraController. Do inserts the way point at the stored index, and Undo removes
 * whatever way point is at that same index. When the main controller is not an
 * AnimatedCameraController, Do returns false and Undo does nothing.
 */
#region Imports
using LORREDOR.Command;
using UnityEngine;
#endregion

namespace LORREDOR.Displayer.Commands
{
    public class AddCameraWayPointCommand : ICommand
    {
        #region Attributes
        private const string NAME = "AddCameraWayPoint";

        private readonly int _index;
        private readonly string _wayPointName;
        private readonly Vector3 _position;
        private readonly Vector3 _eulerAngles;
        private readonly float _fov;
        private readonly float _nearClipPlane;
        /// <summary>
        /// Resolved once in the constructor, so Do and Undo always act on the controller that was
        /// main at that moment. It is null when CameraController.Main is not an
        /// AnimatedCameraController.
        /// </summary>
        private readonly AnimatedCameraController _cameraController;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every field at its default, including a null controller, so Do on an instance
        /// built this way returns false.
        /// </summary>
        public AddCameraWayPointCommand()
        {
        }

        public AddCameraWayPointCommand(int index, string wayPointName, Vector3 position, Vector3 eulerAngles, float fov, float nearClipPlane)
        {
            _index = index;
            _wayPointName = wayPointName;
            _position = position;
            _eulerAngles = eulerAngles;
            _fov = fov;
            _nearClipPlane = nearClipPlane;

            _cameraController = CameraController.Main as AnimatedCameraController;
        }
        #endregion

        #region ICommand implementation
        public string GetName()
        {
            return NAME;
        }

        public bool Do()
        {
            if (!_cameraController)
            {
                return false;
            }
            // The rotation is kept as Euler angles and converted to a quaternion only here.
            // Success is whatever the controller reports.
            return _cameraController.AddAnimWayPoint(_wayPointName, _position, Quaternion.Euler(_eulerAngles), _fov, _nearClipPlane, _index);
        }

        public void Undo()
        {
            if (!_cameraController)
            {
                return;
            }
            // Removal works by index, not by way point name, so the way point inserted by Do must
            // still sit at _index.
            _cameraController.RemoveAnimWaypoint(_index);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }
        #endregion
    }
}
