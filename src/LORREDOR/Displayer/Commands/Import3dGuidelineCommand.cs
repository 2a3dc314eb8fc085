/*
 * Imports a 3D guideline document. It fetches the source, merges it into the scene, loads it under
 * an optional parent item and waits for the scene-loaded callback. When the load succeeds, it
 * finds the created root nodes by reading the internalId of each entry under /Document/children,
 * and finds the created rulers by comparing ruler ids with those taken before the load. Undo marks
 * those nodes and rulers deleted, a later Do reverses that, and dropping the command from redo
 * history destroys the root nodes with their subtrees.
 */
using System.Collections.Generic;
using LORREDOR.UI.Interface;
using LORREDOR.Command;
using System.Xml;
using System.Xml.XPath;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class Import3dGuidelineCommand : ISynchronizedCommand, ICommand
    {
        public static string    m_name = "Import3dGuideline";
        private string          m_guidelineId;
        private Vector3         m_position;
        private NodeReference   m_parentNodeRef;
        private bool            m_isGuidelineLoaded;
        private GameObject      m_loadingIcon;
        /// <summary>
        /// The document string is held only between the arrival of the source and the loaded
        /// callback, which sets it to null.
        /// </summary>
        private string          m_documentString;

        private List<NodeReference>    m_createdRootNodeRefs;
        /// <summary>
        /// This list is null except between an Undo and the next redo.
        /// </summary>
        private List<NodeReference>    m_disabledNodesRefs;

        /// <summary>
        /// These are the ruler ids that exist before the import, and the created rulers are found
        /// by comparing against them.
        /// </summary>
        private List<int> _existingRulers;
        private List<int> _createdRulers;

        public Import3dGuidelineCommand() { }
        public Import3dGuidelineCommand(string guidelineId, Vector3 position, Node parentNode)
        {
            m_guidelineId       = guidelineId;
            m_position          = position;
            m_parentNodeRef     = parentNode != null ? parentNode.Reference : null;
            m_isGuidelineLoaded = false;
            m_loadingIcon       = null;
        }

        public bool IsDone()
        {
            return m_isGuidelineLoaded;
        }

        public string GetName() {
            return m_name;
        }

        public bool Do()
        {
            // On the first run the rulers are recorded before the request goes out, so rulers made
            // by the import are not in the list.
            if (m_isGuidelineLoaded == false)
            {
                m_loadingIcon = UIMainController.Instance.LoadingWheelController.Create(m_position);
                _existingRulers = GetSceneRulerIds();
                ServicesManager.GetInstance().GetGuidelineSource(m_guidelineId, OnSourceAvailable);
            }
            else
            {
                // Redo path: nodes are restored and the list is set back to null.
                if (m_disabledNodesRefs != null)
                {
                    foreach (NodeReference noderef in m_disabledNodesRefs)
                    {
                        if (noderef != null)
                            noderef.Node.IsDeleted = false;
                    }
                    m_disabledNodesRefs.Clear();
                    m_disabledNodesRefs = null;
                }

                //If we've already loaded we may have removed some rulers
                if (_createdRulers != null && _createdRulers.Count > 0)
                {
                    foreach (int rulerId in _createdRulers)
                    {
                        // Unhide the rulers
                        HUDRuler ruler = HUDRuler.GetRuler(rulerId);
                        // Each ruler hidden by Undo is shown again.
                        ruler.IsDeleted = false;
                    }
                }
            }
            return true;
        }


        private void OnSourceAvailable(string documentString)
        {
            if (string.IsNullOrEmpty(documentString))
            {
                // Null and empty documents are logged differently. Both show the warning, mark the
                // command loaded and remove the icon, with nothing imported.
                if (documentString == null)
                {
                    Logger.LogError("Guideline : " + m_guidelineId + " document is undefined\n", null);
                }
                else
                {
                    Logger.LogWarning("Requested guideline is empty, nothing to import");
                }
                NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning,"notification.emptyGuideline"), NotificationSkin.Basic);
                m_isGuidelineLoaded = true;
                if (m_loadingIcon != null)
                {
                    Object.Destroy(m_loadingIcon);
                }
                return;
            }

            m_documentString = documentString;

            // If the parent is an Item, the drop point is turned into its local space, and
            // otherwise zero is used. For example, an unrotated, unscaled parent at (10,0,0) with
            // a drop point of (12,0,0) gives (2,0,0).
            var parentPosition = Vector3.zero;
            Item parentItem    = m_parentNodeRef?.Node as Item;
            if (parentItem != null)
            {
                parentPosition = parentItem.Transform.InverseTransformPoint(m_position);
            }

            SceneManager sceneManager = SceneManager.GetInstance();
            var offsetCameraPosition    = Vector3.zero;
            // The document string and the camera offset are passed by reference. FindRootNodes
            // later parses whatever text the merge and load leave in the field.
            sceneManager.MergeExternal3DDocument(ref m_documentString, ref offsetCameraPosition, new List<string> { "/Document/globals/cameras" });

            sceneManager.LoadImportedGuidelineFromSource(ref m_documentString, parentItem, parentPosition, offsetCameraPosition, m_guidelineId);
            // The callback is registered after loading has started, and OnGuidelineLoaded removes
            // it.
            sceneManager.AddOnSceneItemsLoadedCallback(OnGuidelineLoaded);
        }

        void FindRootNodes()
        {
            var doc = new XmlDocument();
            // With no resolver set, external entities and DTDs are not fetched while parsing.
            doc.XmlResolver = null;
            doc.LoadXml(m_documentString);

            var root =doc.CreateNavigator();
            XPathNavigator docNode = root.SelectSingleNode("/Document/children");
            if (docNode != null)
            {
                // Each direct child of /Document/children names a root by its internalId
                // attribute; for example, internalId="42" is looked up with GetNode(42).
                var internalIdAttributes = docNode.Select("./*/@internalId");
                if (internalIdAttributes.Count > 0)
                {
                    // The list is created only when at least one attribute exists, and otherwise
                    // stays null, so Undo has no nodes to hide.
                    m_createdRootNodeRefs = new List<NodeReference>();
                    SceneManager sceneManager = SceneManager.GetInstance();
                    while (internalIdAttributes.MoveNext())
                    {
                        var rootValue = internalIdAttributes.Current.Value;
                        // Ids that cannot be parsed are logged and skipped, and ids with no
                        // matching node are skipped without a message.
                        if (int.TryParse(rootValue, out int internalId))
                        {
                            Node newRootNode = sceneManager.GetNode(internalId);
                            if (newRootNode != null)
                            {
                                m_createdRootNodeRefs.Add(newRootNode.Reference);
                            }
                        }
                        else
                        {
                            Logger.LogError("Unable to parse internalId : " + rootValue + "\n");
                        }
                    }
                }
                else
                {
                    Logger.LogError("Unable to find internalId on item nodes\n");
                    NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "notification.emptyGuideline"), NotificationSkin.Basic);
                }
            }
            else
            {
                // Without a children element, a critical log is written and no roots are recorded.
                Logger.LogCritical("Cannot find Document node in scene XML " + m_documentString);
            }
        }

        private List<int> GetSceneRulerIds()
        {
            List<int> rulerIds = new List<int>();
            foreach (HUDRuler ruler in HUDRuler.GetAll())
            {
                rulerIds.Add(ruler.Id);
            }
            return rulerIds;
        }

        private void FindCreatedRulers()
        {
            // The created rulers are the current ids that are missing from the snapshot. For
            // example, {1,2} before and {1,2,5} after gives [5].
            List<int> sceneRulerIds = GetSceneRulerIds();
            foreach (int rulerId in sceneRulerIds)
            {
                if (!_existingRulers.Contains(rulerId))
                {
                    if (_createdRulers == null)
                    {
                        _createdRulers = new List<int>();
                    }
                    _createdRulers.Add(rulerId);
                }
            }
        }

        private void OnGuidelineLoaded(bool success)
        {
            // The callback removes itself first, so it handles only this import.
            SceneManager.GetInstance().RemoveOnSceneItemsLoadedCallback(OnGuidelineLoaded);
            if (success)
            {
                FindRootNodes();
                FindCreatedRulers();
            }
            // The document is released and the command is marked loaded even when the load fails,
            // so later Do calls take the redo path.
            m_documentString = null;
            if (m_loadingIcon != null)
            {
                Object.Destroy(m_loadingIcon);
            }
            m_isGuidelineLoaded = true;
        }

        void DeactivateRecursively(Node node)
        {
            // Only nodes that this call marks deleted are recorded, so redo restores only those.
            if (!node.IsDeleted)
            {
                node.IsDeleted = true;
                m_disabledNodesRefs.Add(node.Reference);
            }

            foreach (Node child in node.ChildrenCopy)
            {
                DeactivateRecursively(child);
            }
        }

        public void Undo()
        {
            // Each Undo starts a new list, which the next redo consumes.
            m_disabledNodesRefs = new List<NodeReference>();
            if (m_createdRootNodeRefs != null && m_createdRootNodeRefs.Count > 0)
            {
                foreach (NodeReference node in m_createdRootNodeRefs)
                {
                    // Hide the root node and all its children
                    if (node != null && node.Node != null)
                    {
                        DeactivateRecursively(node.Node);
                    }
                }
            }

            // Rulers found after the load are hidden as well.
            if (_createdRulers != null && _createdRulers.Count > 0)
            {
                // Hide the rulers we've added for the module
                foreach (int rulerId in _createdRulers)
                {
                    HUDRuler ruler = HUDRuler.GetRuler(rulerId);
                    ruler.IsDeleted = true;
                }
            }
        }

        public void OnDiscardFromUndoHistory() {}

        public void OnDiscardFromRedoHistory()
        {
            if (m_createdRootNodeRefs != null && m_createdRootNodeRefs.Count > 0)
            {
                foreach (NodeReference node in m_createdRootNodeRefs)
                {
                    if (node != null && node.Node != null)
                    {
                        // Each created root is destroyed along with its subtree.
                        node.Node.DestroyRecursively(false);
                    }
                }
            }
        }
    }
}
