/*
 * Locks the selected items, together with the members of their groups, and clears the selection.
 * Undo unlocks only the items this command locked and restores the earlier selection.
 */
using System.Collections.Generic;
using LORREDOR.Collision;
using LORREDOR.Command;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class LockCommand : ICommand
    {
        /// <summary>
        /// The selection captured at the start of Do, used to restore the selection in Undo.
        /// </summary>
        private List<NodeReference> m_previousSelection;
        /// <summary>
        /// Only items whose lock flag this command switched on, so Undo never unlocks items that
        /// were locked before.
        /// </summary>
        private List<NodeReference> m_lockedNodeRefs;
        private static string m_name = "Lock";

        public LockCommand()
        {
            m_lockedNodeRefs = new List<NodeReference>();
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            m_previousSelection = ManipulationsManager.GetInstance().SelectedNodeRefs;
            if (m_previousSelection.Count == 0)
            {
                // With nothing selected the command reports failure and changes nothing.
                return false;
            }

            m_lockedNodeRefs.Clear();
            for (var i = 0; i < m_previousSelection.Count; i++)
            {
                var nodeRef = m_previousSelection[i];
                var item = nodeRef.Node as Item;

                // Non-item nodes and items that are already locked are skipped, so they are not
                // recorded.
                if (item == null || item.Model.IsLocked)
                {
                    continue;
                }

                item.Model.IsLocked = true;
                m_lockedNodeRefs.Add(nodeRef);

                if (!item.IsInGroup)
                {
                    continue;
                }

                // Each unlocked member of the item's group is locked too. A member already locked
                // by an earlier pass is skipped, so no reference is recorded twice.
                var nodeList = item.GroupNodeRefs;
                for (var j = 0; j < nodeList.Count; j++)
                {
                    var nodeRefInGroup = nodeList[j];
                    var itemInGroup = nodeRefInGroup.Node as Item;

                    if (itemInGroup == null || itemInGroup.Model.IsLocked)
                    {
                        continue;
                    }
                    
                    itemInGroup.Model.IsLocked = true;
                    m_lockedNodeRefs.Add(nodeRefInGroup);
                }
            }

            ManipulationsManager.GetInstance().Select(null);

            return true;
        }

        public void Undo()
        {
            for (var i = 0; i < m_lockedNodeRefs.Count; i++)
            {
                var item = m_lockedNodeRefs[i].Node as Item;
                if (item != null && item.Model.IsLocked)
                {
                    item.Model.IsLocked = false;
                }
            }
            
            var manipulationsManager = ManipulationsManager.GetInstance();
            manipulationsManager.Select(null);

            for (var i = 0; i < m_previousSelection.Count; i++)
            {
                var nodeRef = m_previousSelection[i];
                // Nodes that no longer exist are skipped when the selection is rebuilt.
                if (nodeRef.Node != null)
                {
                    manipulationsManager.AddToSelection(nodeRef.Node);
                }
            }
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}
