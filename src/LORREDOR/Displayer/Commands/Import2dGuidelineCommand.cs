/*
 * Fetches a guideline source with an asynchronous request and builds items from it under a parent.
 * The importer is chosen by the parent's type, and the callback records the nodes it loaded. The
 * first Do starts the load and returns at once, and IsDone stays false until Done runs on the
 * success, empty or failure path. Undo marks the loaded nodes and their descendants as deleted, a
 * later Do marks them as not deleted again, and dropping the command from redo history destroys
 * the nodes the last Undo deleted.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using LORREDOR.UI.Interface;
using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// Command to import a guideline into the current scene. 
    /// </summary>
    public class Import2dGuidelineCommand : ISynchronizedCommand, ICommand
    {
        private static string      m_name = "Import2dGuideline";

        private string              _guidelineId;
        private Vector3             _position;
        private Quaternion          _rotation;
        private Node                _parent;
        /// <summary>
        /// This flag is false until Done runs, and it switches Do from starting the import to redo.
        /// </summary>
        private bool                _isGuidelineLoaded;
        private GameObject          _loadingIcon;
        /// <summary>
        /// This list is filled only by the loader callback.
        /// </summary>
        private List<NodeReference> _createdBayNodeRefs = new List<NodeReference>();
        /// <summary>
        /// This list is rebuilt on each Undo.
        /// </summary>
        private List<NodeReference> _deletedNodesRefs   = new List<NodeReference>();

        public Import2dGuidelineCommand() { }

        public Import2dGuidelineCommand(string guidelineId, Vector3 position, Quaternion rotation, Node parent)
        {
            this._guidelineId       = guidelineId;
            this._position          = position;
            this._rotation          = rotation;
            this._parent            = parent;
            this._isGuidelineLoaded = false;
        }

        public string GetName() {
            return m_name;
        }

        void DeleteRecursively(Node node)
        {
            // Only nodes not already deleted are recorded, so redo does not restore nodes that
            // were deleted by other means.
            if (!node.IsDeleted)
            {
                node.IsDeleted = true;
                _deletedNodesRefs.Add(node.Reference);
            }
            foreach (Node child in node.ChildrenCopy)
            {
                DeleteRecursively(child);
            }
        }

        public bool Do()
        {
            // On the first call the load is requested and true is returned at once; the result
            // comes in through the callbacks.
            if (!IsDone())
            {
                _loadingIcon = UIMainController.Instance.LoadingWheelController.Create(this._position);
                ServicesManager.GetInstance().GetGuidelineSource(_guidelineId, OnGuidelineSourceReceived);
            }
            else
            {
                // Redo path: the nodes that the last Undo deleted are restored.
                foreach (NodeReference nodeRef in _deletedNodesRefs)
                {
                    if (nodeRef != null)
                        nodeRef.Node.IsDeleted = false;
                }
            }
            return true;
        }

        public void Undo()
        {
            // The list is cleared so it holds only what this Undo deletes.
            _deletedNodesRefs.Clear();
            foreach (NodeReference nodeRef in _createdBayNodeRefs)
            {
                DeleteRecursively(nodeRef.Node);
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            // Only the references are dropped here; the nodes stay in the scene.
            _createdBayNodeRefs.Clear();
        }

        public void OnDiscardFromRedoHistory()
        {
            foreach (NodeReference nodeRef in _deletedNodesRefs)
            {
                // The nodes the last Undo marked deleted are destroyed for good.
                if (nodeRef != null && nodeRef.Node != null)
                    nodeRef.Node.DestroySelf(true);
            }
        }

        public bool IsDone()
        {
            return _isGuidelineLoaded;
        }

        private async void OnGuidelineSourceReceived(string source)
        {
            // A null source shows the empty-guideline warning and finishes with no nodes created.
            if (source == null)
            {
                NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "notification.emptyGuideline"), NotificationSkin.Basic);
                Done();
                return;
            }
            try
            {
                // A G2dMappingItem parent uses the smart importer, and a Fixture3DItem parent uses
                // the fixture importer. Any other parent, null included, uses the bay creator,
                // which alone gets the position and rotation.
                if (_parent is G2dMappingItem g2dMapping)
                {
                    SmartImporterOfItems smartImporter = new SmartImporterOfItems(source, _guidelineId, g2dMapping, OnGuidelineLoadedCallback);
                    await smartImporter.Import();
                }
                else if (_parent is Fixture3DItem fixture3D)
                {
                    Fixture3DItemsImporter fixture3DItemsImporter = new Fixture3DItemsImporter(source, _guidelineId, fixture3D, OnGuidelineLoadedCallback);
                    await fixture3DItemsImporter.Import();
                }

                else
                {
                    BayItemsCreator bayItemsCreator = new BayItemsCreator(source, _guidelineId, BayProvenanceType.GUIDELINE2D, _parent, _position, _rotation, OnGuidelineLoadedCallback);
                    await bayItemsCreator.Create();
                }
            }
            catch (EmptyOrNullBaysException e)
            {
                // An empty-bays failure is logged and gives the same warning as a null source.
                Logger.LogError(e.ToString());
                NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "notification.emptyGuideline"), NotificationSkin.Basic);
                Done();
            }
            catch (Exception e)
            {
                // Any other exception is logged and the command still finishes through Done.
                Logger.LogError(e.ToString());
                Done();
            }
        }

        private void OnGuidelineLoadedCallback(ItemLoadInfo loadInfo)
        {
            // A null or empty loaded list leaves nothing for Undo to delete, but Done still runs.
            if (loadInfo.loadedNodes != null && loadInfo.loadedNodes.Count > 0)
            {
                foreach (Node node in loadInfo.loadedNodes)
                {
                    _createdBayNodeRefs.Add(node.Reference);
                }
            }

            if (_parent != null)
            {
                // If the first visible pickable under the parent is selected, its selection root
                // is unselected and selected again after the import.
                Pickable itemFound = _parent.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
                if (itemFound != null && itemFound.Selected)
                {
                    Pickable selectionRoot = itemFound.GetSelectionRoot();
                    selectionRoot.Unselect();
                    selectionRoot.Select();
                }
            }

            Done();
        }

        private void Done()
        {
            // The loading icon is destroyed and the command is marked done.
            UnityEngine.Object.Destroy(_loadingIcon);
            _isGuidelineLoaded = true;
        }
    }
}
