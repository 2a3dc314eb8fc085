/*
 * Creates a library item at a given position and rotation under an optional parent, loading it
 * asynchronously. The first Do either requests a 2D fixture's source text and builds bays from it,
 * or spawns a dummy GameObject whose DummyLibItem loads the entry. Both paths end in
 * OnItemLoadedCallback, which records the created nodes, applies drop handling and optional
 * snapping, and raises OnDone. IsDone stays false until that callback runs. Undo marks the created
 * nodes deleted and redo revives exactly those; they are destroyed when the command leaves redo
 * history.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Command;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	public class CreateItemCommand : ISynchronizedCommand
	{
		static private string m_name = "CreateItem";

		string m_libEntryId;
		bool _is2DFixture;
		string _sourceUrl;
		Vector3 m_position;
		Quaternion m_rotation;
		Node m_parent;
		
		DropSnapType m_dropType;
		public event Action<Items.ItemLoadInfo> OnDone;

		private SnapCollider _snapCollider;
		bool m_isItemLoaded;
		GameObject m_loadingIcon;
		bool m_showLoadingIcon = true;

		List<NodeReference> m_createdNodeRefs;
		/// <summary>
		/// Holds only nodes that this command's Undo switched to deleted, so redo does not revive
		/// nodes that were already deleted before Undo.
		/// </summary>
		List<NodeReference> m_disabledNodeRefs;

		public CreateItemCommand() { }

		public CreateItemCommand(string libEntryId, bool is2DFixture, string sourceUrl, Vector3 position, Quaternion rotation, Node parent, DropSnapType dropType, bool showLoadingIcon = true, SnapCollider snapCollider = null)
		{
			m_libEntryId = libEntryId;
			_is2DFixture = is2DFixture;
			_sourceUrl = sourceUrl;

			m_position = position;
			m_rotation = rotation;
			m_parent = parent;
			m_dropType = dropType;

			m_isItemLoaded = false;

			m_createdNodeRefs = null;
			m_disabledNodeRefs = new List<NodeReference>();

			m_showLoadingIcon = showLoadingIcon;
			_snapCollider = snapCollider;
		}

		public string GetName() { return m_name; }

		private void DeactivateRecursively(Node node)
		{
			if(!node.IsDeleted) {
				node.IsDeleted = true;
				m_disabledNodeRefs.Add(node.Reference);
			}

			foreach(Node child in node.ChildrenCopy) {
				DeactivateRecursively(child);
			}
		}

		/// <summary>
		/// A 2D fixture without a source URL shows a warning and fails at once.
		/// </summary>
		public bool Do()
		{
			if(_is2DFixture && _sourceUrl == null) {
				NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "notification.emptyFixture", 4), NotificationSkin.Basic, true, -1);
				return false;
			}

			// m_createdNodeRefs stays null until the load callback runs, so this branch starts the
			// load. Afterwards it is a list, which is empty when loading failed, and then redo
			// returns false.
			if(m_createdNodeRefs == null) {
				if(m_showLoadingIcon) {
					m_loadingIcon = UIMainController.Instance.LoadingWheelController.Create(m_position);
				}

				if(_is2DFixture) {
					ServicesManager.GetInstance().RequestTextFile(_sourceUrl, OnFixtureSourceReceived);
				} else {
					//Create dummy item 
					var itemGO = new GameObject("dummy");
					if(m_parent != null) {
						itemGO.transform.parent = m_parent.Transform;
					}

					itemGO.transform.position = m_position;
					itemGO.transform.rotation = m_rotation;

					var dummyItem = itemGO.AddComponent<DummyLibItem>();
					var model = new DummyLibItemModel();

					model.ExternalId = m_libEntryId;
					model.DropSnapType = m_dropType;

					dummyItem.Init(-1, model);
					dummyItem.AddOnLoadedCallback(OnItemLoadedCallback);
				}
			}
			else {
				if(m_createdNodeRefs.Count == 0) {
					return false;
				}

				foreach(NodeReference noderef in m_disabledNodeRefs) {
					noderef.Node.IsDeleted = false;
				}

				UpdateSelectionBounds();
				UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
			}

			return true;
		}

		/// <summary>
		/// An async void handler, so failures are caught here. Both catch blocks still call the
		/// load callback with no item, which removes the loading icon, marks the command loaded and
		/// leaves the created list empty.
		/// </summary>
		private async void OnFixtureSourceReceived(string source)
		{
			try {
				var creator = new BayItemsCreator(source, m_libEntryId, BayProvenanceType.FIXTURE2D, m_parent, m_position, m_rotation, OnItemLoadedCallback);
				await creator.Create();
			}
			catch (EmptyOrNullBaysException e) {
				Logger.LogError(e.ToString());
				NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "notification.emptyFixture", 4), NotificationSkin.Basic, true, -1);
				OnItemLoadedCallback(new Items.ItemLoadInfo((Item)null));
			}
			catch (Exception e) {
				Logger.LogError(e.ToString());
				OnItemLoadedCallback(new Items.ItemLoadInfo((Item)null));
			}
		}

		public void Undo()
		{
			// Cleared so the list holds only what this Undo disables, which is exactly what redo
			// revives.
			m_disabledNodeRefs.Clear();
			if(m_createdNodeRefs != null) {
				foreach(NodeReference nodeRef in m_createdNodeRefs)
				{
					// Nodes already about to be destroyed are skipped.
					if(nodeRef != null && nodeRef.Node != null && !nodeRef.Node.IsAboutToBeDestroyed)
					{
						DeactivateRecursively(nodeRef.Node);
					}
				}
			}

			UpdateSelectionBounds();
			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
		}

		public void OnDiscardFromUndoHistory() { }

		public void OnDiscardFromRedoHistory()
		{
			if(m_disabledNodeRefs != null) {
				foreach(var nodeRef in m_disabledNodeRefs) {
					if(nodeRef != null && nodeRef.Node != null) {
						nodeRef.Node.DestroySelf();
					}
				}
			}
		}

		public bool IsDone()
		{
			return m_isItemLoaded;
		}

		/// <summary>
		/// Both load paths finish here. It sets the loaded flag that IsDone reports and rebuilds
		/// the created list from the loaded nodes; with no loaded nodes the list stays empty.
		/// </summary>
		void OnItemLoadedCallback(Items.ItemLoadInfo loadInfo)
		{
			if(m_showLoadingIcon) {
				UnityEngine.Object.Destroy(m_loadingIcon);
			}
			m_isItemLoaded = true;

			m_createdNodeRefs = new List<NodeReference>();
			if(loadInfo?.loadedNodes != null && loadInfo.loadedNodes.Count > 0) {
				foreach(Node node in loadInfo.loadedNodes) {
					m_createdNodeRefs.Add(node.Reference);
				}
			}
			UnityEngine.Debug.Log("Created node refs " + m_createdNodeRefs.Count);

			//important!  dropType is already added to item model when we called Item.Init(),
			//but we need to rectify this when item didn't exist in scene before it was drag-and-dropped
			//and, therefore, ItemModel was not rectified according to dropType.
			if (!(loadInfo?.loadedItem is Composite3dItem)) {
				foreach(var nodeRef in m_createdNodeRefs) {
					Item item = nodeRef.Node as Item;
					if(item != null) {
						item.OnDrop(m_dropType, m_parent);
					}
				}
			}

			// Snapping is tried only when a snap collider was given and an item was loaded; that
			// item's bounds are then refreshed.
			if (_snapCollider != null && loadInfo?.loadedItem != null)
			{
				_snapCollider.TrySnap(loadInfo.loadedItem);
				loadInfo.loadedItem.UpdateBounds();
			}

			UpdateSelectionBounds();
			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
			OnDone?.Invoke(loadInfo);
		}

		/// <summary>
		/// When the parent's first visible pickable is selected, its selection root is unselected
		/// and selected again, so the selection bounds reflect the added or removed children.
		/// </summary>
		private void UpdateSelectionBounds()
		{
			Pickable parentPickable = m_parent?.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
			if(parentPickable != null && parentPickable.Selected) {
				Pickable selectionRoot = parentPickable.GetSelectionRoot();
				selectionRoot.Unselect();
				selectionRoot.Select();
			}
		}
	}
}
