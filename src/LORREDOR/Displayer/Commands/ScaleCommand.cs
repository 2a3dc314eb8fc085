/*
 * Undoable command that multiplies the asset local scale of each selected node, component by
 * component, by a given vector. Do saves every node's previous scale in selection order. Undo
 * writes those scales back to the current selection by the same index.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class ScaleCommand : Command.ICommand
    {
        private static string m_name = "Scale";

        private Vector3 m_scale;
        
        private Vector3[] m_previousLocalScales;
        
        public ScaleCommand() { }

        public ScaleCommand(Vector3 scale)
        {
            m_scale = scale;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (selectedNodes.Count == 0)
            {
                return false;
            }

            //memorize scales
            m_previousLocalScales = new Vector3[selectedNodes.Count];
            // The saved array is recreated on each Do, so a redo records the current scales before
            // multiplying again.
            for (int nodeIndex = 0; nodeIndex < selectedNodes.Count; ++nodeIndex)
            {
                Node node = selectedNodes[nodeIndex];

                Vector3 localScale = node.AssetLocalScale;
                m_previousLocalScales[nodeIndex] = localScale;

                // Component-wise product: scale (1, 2, 1) with factor (2, 0.5, 1) gives (2, 1, 1).
                localScale.Scale(m_scale);
                node.AssetLocalScale = localScale;

                // Bounds are refreshed after each node changes so they match its new scale.
                node.UpdateBoundsFull();
            }

            return true;
        }

        public void Undo()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            // Walks the current selection, so its count and order must match what Do saw for each
            // node to receive its own saved scale.
            for (int nodeIndex = 0; nodeIndex < selectedNodes.Count; ++nodeIndex)
            {
                Node node = selectedNodes[nodeIndex];
                node.AssetLocalScale = m_previousLocalScales[nodeIndex];

                node.UpdateBoundsFull();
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
