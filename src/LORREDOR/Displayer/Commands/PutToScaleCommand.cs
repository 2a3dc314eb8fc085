/*
 * Multiplies a node's asset scale by a factor, and Undo divides by the same factor, refreshing the
 * bounds each time.
 */
using LORREDOR.Command;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class PutToScaleCommand : ICommand
    {
        private static string m_name = "PutToScale";

        private NodeReference m_nodeRef;
        private float m_scaleFactor;
        private Vector3 m_previousScale;

        public PutToScaleCommand(){}

        public PutToScaleCommand(Node node, float scaleFactor)
        {
            // A null node is stored as a null reference, so Do reports failure instead of
            // throwing.
            m_nodeRef = node != null ? node.Reference : null;
            m_scaleFactor = scaleFactor;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_nodeRef == null || m_nodeRef.Node == null)
            {
                Logger.LogError("Node is undefined\n");
                return false;
            }

            // A NaN factor is rejected. Other values, including zero and negative factors, pass
            // this check.
            if (float.IsNaN(m_scaleFactor))
            {
                Logger.LogError("Scale factor is not a number\n");
                return false;
            }

            // Worked example: a factor of 2 turns a scale of (1,1,1) into (2,2,2), and Undo
            // multiplies by 0.5 to return it to (1,1,1).
            m_nodeRef.Node.AssetLocalScale *= m_scaleFactor;

            // The pickable's bounds are refreshed before the node's full bounds are rebuilt, in
            // the same order as in Undo.
            var pickable = m_nodeRef.Node.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
            }
            m_nodeRef.Node.UpdateBoundsFull();
            
            return true;
        }

        public void Undo()
        {
            float invertedScale = 1.0f / m_scaleFactor;
            m_nodeRef.Node.AssetLocalScale *= invertedScale;
            
            var pickable = m_nodeRef.Node.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
            }
            m_nodeRef.Node.UpdateBoundsFull();
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        public void OnDiscardFromRedoHistory()
        {
        }
    }
}
