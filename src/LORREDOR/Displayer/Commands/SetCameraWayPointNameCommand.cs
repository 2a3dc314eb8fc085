/*
 * Undoable command that renames a camera waypoint through the main AnimatedCameraController and
 * keeps the old name for undo. The previous name and the controller are both captured at
 * construction. Undo therefore restores the name the waypoint had when the command was created.
 */
namespace LORREDOR.Displayer.Commands
{
    public class SetCameraWayPointNameCommand : Command.ICommand
    {
        private static string m_name = "SetCameraWayPointName";
        private readonly CameraWayPoint _cameraWayPoint;
        private readonly string _cameraWayPointName;
        private readonly string _previousCameraWayPointName;
        private readonly AnimatedCameraController _cameraController;

        public SetCameraWayPointNameCommand() { }

        public SetCameraWayPointNameCommand(CameraWayPoint cameraWayPoint, string cameraWayPointName)
        {
            _cameraWayPoint = cameraWayPoint;
            _cameraWayPointName = cameraWayPointName;
            // Read now rather than in Do, so every later Undo goes back to this name.
            _previousCameraWayPointName = cameraWayPoint.name;
            // Null when the main controller is another type; Do then returns false and Undo does
            // nothing.
            _cameraController = CameraController.Main as AnimatedCameraController;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (!_cameraController)
                return false;

            _cameraController.SetAnimWayPointName(_cameraWayPoint, _cameraWayPointName);
            return true;
        }

        public void Undo()
        {
            if (!_cameraController)
                return;
            _cameraController.SetAnimWayPointName(_cameraWayPoint, _previousCameraWayPointName);
        }

        public void OnDiscardFromUndoHistory()
        {
            
        }

        public void OnDiscardFromRedoHistory()
        {
            
        }
    }
}
