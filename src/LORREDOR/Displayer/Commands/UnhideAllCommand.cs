/*
 * An undoable command that makes every hidden node in the scene visible by walking the tree from
 * the root. Undo hides exactly the nodes that Do revealed.
 */
using System.Collections.Generic;
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    public class UnhideAllCommand : ICommand
    {
        public static string m_name = "UnhideAll";
        private List<NodeReference> m_enabledNodesRefs;

        public UnhideAllCommand()
        {
            m_enabledNodesRefs = new List<NodeReference>();
        }

        public string GetName() {
            return m_name;
        }

        void ActivateRecursively(Node node)
        {
            // A deleted node stops the walk, so its whole subtree is skipped.
            if (node.IsDeleted)
                return;

            // A node with m_id -1 is not changed itself, but its children are still visited.
            if (node.m_id != -1 && !node.IsVisible)
            {
                node.IsVisible = true;
                m_enabledNodesRefs.Add(node.Reference);
            }

            // Iterates over ChildrenCopy rather than reading the children while the walk changes
            // visibility.
            var nodeChildren = node.ChildrenCopy;
            for (int i = 0; i < nodeChildren.Count; ++i)
            {
                ActivateRecursively(nodeChildren[i]);
            }
        }

        public bool Do()
        {
            m_enabledNodesRefs.Clear();
            ActivateRecursively(SceneManager.GetInstance().GetRootNode());
            // False when no node was hidden.
            return m_enabledNodesRefs.Count > 0;
        }

        public void Undo()
        {
            for (int i = 0; i < m_enabledNodesRefs.Count; ++i)
            {
                NodeReference noderef = m_enabledNodesRefs[i];
                if (noderef.Node != null)
                    noderef.Node.IsVisible = false;
            }
        }

        public void OnDiscardFromUndoHistory() {}
        public void OnDiscardFromRedoHistory() {}
    }
}
