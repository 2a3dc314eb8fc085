/*
 * Undoable command that shifts a run of a manipulator's translate controllers by one offset
 * vector. The run begins at a start index and spans a given count, wrapping past the end of the
 * controller list back to index 0. The first Do records the positions of the translate controllers
 * in the run, and every Do sets each one to its recorded position plus the offset. A redo
 * therefore lands on the same result instead of adding the offset twice. Undo writes the recorded
 * positions back. Both set all positions before notifying any listener, then refresh the first
 * selected node's bounds.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation.Controller;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SetTranslateControllersOffsetCommand : Command.ICommand
    {
        private static string m_name = "SetTranslateControllersOffset";
        private Manipulation.Manipulator m_manipulator;
        private Vector3 m_offset;
        private int m_startControllerIndex;
        /// <summary>
        /// Number of controllers in the run, counted from the start index.
        /// </summary>
        private int m_modifiedControllersCount;
        /// <summary>
        /// Null until Do first captures positions; after that it keeps the first-captured positions
        /// and is not refilled.
        /// </summary>
        private List<Vector3> m_previousPositions;

        public SetTranslateControllersOffsetCommand() { }

        public SetTranslateControllersOffsetCommand(Manipulation.Manipulator manipulator, Vector3 offset, int startControllerIndex, int controllersCount)
        {
            m_manipulator = manipulator;
            m_offset = offset;
            m_startControllerIndex = startControllerIndex;
            m_modifiedControllersCount = controllersCount;
            m_previousPositions = null;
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

            List<Manipulation.Controller.ManipulatorController> controllers = m_manipulator.Controllers;
            int controllersCount = controllers.Count;

            // The start must be a real index from 0 to Count - 1; only the end is allowed to run
            // past the list.
            if (m_startControllerIndex < 0 || m_startControllerIndex >= controllersCount)
            {
                Logger.Log("Invalid start controller index : " + m_startControllerIndex + "  controllers cout : " + controllersCount + "\n");
                return false;
            }

            // Exclusive end of the run, which may exceed the count; for example, start 3 and count
            // 2 with 4 controllers give end 5, so the run covers indices 3 and 0.
            int endControllerIndex = m_startControllerIndex + m_modifiedControllersCount;
            // The start is at least 0 here, so a negative end means a negative count larger than
            // the start; a smaller negative count gives an empty run that fails at the
            // empty-capture check.
            if (endControllerIndex < 0)
            {
                Logger.Log("Invalid modified controllers count : " + m_modifiedControllersCount + "  controllers cout : " + controllersCount + "\n");
                return false;
            }

            if (m_previousPositions == null)
            {
                m_previousPositions = new List<Vector3>(controllersCount);
                for (int i = m_startControllerIndex; i < endControllerIndex; ++i)
                {
                    int index = i;
                    // Wraps by subtracting the count once; with 4 controllers, index 4 becomes 0
                    // and index 5 becomes 1.
                    if (index >= controllersCount)
                    {
                        index -= controllersCount;
                    }

                    BaseTranslateController controller = controllers[index] as BaseTranslateController;
                    // Non-translate controllers are skipped, so saved positions line up with the
                    // translate controllers in run order, not with run indices.
                    if (controller != null)
                    {
                        m_previousPositions.Add(controller.ControlledTransformPosition);
                    }
                }

                // A run that contains no translate controller makes Do fail before anything moves.
                if(m_previousPositions.Count == 0)
                {
                    return false;
                }
            }

            // Advances only for translate controllers, mirroring the capture loop, so each
            // controller gets its own saved position.
            int savedIndex = 0;
            for (int i = m_startControllerIndex; i < endControllerIndex; ++i)
            {
                int index = i;
                if (index >= controllersCount)
                {
                    index -= controllersCount;
                }

                BaseTranslateController controller = controllers[index] as BaseTranslateController;
                if (controller != null)
                {
                    // The result is measured from the saved original: original (1, 0, 0) with
                    // offset (0, 2, 0) gives (1, 2, 0) on every Do.
                    controller.ControlledTransformPosition = m_previousPositions[savedIndex++] + m_offset;
                }
            }

            // Notification is a separate pass, so listeners run only after every controller in the
            // run has its new position.
            for (int i = m_startControllerIndex;i < endControllerIndex; ++i)
            {
                int index = i;
                if (index >= controllersCount)
                {
                    index -= controllersCount;
                }

                BaseTranslateController controller = controllers[index] as BaseTranslateController;
                if (controller != null)
                {
                    controller.NotifyListeners();
                }
            }

            // Only the first selected node's bounds are refreshed.
            var selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (selectedNodes.Count > 0)
            {
                selectedNodes[0].UpdateBoundsFull();
            }

            return true;
        }

        public void Undo()
        {
            List<Manipulation.Controller.ManipulatorController> controllers = m_manipulator.Controllers;
            int controllersCount = controllers.Count;
            // Undo recomputes the same run and repeats Do's wrapping and type filter, so saved
            // positions pair with the same controllers while the list is unchanged.
            int endControllerIndex = m_startControllerIndex + m_modifiedControllersCount;

            int savedIndex = 0;
            for (int i = m_startControllerIndex; i < endControllerIndex; ++i)
            {
                int index = i;
                if (index >= controllersCount)
                {
                    index -= controllersCount;
                }

                BaseTranslateController controller = controllers[index] as BaseTranslateController;
                if (controller != null)
                {
                    // Writes the original positions without the offset, undoing every earlier Do
                    // at once because Do never accumulates.
                    controller.ControlledTransformPosition = m_previousPositions[savedIndex++];
                }
            }

            // As in Do, listeners are notified only after all positions have been restored.
            for (int i = m_startControllerIndex; i < endControllerIndex; ++i)
            {
                int index = i;
                if (index >= controllersCount)
                {
                    index -= controllersCount;
                }

                BaseTranslateController controller = controllers[index] as BaseTranslateController;
                if (controller != null)
                {
                    controller.NotifyListeners();
                }
            }

            var selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (selectedNodes.Count > 0)
            {
                selectedNodes[0].UpdateBoundsFull();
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
