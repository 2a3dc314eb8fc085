/*
 * Hides every visible node outside the selection by walking the scene from the root, and records
 * each node it hides. Selected nodes and everything below them are left alone. Undo makes the
 * recorded nodes visible again.
 */
using System.Collections.Generic;
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    public class HideOthersCommand : ICommand
    {
        public static string m_name = "HideOthers";
        private List<NodeReference> m_disabledNodesRefs;

        public HideOthersCommand()
        {
            m_disabledNodesRefs = new List<NodeReference>();
        }

        public string GetName() {
            return m_name;
        }

        void DeactivateRecursively(Node node)
        {
            // don't hide selection but deactivate all others
            if (!ManipulationsManager.GetInstance().SelectedNodes.Contains(node))
            {
                //only process valid nodes
                if (node.m_id != -1 && node.IsVisible)
                {
                    // deactivate and save disabled nodes
                    node.IsVisible = false;
                    m_disabledNodesRefs.Add(node.Reference);
                }

                //only do children if they are not selected as well
                var nodeChildren = node.ChildrenCopy;
                for (int i = 0; i < nodeChildren.Count; ++i)
                {
                    DeactivateRecursively(nodeChildren[i]);
                }
            }
        }

        public bool Do()
        {
            m_disabledNodesRefs.Clear();
            Node root = SceneManager.GetInstance().GetRootNode();
            // prevent redundant operation
            DeactivateRecursively(root);
            // Do returns false when no node was hidden.
            if (m_disabledNodesRefs.Count == 0)
                return false;
            return true;
        }

        public void Undo()
        {
            // restore disabled items
            for (int i = 0; i < m_disabledNodesRefs.Count; ++i)
            {
                NodeReference noderef = m_disabledNodesRefs[i];
                // References that no longer resolve to a node are skipped.
                if (noderef.Node != null)
                    noderef.Node.IsVisible = true;
            }
        }

        public void OnDiscardFromUndoHistory() {}
        public void OnDiscardFromRedoHistory() {}
    }
}
