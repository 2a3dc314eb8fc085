/*
 * An undoable command that breaks up the groups of the selected nodes and rebuilds them on Undo.
 * Do saves a copy of each group's member references before ungrouping the members, then reselects
 * the previous selection. Undo regroups each saved list and restores the selection, skipping nodes
 * that no longer resolve.
 */
using System.Collections.Generic;
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    public class UngroupCommand : ICommand
    {
        private static string m_name = "Ungroup";
        private List<List<NodeReference>> m_previousGroupsNodeRefs;
        private List<NodeReference> m_previousSelection;

        public UngroupCommand()
        {
            m_previousGroupsNodeRefs = new List<List<NodeReference>>();
        }

        public string GetName() {
            return m_name;
        }

        public bool Do()
        {
            ManipulationsManager m = ManipulationsManager.GetInstance();

            // Kept for both the reselect in Do and the restore in Undo.
            m_previousSelection = m.SelectedNodeRefs;
            m_previousGroupsNodeRefs.Clear();
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                Node node = m_previousSelection[i].Node;
                // Unresolved or ungrouped selected nodes add no group.
                if (node == null || !node.IsInGroup)
                    continue;

                // Copied before any member is ungrouped, so the saved membership stays as it was.
                var nodeGroup = new List<NodeReference>(node.GroupNodeRefs);
                m_previousGroupsNodeRefs.Add(nodeGroup);
                for (int j = 0; j < nodeGroup.Count; ++j)
                {
                    nodeGroup[j].Node.Ungroup();
                }
            }

            // With no grouped node, the selection is left untouched and false is returned.
            if (m_previousGroupsNodeRefs.Count == 0)
                return false;

            // Select(null) comes first, then each saved node is added back one at a time.
            m.Select(null);
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                m.AddToSelection(m_previousSelection[i].Node);
            }
            return true;
        }

        public void Undo()
        {
            for (int i = 0; i < m_previousGroupsNodeRefs.Count; ++i)
            {
                List<NodeReference> nodeGroup = m_previousGroupsNodeRefs[i];
                for (int j = 0; j < nodeGroup.Count; ++j)
                {
                    // Each member receives the whole saved list as its group.
                    nodeGroup[j].Node.Group(nodeGroup);
                }
            }

            ManipulationsManager m = ManipulationsManager.GetInstance();
            m.Select(null);
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                // Nodes that no longer resolve are left out of the restored selection.
                if (m_previousSelection[i].Node != null)
                    m.AddToSelection(m_previousSelection[i].Node);
            }
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}
