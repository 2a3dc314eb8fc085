/*
 * Aligns the current selection as an undoable step. Do hands the selected nodes to the shared
 * AlignGizmo, which moves them. On the first run it also copies the gizmo's processed node
 * references and their earlier positions. Undo writes those positions back by index.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	public class AlignCommand : ICommand
	{
		static private string m_name = "Align";

		AlignMode m_alignMode;
		string m_alignSide;

		List<NodeReference> m_alignedNodes;
		List<Vector3> m_alignedNodesPreviousPositions;
		
		public AlignCommand() {}
		public AlignCommand(AlignMode alignMode, string alignSide) {
			m_alignMode = alignMode;
			m_alignSide = alignSide;

			m_alignedNodes = null;
			m_alignedNodesPreviousPositions = null;
		}

		public string GetName() { return m_name; }

		/// <summary>
		/// An empty selection returns false, so nothing is recorded. On redo the gizmo aligns
		/// again, but the lists captured on the first run are kept, so Undo returns to the
		/// positions from before that first run.
		/// </summary>
		public bool Do()
		{
			List<Node> selection = ManipulationsManager.GetInstance().SelectedNodes;

			if(selection.Count == 0) {
				return false;
			}

			AlignGizmo alignGizmo = AlignGizmo.GetInstance();
			alignGizmo.Align(selection, m_alignMode, m_alignSide);

			if(m_alignedNodes == null) {
				m_alignedNodes = alignGizmo.GetProcessedNodeRefs();
				m_alignedNodesPreviousPositions = alignGizmo.GetProcessedNodesPreviousPositions();
			}

			// The gizmo is reset only after its lists have been read above.
			alignGizmo.ClearData();

			foreach(NodeReference noderef in m_alignedNodes) {
				noderef.Node.UpdateBoundsFull();
			}

			return true;
		}

		public void Undo()
		{
			if(ManipulationsManager.GetInstance().ManipMode == ManipMode.Align) {
				ManipulationsManager.GetInstance().ManipMode = ManipMode.Select;
			}
			
			// Index i of both lists refers to the same node, because both lists were taken from
			// the gizmo together in Do.
			for(int i = 0; i < m_alignedNodes.Count; i++)
			{
				Node node = m_alignedNodes[i].Node;
				node.Transform.position = m_alignedNodesPreviousPositions[i];
				node.UpdateBoundsFull();
			}
		}

		public void OnDiscardFromUndoHistory() { }
		public void OnDiscardFromRedoHistory() { }
	}
}
