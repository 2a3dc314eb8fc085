/*
 * Applies a push/pull edit to one node by moving the node origin and setting its asset scale and
 * offset, while its child nodes keep their world positions. The earlier values and the children's
 * local positions are saved in Do for Undo. After each change, the bounds, the push/pull gizmo and
 * the culling are refreshed.
 */
using LORREDOR.Command;
using LORREDOR.Utils;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class PushPullCommand : ICommand
    {
        private static string m_name = "PushPull";

        /// <summary>
        /// The target state, given at construction and applied on every Do.
        /// </summary>
        private Vector3        m_nodePosition;
        private Vector3        m_assetLocalPosition;
        private Vector3        m_assetLocalScale;
        private NodeReference  m_selectedNodeRef;
        private Pickable m_pickable;

        // For undo
        private Vector3        m_assetPreviousLocalPosition;
        private Vector3        m_assetPreviousLocalScale;
        private Vector3        m_nodePreviousWorldPosition;
        /// <summary>
        /// Child local positions, stored by child index. Undo restores them by the same index, so
        /// the node's child list must keep its order and count between Do and Undo.
        /// </summary>
        private Vector3[]      m_pickableNodeChildNodesLocalPos;

        public PushPullCommand() {}
        public PushPullCommand(
            NodeReference nodeRef,
            Vector3 nodePosition,
            Vector3 assetLocalPosition,
            Vector3 assetLocalScale)
        {
            m_selectedNodeRef = nodeRef;
            m_nodePosition = nodePosition;
            m_assetLocalPosition = assetLocalPosition;
            m_assetLocalScale = assetLocalScale;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            // Assembled items are refused, and nothing is recorded.
            if (m_selectedNodeRef.Node is AssembledItem)
            {
                return false;
            }

            m_pickable = m_selectedNodeRef.Node.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;

            m_assetPreviousLocalScale = m_selectedNodeRef.Node.AssetLocalScale;
            m_assetPreviousLocalPosition = m_selectedNodeRef.Node.AssetTransform.localPosition;
            m_nodePreviousWorldPosition = m_selectedNodeRef.Node.Transform.position;

            var childNodes = m_selectedNodeRef.Node.Children;
            m_pickableNodeChildNodesLocalPos = new Vector3[childNodes.Count];
            for (var i = 0; i < childNodes.Count; ++i)
            {
                var node = childNodes[i];
                m_pickableNodeChildNodesLocalPos[i] = node.Transform.localPosition;
                // Each child's new local position is its world offset from the new origin, in the
                // node's axes, so the child stays in place when the node moves.
                node.Transform.localPosition = m_selectedNodeRef.Node.Transform.InverseTransformDirection(
                    node.Transform.position - m_nodePosition);
            }

            m_selectedNodeRef.Node.Transform.position = m_nodePosition;
            m_selectedNodeRef.Node.AssetLocalScale = m_assetLocalScale;
            m_selectedNodeRef.Node.AssetTransform.localPosition = m_assetLocalPosition;

            // If the gizmo is already on this node, it is hidden while the bounds are rebuilt and
            // then updated. Otherwise it is pointed at this node and activated.
            bool isPPGActive = PushPullGizmo.GetInstance().IsActive() &&
                               PushPullGizmo.GetInstance().AffectedNode == m_selectedNodeRef.Node;

            if (isPPGActive)
            {
                PushPullGizmo.GetInstance().HideGizmo();
            }

            if (m_pickable != null)
            {
                m_pickable.RefreshBounds();
            }
            m_selectedNodeRef.Node.UpdateBoundsFull();

            if (isPPGActive)
            {
                PushPullGizmo.GetInstance().UpdateGizmo();
            }
            else
            {
                PushPullGizmo.GetInstance().AffectedNode = m_selectedNodeRef.Node as Item;
                PushPullGizmo.GetInstance().Activate();
            }

            // Culling is refreshed only when a culling manager instance exists.
            if (ContributionCullingManager.GetInstance() != null)
            {
                ContributionCullingManager.GetInstance().RefreshCulling();
            }
            
            return true;
        }

        public void Undo()
        {
            // The saved scale, offset and world position are restored first, then the children's
            // saved local positions.
            m_selectedNodeRef.Node.AssetLocalScale = m_assetPreviousLocalScale;
            m_selectedNodeRef.Node.AssetTransform.localPosition = m_assetPreviousLocalPosition;
            m_selectedNodeRef.Node.Transform.position = m_nodePreviousWorldPosition;

            var childNodes = m_selectedNodeRef.Node.Children;
            for (var i = 0; i < childNodes.Count; ++i)
            {
                var node = childNodes[i];
                node.Transform.localPosition = m_pickableNodeChildNodesLocalPos[i];
            }

            // The gizmo and culling are handled as in Do, so the gizmo ends on this node after
            // Undo as well.
            bool isPPGActive = PushPullGizmo.GetInstance().IsActive() &&
                               PushPullGizmo.GetInstance().AffectedNode == m_selectedNodeRef.Node;

            if (isPPGActive)
            {
                PushPullGizmo.GetInstance().HideGizmo();
            }

            if (m_pickable != null)
            {
                m_pickable.RefreshBounds();
            }
            m_selectedNodeRef.Node.UpdateBoundsFull();

            if (isPPGActive)
            {
                PushPullGizmo.GetInstance().UpdateGizmo();
            }
            else
            {
                PushPullGizmo.GetInstance().AffectedNode = m_selectedNodeRef.Node as Item;
                PushPullGizmo.GetInstance().Activate();
            }

            if (ContributionCullingManager.GetInstance() != null)
            {
                ContributionCullingManager.GetInstance().RefreshCulling();
            }
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}
