/*
 * Records a clone that ManipulationsManager has already made, so the first Do only refreshes the
 * scene item count. The constructor captures the cloned nodes and the selection to return to. Undo
 * marks every clone and its descendants deleted, recording them on the first Undo, and selects
 * that earlier selection. Redo revives the recorded nodes and reselects the clones, which are
 * destroyed only when the command leaves redo history.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	class CloneSelectionCommand : ICommand
	{
		static private string m_name = "CloneSelection";

		List<NodeReference> m_clonedSelection;
		List<NodeReference> m_onCloneSelection;
		List<NodeReference> m_deletedNodeRefs;

		/// <summary>
		/// Must be built after the clone exists, since both lists are read from the manager at this
		/// point.
		/// </summary>
		public CloneSelectionCommand()
		{
			var manipulationsManager = ManipulationsManager.GetInstance();

			m_clonedSelection = manipulationsManager.GetClonedSelection();
			m_onCloneSelection = manipulationsManager.GetOnCloneSelection();

			m_deletedNodeRefs = null;
		}

		public string GetName() { return m_name; }

		public bool Do()
		{
			if(m_clonedSelection == null) {
				Logger.LogError("Issued CloneSelection command while nothing is cloned!\n");
				return false;
			}

			//reform
			if(m_deletedNodeRefs != null) {
				// m_deletedNodeRefs is set only by Undo, so this is the redo path: revive the
				// recorded nodes and select the clones again.
				for(int i = 0; i < m_deletedNodeRefs.Count; i++) {
					m_deletedNodeRefs[i].Node.IsDeleted = false;
				}

				var manipulationsManager = ManipulationsManager.GetInstance();

				manipulationsManager.Select(null);
				for(int i = 0; i < m_clonedSelection.Count; i++) {
					Node node = m_clonedSelection[i].Node;
					manipulationsManager.AddToSelection(node);
				}
			}

			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
			return true;
		}

		/// <summary>
		/// Records the node and then each descendant depth-first; for example, a clone with two
		/// children adds three references.
		/// </summary>
		private void DeleteCloneRecursively(Node node)
		{
			node.IsDeleted = true;
			m_deletedNodeRefs.Add(node.Reference);

			List<Node> children = node.ChildrenCopy;
			for(int i = 0; i < children.Count; i++) {
				DeleteCloneRecursively(children[i]);
			}
		}

		public void Undo()
		{
			ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();
			manipulationsManager.Select(null);

			// The first Undo walks the clone trees. Later Undos reuse the recorded list instead of
			// walking them again.
			if(m_deletedNodeRefs == null) {
				m_deletedNodeRefs = new List<NodeReference>();

				for(int i = 0; i < m_clonedSelection.Count; i++) {
					Node cloneNode = m_clonedSelection[i].Node;
					DeleteCloneRecursively(cloneNode);
				}
			}
			else {
				for(int i = 0; i < m_deletedNodeRefs.Count; i++)
				{
					m_deletedNodeRefs[i].Node.IsDeleted = true;
				}
			}

			for(int i = 0; i < m_onCloneSelection.Count; i++)
			{
				Node node = m_onCloneSelection[i].Node;
				manipulationsManager.AddToSelection(node);
			}

			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
		}

		public void OnDiscardFromUndoHistory() { }

		public void OnDiscardFromRedoHistory()
		{
			if(m_clonedSelection != null) {
				for(int i = 0; i < m_clonedSelection.Count; i++) {
					NodeReference nodeReference = m_clonedSelection[i];
					if(nodeReference.Node != null) {
						nodeReference.Node.DestroyRecursively(false);
					}
				}
			}
		}
	}
}
