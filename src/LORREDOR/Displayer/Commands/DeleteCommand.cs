/*
 * Deletes the selection by marking nodes deleted and keeping each node's visibility from before,
 * so Undo can restore it. With deleteChildren set, each selected node's whole subtree is deleted.
 * Otherwise only the selected node goes, its children move up to its parent, and the old
 * parent-child links are recorded for Undo. A selected AssembledItem takes its own parts with it
 * and re-parents any other children. Deleted nodes are destroyed only when the command is dropped
 * from undo history.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	public class DeleteCommand : ICommand
	{
		static private string m_name = "Delete";

		/// <summary>
		/// Pairs a reference with IsVisible at deletion time, since Undo sets visibility explicitly
		/// when it revives a node.
		/// </summary>
		private class NodeStateBeforeDeletion
		{
			public NodeReference Reference;
			public bool WasVisible;

			public NodeStateBeforeDeletion(NodeReference reference, bool wasVisible)
			{
				Reference = reference;
				WasVisible = wasVisible;
			}
		}

		bool m_deleteChildren;

		List<NodeStateBeforeDeletion> m_deletedNodeStates;
		List<NodeReference> m_previousSelection;
		/// <summary>
		/// Allocated only when children are kept. It maps a former parent's reference to the
		/// children moved away from it. With the default constructor it stays null, and the
		/// null-conditional calls skip it.
		/// </summary>
		Dictionary<NodeReference, List<NodeReference>> m_previousSelectedNodesChildren;

		public DeleteCommand()
		{
			m_deleteChildren = true;
			m_deletedNodeStates = new List<NodeStateBeforeDeletion>();
			m_previousSelectedNodesChildren = null;
		}

		public DeleteCommand(bool deleteChildren)
		{
			m_deleteChildren = deleteChildren;
			m_deletedNodeStates = new List<NodeStateBeforeDeletion>();
			if(!m_deleteChildren) {
				m_previousSelectedNodesChildren = new Dictionary<NodeReference, List<NodeReference>>();
			}
		}

		public string GetName() { return m_name; }

		/// <summary>
		/// A node that is already deleted is not recorded, so Undo will not revive it, but its
		/// descendants are still visited.
		/// </summary>
		private void DeleteRecursively(Node node)
		{
			if(!node.IsDeleted) {
				DeleteNodeReference(node.Reference);
			}

			foreach(Node child in node.AllChildrenCopy) {
				DeleteRecursively(child);
			}
		}

		/// <summary>
		/// A child counts as a part of this assembly when it is flagged as a part and its root is
		/// already in the deleted list; such children are deleted and their own children walked.
		/// Any other item moves to the assembly's parent and is recorded under its old parent.
		/// Example: selected assembly A has part P and a non-part child C, so P is deleted and C
		/// moves to A's parent, listed under A.
		/// </summary>
		private void DeleteAssembledItemRecursivelyAndReparentChildren(NodeReference assembledItemRef, Item item)
		{
			if(item != null && !item.IsDeleted) {
				if(item.Model.IsAssembledItemPart && m_deletedNodeStates.Find(x => x.Reference == item.Model.RootAssembledItem.Reference) != null) {
					DeleteNodeReference(item.Reference);
					foreach(Node childItem in item.AllChildrenCopy) {
						DeleteAssembledItemRecursivelyAndReparentChildren(assembledItemRef, childItem as Item);
					}
				}
				else {
					if(!m_previousSelectedNodesChildren.ContainsKey(item.Parent.Reference)) {
						m_previousSelectedNodesChildren.Add(item.Parent.Reference, new List<NodeReference>());
					}
					m_previousSelectedNodesChildren[item.Parent.Reference].Add(item.Reference);
					item.Parent = assembledItemRef.Node.Parent;
				}
			}
		}

		/// <summary>
		/// Only children not already deleted are moved and recorded, so Undo re-parents just those.
		/// </summary>
		private void ReparentChildren(NodeReference selectedNodeRef, Node parent)
		{
			List<Node> children = selectedNodeRef.Node.AllChildrenCopy;
			if(children != null && children.Count > 0) {
				List<NodeReference> previousChildren = new List<NodeReference>();
				m_previousSelectedNodesChildren?.Add(selectedNodeRef, previousChildren);
				foreach(Node child in children) {
					if(!child.IsDeleted) {
						previousChildren.Add(child.Reference);
						child.Parent = parent;
					}
				}
			}
		}

		public bool Do()
		{
			// Refuses to delete while dragging is enabled.
			if(ManipulationsManager.GetInstance().IsDragEnabled) {
				return false;
			}

			m_previousSelection  = ManipulationsManager.GetInstance().SelectedNodeRefs;
			if(m_previousSelection.Count == 0) {
				return false;
			}

			ManipulationsManager.GetInstance().Select(null);
			GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);

			// Cleared so a redo rebuilds the child map from scratch.
			m_previousSelectedNodesChildren?.Clear();
			for(int i = 0; i < m_previousSelection.Count; i++) {
				NodeReference selectedNodeRef = m_previousSelection[i];

				if(selectedNodeRef != null && selectedNodeRef.Node != null) {
					if(m_deleteChildren) {
						DeleteRecursively(selectedNodeRef.Node);
					}
					else {
						DeleteNodeReference(selectedNodeRef);
						AssembledItem selectedAssembledItem = selectedNodeRef.Node as AssembledItem;
						if(selectedAssembledItem != null) {
							foreach(Node childItem in selectedAssembledItem.AllChildrenCopy) {
								DeleteAssembledItemRecursivelyAndReparentChildren(selectedNodeRef, childItem as Item);
							}
						}
						else {
							ReparentChildren(selectedNodeRef, selectedNodeRef.Node.Parent);
						}
					}

					// The parent's bounds are refreshed only when its m_id is non-negative.
					if(selectedNodeRef.Node.Parent != null && selectedNodeRef.Node.Parent.m_id >= 0) {
						selectedNodeRef.Node.Parent.UpdateBounds(false, true);
					}
				}
			}

			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();

			return true;
		}

		public void Undo()
		{
			foreach(var nodeState in m_deletedNodeStates) {
				if(nodeState != null && nodeState.Reference.Node != null) {
					nodeState.Reference.Node.IsDeleted = false;
					nodeState.Reference.Node.IsVisible = nodeState.WasVisible;
				}

				if(!m_deleteChildren) {
					List<NodeReference> children = null;
					// Children recorded under this node are moved back beneath the revived node.
					if(nodeState != null && m_previousSelectedNodesChildren.TryGetValue(nodeState.Reference, out children)) {
						foreach(NodeReference child in children) {
							child.Node.Parent = nodeState.Reference.Node;
						}
					}
				}
			}

			var manipulationsManager = ManipulationsManager.GetInstance();

			manipulationsManager.Select(null);

			foreach(var nodeRef in m_previousSelection) {
				if(nodeRef != null && nodeRef.Node != null) {
					manipulationsManager.AddToSelection(nodeRef.Node);
					if(nodeRef.Node.Parent != null && nodeRef.Node.Parent.m_id >= 0) {
						nodeRef.Node.Parent.UpdateBounds(false, true);
					}
				}
			}

			// Cleared so the next Do records afresh and a discard sees only that Do's nodes.
			m_deletedNodeStates.Clear();
			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
		}

		/// <summary>
		/// Only nodes still marked deleted are destroyed.
		/// </summary>
		public void OnDiscardFromUndoHistory()
		{
			foreach(NodeStateBeforeDeletion nodeState in m_deletedNodeStates) {
				if(nodeState != null && nodeState.Reference.Node != null && nodeState.Reference.Node.IsDeleted) {
					nodeState.Reference.Node.DestroySelf();
				}
			}
		}

		public void OnDiscardFromRedoHistory() { }

		private void DeleteNodeReference(NodeReference nodeReference)
		{
			m_deletedNodeStates.Add(new NodeStateBeforeDeletion(nodeReference, nodeReference.Node.IsVisible));
			nodeReference.Node.IsDeleted = true;
		}
	}
}
