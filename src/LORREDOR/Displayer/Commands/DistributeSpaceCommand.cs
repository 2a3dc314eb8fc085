/*
 * Spreads the selected nodes out along the named side as an undoable step, using the shared
 * SpacingGizmo. The first Do copies the gizmo's processed node references and their earlier
 * positions before resetting the gizmo. Redo distributes again but keeps the first capture. Undo
 * writes those positions back by index and refreshes each node's bounds.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	public class DistributeSpaceCommand : ICommand
	{
		static private string m_name = "DistributeSpace";

		string m_distributeSideName;
		List<NodeReference> m_processedNodes;
		List<Vector3> m_processedNodesPreviousPositions;
		private bool m_overrideSortingBySize;

		public DistributeSpaceCommand() { }

		public DistributeSpaceCommand(string distributeSpaceSideName, bool overrideSortingBySize = false)
		{
			m_distributeSideName = distributeSpaceSideName;
			m_processedNodes = null;
			m_processedNodesPreviousPositions = null;
			m_overrideSortingBySize = overrideSortingBySize;
		}

		public string GetName() { return m_name; }

		/// <summary>
		/// An empty selection returns false. The sort-by-size override is passed through to the
		/// gizmo unchanged.
		/// </summary>
		public bool Do()
		{
			List<Node> selection = ManipulationsManager.GetInstance().SelectedNodes;
			if(selection.Count == 0) {
				return false;
			}

			SpacingGizmo spacingGizmo = SpacingGizmo.GetInstance();
			spacingGizmo.Distribute(selection, m_distributeSideName, m_overrideSortingBySize);

			if(m_processedNodes == null) {
				m_processedNodes = spacingGizmo.GetProcessedNodeRefs();
				m_processedNodesPreviousPositions = spacingGizmo.GetProcessedNodesPreviousPositions();
			}
			// Reset only after the processed lists have been read above.
			spacingGizmo.ClearData();

			foreach(var node in m_processedNodes) {
				node.Node.UpdateBoundsFull();
			}

			return true;
		}

		public void Undo()
		{
			// Leaves Spacing manipulation mode for Select before positions are restored.
			if(ManipulationsManager.GetInstance().ManipMode == ManipMode.Spacing) {
				ManipulationsManager.GetInstance().ManipMode = ManipMode.Select;
			}

			// Entry i of both lists belongs to the same node, since both were taken from the gizmo
			// together.
			for(int i = 0; i < m_processedNodes.Count; i++) {
				NodeReference itemRef = m_processedNodes[i];
				itemRef.Node.Transform.position = m_processedNodesPreviousPositions[i];
				itemRef.Node.UpdateBoundsFull();
			}
		}

		public void OnDiscardFromUndoHistory() { }
		public void OnDiscardFromRedoHistory() { }
	}
}
