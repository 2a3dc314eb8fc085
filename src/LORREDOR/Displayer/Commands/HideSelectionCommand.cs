/*
 * Hides each selected node and all of its descendants, records each node it hides, and clears the
 * selection. Undo makes the recorded nodes visible again and reselects the nodes that still exist.
 */
using System.Collections.Generic;
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    public class HideSelectionCommand : ICommand
    {
        public static string m_name = "HideSelection";
        private List<NodeReference> m_disabledNodesRefs;
        /// <summary>
        /// This is set only in Do, and Undo reads it, so Undo needs Do to have run.
        /// </summary>
        private List<NodeReference> m_previousSelection;

        public HideSelectionCommand()
        {
            m_disabledNodesRefs = new List<NodeReference>();
        }

        public string GetName() {
            return m_name;
        }

        void DeactivateRecursively(Node node)
        {
            // Children are handled before their parent, so descendants are recorded ahead of the
            // parent.
            var nodeChildren = node.ChildrenCopy;
            for (int i = 0 ; i < nodeChildren.Count ; ++i)
            {
                DeactivateRecursively(nodeChildren[i]);
            }

            // Only nodes that were visible are recorded, so Undo does not show nodes that were
            // already hidden.
            if (node.IsVisible)
            {
                // deactivate and save disabled nodes
                node.IsVisible = false;
                m_disabledNodesRefs.Add(node.Reference);
            }
        }

        public bool Do()
        {
            // Do returns false while a drag is enabled, and hides nothing.
            if (ManipulationsManager.GetInstance().IsDragEnabled)
                return false;

            m_previousSelection = ManipulationsManager.GetInstance().SelectedNodeRefs;
            if (m_previousSelection.Count == 0)
                return false;

            // The selection is cleared before any node is hidden.
            ManipulationsManager.GetInstance().Select(null);
            m_disabledNodesRefs.Clear();

            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                NodeReference noderef = m_previousSelection[i];
                // Null references and references whose node is gone are skipped.
                if (noderef != null && noderef.Node != null)
                {
                    // deactivate and save disabled nodes
                    DeactivateRecursively(noderef.Node);
                }
            }
            return true;
        }

        public void Undo()
        {
            // restore disabled items & selection
            for (int i = 0; i < m_disabledNodesRefs.Count; ++i)
            {
                NodeReference noderef = m_disabledNodesRefs[i];
                if (noderef.Node != null)
                    noderef.Node.IsVisible = true;
            }

            ManipulationsManager m = ManipulationsManager.GetInstance();
            // Undo replaces whatever selection exists with the nodes saved in Do.
            m.Select(null);
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                NodeReference noderef = m_previousSelection[i];
                if (noderef.Node != null)
                {
                    m.AddToSelection(noderef.Node);
                }
            }
        }

        public void OnDiscardFromUndoHistory() {}
        public void OnDiscardFromRedoHistory() {}
    }
}
