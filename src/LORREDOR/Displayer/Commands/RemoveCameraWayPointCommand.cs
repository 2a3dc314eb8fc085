/*
 * Undoable command that removes one animation waypoint from the main camera controller, but only
 * when that controller is an AnimatedCameraController. The waypoint's index is looked up once, at
 * construction. Do removes the waypoint at that index. Undo re-adds a waypoint built from the
 * stored waypoint's name, position, rotation, fov and near clip plane, at the same index.
 */
namespace LORREDOR.Displayer.Commands
{
    public class RemoveCameraWayPointCommand : Command.ICommand
    {
        public RemoveCameraWayPointCommand() { }

        public RemoveCameraWayPointCommand(CameraWayPoint wayPoint)
        {
            _removedCameraWayPoint = wayPoint;
            // If the main controller is another type, the cast yields null, the index below is
            // never looked up and stays 0, and Do and Undo do nothing.
            _cameraController = CameraController.Main as AnimatedCameraController;
            if (_cameraController)
            {
                // The index is captured here, before Do runs, so it is the waypoint's position in
                // the list at the time the command is created.
                _removedCameraWayPointIndex = _cameraController.GetAnimWayPointIndex(_removedCameraWayPoint);
            }
        }

        private const string NAME = "RemoveCameraWayPoint";
        private readonly int _removedCameraWayPointIndex;
        private readonly AnimatedCameraController _cameraController;
        private readonly CameraWayPoint _removedCameraWayPoint;

        public string GetName()
        {
            return NAME;
        }

        public bool Do()
        {
            if (_cameraController)
            {
                // Returns the controller's own result, so a failed removal reports false to the
                // caller.
                return _cameraController.RemoveAnimWaypoint(_removedCameraWayPointIndex);
            }

            return false;
        }

        public void Undo()
        {
            if (!_cameraController)
                return;
            // Re-creates the waypoint from the stored instance's fields and inserts it at the
            // saved index, which returns it to its former slot if the list is otherwise as Do left
            // it.
            _cameraController.AddAnimWayPoint(_removedCameraWayPoint.name, _removedCameraWayPoint.position, _removedCameraWayPoint.rotation, _removedCameraWayPoint.fov, _removedCameraWayPoint.nearClipPlane, _removedCameraWayPointIndex);
        }

        public void OnDiscardFromUndoHistory()
        {

        }

        public void OnDiscardFromRedoHistory()
        {

        }
    }
}
