/*
 * Undoable command that moves one translate controller of a manipulator to an absolute position.
 * Do checks the manipulator, the index range and that the controller at that index is a
 * BaseTranslateController. It then saves the controller's current position, sets the new one and
 * notifies the controller's listeners. Undo writes the saved position back and notifies again.
 * After each change, the bounds of the first selected node, if any, are refreshed.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SetTranslateControllerPositionCommand : Command.ICommand
    {
        private static string m_name = "SetTranslateControllerPosition";

        private Manipulation.Manipulator m_manipulator;
        private int m_controllerIndex;
        private Vector3 m_position;
        private Vector3 m_previousPosition;

        public SetTranslateControllerPositionCommand() { }

        public SetTranslateControllerPositionCommand(Manipulation.Manipulator manipulator, int controllerIndex, Vector3 position)
        {
            m_manipulator = manipulator;
            m_controllerIndex = controllerIndex;
            m_position = position;
            m_previousPosition = Vector3.zero;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_manipulator == null)
            {
                Logger.LogError("Manipulator is undefined!\n");
                return false;
            }
            // Valid indices run from 0 to Count - 1.
            if (m_controllerIndex < 0 || m_controllerIndex >= m_manipulator.Controllers.Count)
            {
                Logger.LogError("Invalid controller index : " + m_controllerIndex + "  Controllers count : " + m_manipulator.Controllers.Count + "\n");
                return false;
            }

            // The cast yields null for a controller of another type, which is logged and fails the
            // command.
            BaseTranslateController controller = m_manipulator.Controllers[m_controllerIndex] as BaseTranslateController;
            if (controller == null)
            {
                Logger.LogError("Translate controller is undefined!\n");
                return false;
            }

            // The previous position is read on every Do, so a redo saves the position that Undo
            // restored.
            m_previousPosition = controller.ControlledTransformPosition;
            controller.ControlledTransformPosition = m_position;
            // Listeners are notified only after the new position is set, so they read the updated
            // value.
            controller.NotifyListeners();

            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (selectedNodes.Count > 0)
            {
                // Only the first selected node's bounds are refreshed.
                selectedNodes[0].UpdateBoundsFull();
            }

            return true;
        }

        public void Undo()
        {
            // Looks the controller up again by index; if that slot no longer holds a translate
            // controller, Undo does nothing.
            BaseTranslateController controller = m_manipulator.Controllers[m_controllerIndex] as BaseTranslateController;
            if (controller != null)
            {
                controller.ControlledTransformPosition = m_previousPosition;
                controller.NotifyListeners();

                List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
                if (selectedNodes.Count > 0)
                {
                    selectedNodes[0].UpdateBoundsFull();
                }
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            //do nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }
    }
}
