/*
 * Breaks selected Composite3dItem roots apart. Each root's direct Item children move up to the
 * root's parent and are selected, the assembled-part flag is cleared through their subtrees and
 * recorded per root, and the root is marked deleted rather than destroyed. Redo and Undo replay or
 * reverse that per-root record instead of walking the tree again. Roots are destroyed for good
 * only when the command is dropped from undo history, and IsDone reports whether the first Do
 * broke anything.
 */
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Command;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	public class BreakCompositeCommand : ISynchronizedCommand
	{
		static public string m_name = "BreakComposite";

		List<NodeReference> m_previousSelectedNodeRefs;
		/// <summary>
		/// Keyed by composite root reference; each list holds the parts whose flag was cleared
		/// under that root. It stays null until some composite is broken, which Do uses to detect
		/// that the selection held no composite.
		/// </summary>
		Dictionary<NodeReference, List<NodeReference>> m_compositesPartNodes;
		List<NodeReference> m_nodesWithStockRefs;
		List<NodeReference> m_createdStockNodeRefs;
		bool m_isDone;

		public BreakCompositeCommand() { }

		public string GetName() { return m_name; }

		/// <summary>
		/// Clears the part flag on each Item and records it under compositeRoot. Recursion stops at
		/// a nested Composite3dItem, which only recalculates its bounds. A nested composite is
		/// itself unflagged if it was a part, but its own children keep their flags.
		/// </summary>
		private void UnsetCompositePartRecursively(Node node, Composite3dItem compositeRoot)
		{
			Item item = node as Item;
			if(item != null && item.Model.IsAssembledItemPart) {
				item.Model.SetAssembledItemPart(false, null);
				m_compositesPartNodes[compositeRoot.Reference].Add(item.Reference);
			}

			if(item is Composite3dItem) {
				((Composite3dItem)item).RecalculateBounds();
				return;
			}
			else {
				List<Node> children = node.Children;
				for(int i = 0; i < children.Count; i++) {
					UnsetCompositePartRecursively(children[i], compositeRoot);
				}
			}
		}

		public bool Do()
		{
			var manipulationsManager = ManipulationsManager.GetInstance();

			// First run: capture the selection, clear it, then break. If no composite was found,
			// the earlier selection is put back and false is returned, so the command is not kept
			// as done.
			if(!m_isDone) {
				m_previousSelectedNodeRefs = manipulationsManager.SelectedNodeRefs;
				if(m_previousSelectedNodeRefs.Count == 0) {
					return false;
				}

				manipulationsManager.Select(null);
				BreakSelection();

				if(m_compositesPartNodes == null && m_nodesWithStockRefs == null) {
					RestorePreviousSelection();
					return false;
				}

				m_isDone = true;
			}
			else {
				// Redo replays the recorded state. Every part is unflagged again, but only parts
				// still parented directly to the root move to the root's parent and are selected,
				// so deeper parts stay where they are.
				manipulationsManager.Select(null);
				if(m_compositesPartNodes != null) {
					foreach(var pair in m_compositesPartNodes) {
						var root = pair.Key.Node as Composite3dItem;
						var nodeRefs = pair.Value;
						root.IsDeleted = true;
						for(int i = 0; i < nodeRefs.Count; i++) {
							Item item = nodeRefs[i].Node as Item;
							if(item != null) {
								item.Model.SetAssembledItemPart(false, null);
								if(item.Parent == root) {
									item.Parent = root.Parent;
									manipulationsManager.AddToSelection(item);
								}
							}
						}
					}
				}

				if(m_nodesWithStockRefs != null) {
					for(int i = 0; i < m_nodesWithStockRefs.Count; i++) {
						m_nodesWithStockRefs[i].Node.IsDeleted = true;
					}
				}

				if(m_createdStockNodeRefs != null) {
					for(int i = 0; i < m_createdStockNodeRefs.Count; i++) {
						var node = m_createdStockNodeRefs[i].Node;
						node.IsDeleted = false;

						manipulationsManager.AddToSelection(node);
					}
				}
				
			}

			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
			return true;
		}

		private void BreakSelection()
		{
			for(int i = 0; i < m_previousSelectedNodeRefs.Count; i++) {
				Node node = m_previousSelectedNodeRefs[i].Node;
				if(node != null && node is Composite3dItem) {
					Composite3dItem compositeItem = node as Composite3dItem;
					BreakComposite3dItem(compositeItem);
				}
			}
		}

		/// <summary>
		/// The ContainsKey guard makes a root listed twice break only once. ChildrenCopy is
		/// iterated because re-parenting children below changes the root's own child list.
		/// </summary>
		private void BreakComposite3dItem(Composite3dItem compositeRoot)
		{
			if(m_compositesPartNodes == null) {
				m_compositesPartNodes = new Dictionary<NodeReference, List<NodeReference>>();
			}
			if(m_compositesPartNodes.ContainsKey(compositeRoot.Reference)) {
				return;
			}
			m_compositesPartNodes.Add(compositeRoot.Reference, new List<NodeReference>());

			List<Node> children = compositeRoot.ChildrenCopy;
			for(int i = 0; i < children.Count; i++) {
				Item item = children[i] as Item;
				if(item != null) {
					// The child is moved out from under the root first, then its subtree is
					// unflagged, then it joins the selection.
					item.Parent = compositeRoot.Parent;
					UnsetCompositePartRecursively(item, compositeRoot);
					ManipulationsManager.GetInstance().AddToSelection(item);
				}
			}

			compositeRoot.IsDeleted = true;
		}

		private void RestorePreviousSelection()
		{
			var manipulationsManager = ManipulationsManager.GetInstance();
			manipulationsManager.Select(null);
			for(int i = 0; i < m_previousSelectedNodeRefs.Count; i++) {
				manipulationsManager.AddToSelection(m_previousSelectedNodeRefs[i].Node);
			}
		}

		public void Undo()
		{
			var manipulationsManager = ManipulationsManager.GetInstance();

			// Only parts now sitting directly under the root's parent are moved back under the
			// root. Every recorded part gets its flag and root reference set again.
			if(m_compositesPartNodes != null) {
				foreach(var pair in m_compositesPartNodes) {
					var root = pair.Key.Node as Composite3dItem;
					var nodeRefs = pair.Value;
					root.IsDeleted = false;
					for(int i = 0; i < nodeRefs.Count; i++) {
						Item item = nodeRefs[i].Node as Item;
						if(item != null) {
							if(item.Parent == root.Parent) {
								item.Parent = root;
							}
							item.Model.SetAssembledItemPart(true, root.Reference);
						}
					}
				}
			}

			if(m_nodesWithStockRefs != null) {
				for(int i = 0; i < m_nodesWithStockRefs.Count; i++) {
					m_nodesWithStockRefs[i].Node.IsDeleted = false;
				}
			}

			if(m_createdStockNodeRefs != null) {
				for(int i = 0; i < m_createdStockNodeRefs.Count; i++) {
					m_createdStockNodeRefs[i].Node.IsDeleted = true;
				}
			}

			// Replaces the broken-out parts in the selection with the selection captured on the
			// first Do.
			RestorePreviousSelection();
			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
		}

		/// <summary>
		/// Roots marked deleted in Do can no longer come back once undo is gone, so they are
		/// destroyed here.
		/// </summary>
		public void OnDiscardFromUndoHistory()
		{
			if(m_compositesPartNodes != null) {
				foreach(var pair in m_compositesPartNodes) {
					var root = pair.Key.Node as Composite3dItem;
					if(root != null) {
						root.DestroySelf();
					}
				}
			}
			if(m_nodesWithStockRefs != null) {
				for(int i = 0; i < m_nodesWithStockRefs.Count; i++) {
					m_nodesWithStockRefs[i].Node.DestroySelf();
				}
			}
		}

		public void OnDiscardFromRedoHistory()
		{
			if(m_createdStockNodeRefs != null) {
				for(int i = 0; i < m_createdStockNodeRefs.Count; i++) {
					m_createdStockNodeRefs[i].Node.DestroySelf();
				}
			}
		}

		public bool IsDone()
		{
			return m_isDone;
		}
	}
}
