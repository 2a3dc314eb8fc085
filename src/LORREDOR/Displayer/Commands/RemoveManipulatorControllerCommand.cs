/*
 * Undoable command that removes the controller at a given index from a manipulator. Do checks the
 * manipulator, the index range and the controller at that index, then stores that controller and
 * removes it. Undo inserts the stored controller back at the same index.
 */
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class RemoveManipulatorControllerCommand : Command.ICommand
    {
        private static string m_name = "RemoveManipulatorController";

        private Manipulation.Manipulator m_manipulator;
        private int m_controllerIndex;

        /// <summary>
        /// Filled by Do from the index and used by Undo; null until Do has reached the lookup.
        /// </summary>
        private Manipulation.Controller.ManipulatorController m_controller;
        private Vector3 m_controllerPosition;

        public RemoveManipulatorControllerCommand() { }

        public RemoveManipulatorControllerCommand(Manipulation.Manipulator manipulator, int controllerIndex)
        {
            m_manipulator = manipulator;
            m_controllerIndex = controllerIndex;
            m_controller = null;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {       
            if (m_manipulator == null)
            {
                Logger.LogError("Manipulator is undefined\n");
                return false;
            }

            // Valid indices run from 0 to Count - 1; for example, with 2 controllers index 2 is
            // logged and rejected.
            if (m_controllerIndex < 0 || m_controllerIndex >= m_manipulator.Controllers.Count)
            {
                Logger.LogError("Invalid controller index : " + m_controllerIndex + "  Controllers count : " + m_manipulator.Controllers.Count + "\n");
                return false;
            }

            // The controller is looked up when Do runs, not at construction, so a redo takes
            // whichever controller then sits at that index.
            m_controller = m_manipulator.Controllers[m_controllerIndex];
            if (m_controller == null)
            {
                Logger.LogError("Manipulator controller at index : " + m_controllerIndex + " is undefined\n");
                return false;
            }

            m_manipulator.RemoveController(m_controller);
   

            return true;
        }

        public void Undo()
        {
            // Inserting at the original index puts the controller back in its former place in the
            // list order.
            m_manipulator.InsertController(m_controller, m_controllerIndex);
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
