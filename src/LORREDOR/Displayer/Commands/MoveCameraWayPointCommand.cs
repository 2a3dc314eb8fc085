/*
 * Records a move of an animation waypoint from one list index to another on the main camera
 * controller. Undo moves the waypoint back with an index shifted by one.
 */
using LORREDOR.Command;
using LORREDOR.Utils;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class MoveCameraWayPointCommand : ICommand
    {
        private static string m_name = "MoveCameraWayPoint";
        private int m_srcIndex;
        private int m_dstIndex;
        private readonly AnimatedCameraController _cameraController;

        public MoveCameraWayPointCommand() {}

        public MoveCameraWayPointCommand(
            int srcIndex,
            int dstIndex)
        {
            m_srcIndex = srcIndex;
            m_dstIndex = dstIndex;
            // Resolved once at construction. If the main camera controller is not an
            // AnimatedCameraController, the field is null.
            _cameraController = CameraController.Main as AnimatedCameraController;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            _cameraController.MoveAnimWayPointInList(m_srcIndex, m_dstIndex);
            return true;
        }

        public void Undo()
        {
            // Worked examples: a move from 4 to 1 is undone by moving 1 to 5, and a move from 1 to
            // 4 is undone by moving 3 to 1. Equal indices do nothing.
            if (m_dstIndex < m_srcIndex)
            {
                _cameraController.MoveAnimWayPointInList(m_dstIndex, m_srcIndex + 1);
            }
            else if (m_dstIndex > m_srcIndex)
            {
                _cameraController.MoveAnimWayPointInList(m_dstIndex - 1, m_srcIndex);
            }
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }
    }
}
