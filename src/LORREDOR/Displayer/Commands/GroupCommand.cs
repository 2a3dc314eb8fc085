/*
 * Puts the selected nodes and all of their descendants into one new group, after breaking up any
 * group that any of them already belonged to. Each group that is broken up is saved as a copy of
 * its member list. Undo breaks up the group of the first selected node, rebuilds every saved
 * group, and then restores the selection. Undo assumes the selection still holds the grouped
 * nodes.
 */
using System.Collections.Generic;
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    public class GroupCommand : ICommand
    {
        private static string m_name = "Group";
        /// <summary>
        /// One entry is added for each visited node found in a group, so a group can be saved more
        /// than once if several of its members are visited.
        /// </summary>
        List<List<NodeReference>> m_previousGroupsNodeRefs;

        public GroupCommand()
        {
            m_previousGroupsNodeRefs = new List<List<NodeReference>>();
        }

        public string GetName() {
            return m_name;
        }

        public bool Do()
        {
            ManipulationsManager m = ManipulationsManager.GetInstance();

            List<NodeReference> selectedNodes = m.SelectedNodeRefs;
            // An empty selection does nothing, and so does a single node whose recursive item
            // count is 1, since that would be a group of one.
            if (selectedNodes.Count == 0)
                return false;

            if (selectedNodes.Count == 1)
            {
                Node selection = selectedNodes[0].Node;
                int nodesCount = 0;
                selection.GetItemsCountRecursive(ref nodesCount, false, false, true);
                if (nodesCount == 1)
                    return false;
            }

            // The list is cleared so that running Do again records only the groups it breaks up
            // this time.
            m_previousGroupsNodeRefs.Clear();
            // One list instance is shared by every grouped node, and it keeps growing as the
            // recursion adds nodes.
            var groupNodes = new List<NodeReference>();
            for (int i = 0 ; i < selectedNodes.Count ; ++i)
            {
                NodeReference nodeRef = selectedNodes[i];
                UngroupRecursively(nodeRef);
                SetNodeInGroupRecursively(nodeRef, groupNodes);
            }

            //set group representative as selection representative
            m.Select(selectedNodes[0].Node);

            return true;
        }

        void UngroupRecursively(NodeReference nodeRef)
        {
            if (nodeRef.Node.IsInGroup)
            {
                //save node previous groups
                var nodeGroup = new List<NodeReference>(nodeRef.Node.GroupNodeRefs);
                m_previousGroupsNodeRefs.Add(nodeGroup);

                //do ungroup
                for (int j = 0 ; j < nodeGroup.Count ; ++j)
                {
                    nodeGroup[j].Node.Ungroup();
                }
            }

            foreach (Node child in nodeRef.Node.Children)
            {
                UngroupRecursively(child.Reference);
            }
        }

        void SetNodeInGroupRecursively(NodeReference nodeRef, List<NodeReference> groupNodes)
        {
            // Each node is added before Group is called, so its group includes itself, and every
            // call passes the same list.
            groupNodes.Add(nodeRef);

            nodeRef.Node.Group(groupNodes);

            foreach (Node child in nodeRef.Node.Children)
            {
                SetNodeInGroupRecursively(child.Reference, groupNodes);
            }
        }

        public void Undo()
        {
            ManipulationsManager m = ManipulationsManager.GetInstance();
            List<NodeReference> selectedNodes = m.SelectedNodeRefs;
            if (selectedNodes.Count <= 0)
            {
                Logger.LogError("Selection is undefined\n", null);
                return;
            }

            // The group to break up is read from the first selected node, which Do made the
            // selection representative.
            List<NodeReference> ownGroup = new List<NodeReference>(selectedNodes[0].Node.GroupNodeRefs);
            if (ownGroup != null && ownGroup.Count > 0)
            {
                for (int i = 0 ; i < ownGroup.Count ; ++i)
                {
                    ownGroup[i].Node.Ungroup();
                }
            }

            // Each saved group is rebuilt by handing its saved list to every one of its members.
            for (int i = 0 ; i < m_previousGroupsNodeRefs.Count ; ++i)
            {
                List<NodeReference> nodeGroup = m_previousGroupsNodeRefs[i];
                for (int j = 0 ; j < nodeGroup.Count ; ++j)
                {
                    nodeGroup[j].Node.Group(nodeGroup);
                }
            }

            // The selection is cleared and then rebuilt node by node from the list read at the
            // start of Undo.
            m.Select(null);
            for (int i = 0 ; i < selectedNodes.Count ; ++i)
            {
                m.AddToSelection(selectedNodes[i].Node);
            }
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}
