/*
 * An undoable command that clears the lock flag on every locked item model in the scene tree,
 * walking from the root. Undo relocks exactly the items that Do unlocked.
 */
using System.Collections.Generic;
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    public class UnlockAllCommand : ICommand
    {
        private static string m_name = "UnlockAll";
        private List<NodeReference> m_unlockedNodeRefs;

        public UnlockAllCommand()
        {
            m_unlockedNodeRefs = new List<NodeReference>();
        }

        public string GetName()
        {
            return m_name;
        }

        private void UnlockRecursively(Node node)
        {
            var item = node as Item;
            // Non-items and deleted items are not changed, but unlike UnhideAllCommand, their
            // children are still visited.
            if (item != null && !item.IsDeleted && item.Model != null && item.Model.IsLocked)
            {
                item.Model.IsLocked = false;
                m_unlockedNodeRefs.Add(item.Reference);
            }

            var children = node.ChildrenCopy;
            for (var i = 0; i < children.Count; i++)
            {
                UnlockRecursively(children[i]);
            }
        }

        public bool Do()
        {
            // Cleared so that a repeated Do records only the items it unlocks itself.
            m_unlockedNodeRefs.Clear();
            UnlockRecursively(SceneManager.GetInstance().GetRootNode());
            return m_unlockedNodeRefs.Count > 0;
        }

        public void Undo()
        {
            for (var i = 0; i < m_unlockedNodeRefs.Count; i++)
            {
                // A reference that no longer gives an Item is skipped.
                var item = m_unlockedNodeRefs[i].Node as Item;
                if (item != null)
                {
                    item.Model.IsLocked = true;
                }
            }
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}
