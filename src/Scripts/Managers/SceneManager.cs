/*
 * A singleton that owns the scene's root item, the id-to-node registry, and the load and save
 * cycle of the current guideline or composite. A load starts in BeginLoading, which allows only
 * one load at a time. The source then arrives through network or asset callbacks, and
 * ReadSceneSource sends it to the XML reader, to the 2D bay creator, or straight to EndLoading. An
 * XML load adds to a pending-item count, and Update calls EndLoading once OnItemLoaded has brought
 * that count to zero. Saving writes the scene to XML and JSON, saves the source, then the texture
 * links, and OnSceneSaved clears IsSaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using JetBrains.Annotations;
using UnityEngine;
using Zenject;

using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Resources;
using LORREDOR.Displayer.Scene.Document;
using LORREDOR.Displayer.Scene.Reader;
using LORREDOR.Displayer.Scene.Reader.Unity;
using LORREDOR.Displayer.Scene.Writer;
using LORREDOR.Displayer.Scene.Writer.Unity;
using LORREDOR.UI.Interface;

/// <summary>
/// The scene: its root node, the registry of its nodes by id, and the loading counters.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Managers/Scene manager")]
public class SceneManager : MonoBehaviour
{
    private static SceneManager m_instance;
    public static SceneManager GetInstance() { return m_instance; }

    /// <summary>
    /// Created in Awake with id -1, so it sits in the registry but AnyHiddenNodes skips it.
    /// </summary>
    private Item m_rootNode;
    /// <summary>
    /// Entries can hold destroyed nodes; GetNode removes such an entry when it finds one.
    /// </summary>
    private readonly Dictionary<int, Node> m_nodes = new Dictionary<int, Node>();
    /// <summary>
    /// Kept above every id passed through RegisterNode; AllocateNodeId also skips any taken id.
    /// </summary>
    private int m_nextNodeId = 0;

    /// <summary>
    /// Items still expected to finish loading. ReadSceneDocument adds to it and OnItemLoaded
    /// subtracts, and Update ends a waiting load when it reaches zero. The public setter can change
    /// it directly.
    /// </summary>
    private int m_nodesToLoadCount = 0;
    /// <summary>
    /// Counts every finished item, whether it succeeded or not; this class never resets it.
    /// </summary>
    private int m_loadedItemFullCount = 0;

    #region node registry

    public int NodesToLoadCount
    {
        get { return m_nodesToLoadCount; }
        set { m_nodesToLoadCount = value; }
    }

    public int LoadedItemFullCount { get { return m_loadedItemFullCount; } }

    public bool IsLoadingAnyScene { get; private set; }

    /// <summary>
    /// Reads and sets the floor item's Show flag. Without a floor it reads false and writes are
    /// ignored.
    /// </summary>
    public bool IsFloorVisible
    {
        get { return FloorItem.Instance != null && FloorItem.Instance.Show; }
        set
        {
            if (FloorItem.Instance != null)
            {
                FloorItem.Instance.Show = value;
            }
        }
    }

    /// <summary>
    /// A duplicate returns before CreateRootNode, so only the first manager builds a root.
    /// </summary>
    public virtual void Awake()
    {
        if (m_instance != null && m_instance != this)
        {
            Logger.LogError("Scene manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;

        CreateRootNode();

        Logger.Log("Scene manager initialized\n", Logger.DebugMask.Managers);
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    private void CreateRootNode()
    {
        GameObject rootGameObject = new GameObject("Scene");
        m_rootNode = rootGameObject.AddComponent<GenericItem>();
        // An id of -1 keeps the root below allocated ids, which start at 0, so registering it does
        // not raise m_nextNodeId.
        m_rootNode.m_id = -1;
        m_rootNode.Model = new ItemModel();
        RegisterNode(m_rootNode);
    }

    public Node GetRootNode()
    {
        return m_rootNode;
    }

    /// <summary>
    /// Returns null for an unknown id, for a destroyed node (whose entry it also removes), and for
    /// a node about to be destroyed, which stays registered.
    /// </summary>
    public Node GetNode(int id)
    {
        Node node;
        if (!m_nodes.TryGetValue(id, out node))
        {
            return null;
        }
        if (node == null)
        {
            m_nodes.Remove(id);
            return null;
        }
        return node.IsAboutToBeDestroyed ? null : node;
    }

    /// <summary>
    /// Registers the node under its id; an id taken by another node gets replaced by a new one.
    /// </summary>
    public void RegisterNode(Node node)
    {
        if (node == null)
        {
            return;
        }

        // GetNode treats a node about to be destroyed as absent, so its id is reused by
        // overwriting that entry.
        Node registered = GetNode(node.m_id);
        if (registered != null && registered != node)
        {
            // Example: registering B with id 5, while A holds 5 and the counter is at a free 8,
            // gives B id 8 and moves the counter to 9.
            int newId = AllocateNodeId();
            Logger.LogWarning("Node id : " + node.m_id + " is already used, node " + node.name + " gets id : " + newId + "\n", node);
            node.m_id = newId;
        }

        m_nodes[node.m_id] = node;
        // Keeps the counter past the highest registered id, so allocation starts above it.
        if (node.m_id >= m_nextNodeId)
        {
            m_nextNodeId = node.m_id + 1;
        }
    }

    public void UnregisterNode(Node node)
    {
        Node registered;
        // The reference check stops a node whose id was reassigned or overwritten from removing
        // the node that now holds that id. Comparing as object uses reference identity rather than
        // Unity's overloaded equality, so a destroyed node still matches its own entry.
        if (node != null && m_nodes.TryGetValue(node.m_id, out registered) && (object)registered == node)
        {
            m_nodes.Remove(node.m_id);
        }
    }

    public int AllocateNodeId()
    {
        // Skips ids already in the registry, then returns the counter and advances it. For
        // example, a counter at a free 7 returns 7 and leaves 8.
        while (m_nodes.ContainsKey(m_nextNodeId))
        {
            m_nextNodeId++;
        }
        return m_nextNodeId++;
    }

    /// <summary>
    /// Called once per finished item. The pending count stops at zero, so extra calls cannot push
    /// it negative.
    /// </summary>
    public void OnItemLoaded(Item item, bool success)
    {
        m_loadedItemFullCount++;
        if (m_nodesToLoadCount > 0)
        {
            m_nodesToLoadCount--;
        }

        if (!success)
        {
            Logger.LogWarning("Item : " + (item != null ? item.m_id.ToString() : "undefined") + " failed to load\n", item);
        }
    }

    public void GetItemsCount(Item item, ref int count, bool onlyVisible, bool countSelf)
    {
        if (item != null)
        {
            item.GetItemsCountRecursive(ref count, false, onlyVisible, countSelf);
        }
    }

    public bool AnyHiddenNodes()
    {
        foreach (Node node in m_nodes.Values)
        {
            // Ignores the root (id -1) and nodes that are deleted or about to be destroyed.
            if (node != null && node.m_id >= 0 && !node.IsAboutToBeDestroyed && !node.IsDeleted && !node.IsVisible)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region documents: load and save

    /// <summary>
    /// Key of a 2D guideline document kept with the scene: its external id and index.
    /// </summary>
    public struct G2dExternalIdInfo : IEquatable<G2dExternalIdInfo>
    {
        public string externalId;
        public string index;

        public G2dExternalIdInfo(string externalId, string index)
        {
            this.externalId = externalId;
            this.index = index;
        }

        public bool Equals(G2dExternalIdInfo other)
        {
            return externalId == other.externalId && index == other.index;
        }

        public override bool Equals(object obj)
        {
            return obj is G2dExternalIdInfo && Equals((G2dExternalIdInfo)obj);
        }

        /// <summary>
        /// Hashes both fields as a tuple, consistent with Equals; either field may be null.
        /// </summary>
        public override int GetHashCode()
        {
            return (externalId, index).GetHashCode();
        }
    }

    /// <summary>
    /// Each lazy handle resolves its service on first use of Value, so a missing binding only fails
    /// at that point. GetGuidelineBackup catches this failure for the backup service.
    /// </summary>
    private LazyInject<INetwork> _network;
    private LazyInject<API> _api;
    private LazyInject<IGuidelineSourceRequester> _guidelineSourceRequester;
    private LazyInject<ISceneSourceSaver> _sceneSourceSaver;
    private LazyInject<IPlanogramTextureLinksSaver> _textureLinksSaver;
    private LazyInject<ICompositeExporter> _compositeExporter;
    private LazyInject<IGuidelineBackup> _guidelineBackup;

    /// <summary>
    /// Shared 2D documents keyed by external id and index, each with a reference count. An entry is
    /// dropped when released down to zero references.
    /// </summary>
    private readonly Dictionary<G2dExternalIdInfo, G2dDocumentResource> m_guideline2dDocuments = new Dictionary<G2dExternalIdInfo, G2dDocumentResource>();
    private string m_documentId;
    private SourceSaverRequestType m_documentType;
    /// <summary>
    /// Set after an XML read; Update waits for the pending items before calling EndLoading.
    /// </summary>
    private bool m_isWaitingForNodes;
    /// <summary>
    /// During an import, EndLoading still fires the items-loaded callback but skips the backup
    /// setup and the fully-loaded callback.
    /// </summary>
    private bool m_isImporting;
    /// <summary>
    /// Result of the XML read, held until Update ends the load with it.
    /// </summary>
    private bool m_loadSuccess;
    /// <summary>
    /// Set once a loaded guideline's backup has been set up. From then on, Update enables auto
    /// backup whenever the scene is altered.
    /// </summary>
    private bool m_isBackupReady;

    private Action m_onSceneReadyForUIDisplay;
    private Action<bool> m_onSceneItemsLoaded;
    private Action<bool> m_onGuidelineFullyLoaded;
    private Action<bool> m_onGuidelineSaved;

    public string DocumentCreatorId { get; private set; }
    public List<string> DocumentMarketIdList { get; private set; }
    public List<string> DocumentLinkedFolderIdList { get; private set; }
    public List<string> DocumentLinkedBrandIdList { get; private set; }
    /// <summary>
    /// Blocks a second Save until OnSceneSaved runs.
    /// </summary>
    public bool IsSaving { get; private set; }

    /// <summary>
    /// Called by Zenject; it only stores the lazy handles, so no service is resolved yet.
    /// </summary>
    [Inject, UsedImplicitly]
    private void Init(LazyInject<INetwork> network, LazyInject<API> api, LazyInject<IGuidelineSourceRequester> guidelineSourceRequester,
                      LazyInject<ISceneSourceSaver> sceneSourceSaver, LazyInject<IPlanogramTextureLinksSaver> textureLinksSaver,
                      LazyInject<ICompositeExporter> compositeExporter, LazyInject<IGuidelineBackup> guidelineBackup)
    {
        _network = network;
        _api = api;
        _guidelineSourceRequester = guidelineSourceRequester;
        _sceneSourceSaver = sceneSourceSaver;
        _textureLinksSaver = textureLinksSaver;
        _compositeExporter = compositeExporter;
        _guidelineBackup = guidelineBackup;
    }

    public void AddOnSceneReadyForUIDisplayCallback(Action callback) { m_onSceneReadyForUIDisplay += callback; }
    public void AddOnSceneItemsLoadedCallback(Action<bool> callback) { m_onSceneItemsLoaded += callback; }
    public void RemoveOnSceneItemsLoadedCallback(Action<bool> callback) { m_onSceneItemsLoaded -= callback; }
    public void AddOnGuidelineFullyLoadedCallback(Action<bool> callback) { m_onGuidelineFullyLoaded += callback; }
    public void AddOnGuidelineSavedCallback(Action<bool> callback) { m_onGuidelineSaved += callback; }
    public void RemoveOnGuidelineSavedCallback(Action<bool> callback) { m_onGuidelineSaved -= callback; }

    /// <summary>
    /// Polled every frame, so a load ends on a later frame, not inside OnItemLoaded itself.
    /// </summary>
    private void Update()
    {
        if (m_isWaitingForNodes && m_nodesToLoadCount <= 0)
        {
            m_isWaitingForNodes = false;
            EndLoading(m_loadSuccess);
        }

        // Runs only after a guideline load has set up the backup, outside any load, and once the
        // command manager reports a change. It calls EnableAutoBackup again on every frame while
        // these conditions hold.
        if (m_isBackupReady && !IsLoadingAnyScene && CommandManager.GetInstance() != null && CommandManager.GetInstance().IsSceneAltered)
        {
            GetGuidelineBackup()?.EnableAutoBackup(true);
        }
    }

    public void GetGuideline(string guidelineId)
    {
        if (!BeginLoading(guidelineId, SourceSaverRequestType.GUIDELINE))
        {
            return;
        }
        // The reply goes to OnGuidelineInfoReceived, which either offers a backup or fetches the
        // saved source.
        _network.Value.SendRequestAsync(_api.Value.Url + "/privates/guidelines/" + guidelineId, OnGuidelineInfoReceived, Priority.HIGH);
    }

    public void LoadCompositeScene(string compositeId)
    {
        if (!BeginLoading(compositeId, SourceSaverRequestType.COMPOSITE))
        {
            return;
        }
        AssetManager.GetInstance().RequestLibEntry(compositeId, GetDocumentProvenance(), OnCompositeLibEntryReceived);
    }

    /// <summary>
    /// Refuses while another load or import is running, or when the id is null or empty. Otherwise
    /// it records the document and sets IsLoadingAnyScene, which EndLoading clears.
    /// </summary>
    private bool BeginLoading(string documentId, SourceSaverRequestType documentType)
    {
        if (IsLoadingAnyScene || string.IsNullOrEmpty(documentId))
        {
            Logger.LogError("Unable to load scene " + documentId + " : " + (IsLoadingAnyScene ? "a scene is already loading" : "undefined id") + "\n");
            return false;
        }
        Logger.Log("Loading " + documentType + " " + documentId + "\n", Logger.DebugMask.DATA_LOADING);
        m_documentId = documentId;
        m_documentType = documentType;
        m_isImporting = false;
        IsLoadingAnyScene = true;
        return true;
    }

    private ItemProvenance GetDocumentProvenance()
    {
        // Guidelines get Project provenance; composites get Merchandising.
        return new ItemProvenance(m_documentId, m_documentType == SourceSaverRequestType.GUIDELINE ? ItemProvenanceType.Project : ItemProvenanceType.Merchandising);
    }

    /// <summary>
    /// Any failure, whether a bad status or a parse error, leaves guideline null. The load then
    /// falls through to fetching the source, without offering a backup.
    /// </summary>
    private void OnGuidelineInfoReceived(IHttpResponse response)
    {
        Guideline guideline = null;
        try
        {
            if (!response.StatusDone)
            {
                throw new Exception("request failed : " + response.Text);
            }
            guideline = new Guideline();
            guideline.Populate(response.Text);
            DocumentCreatorId = guideline.CreatorId;
            DocumentMarketIdList = guideline.MarketIdList;
            DocumentLinkedFolderIdList = guideline.LinkedFolderIdList;
            DocumentLinkedBrandIdList = guideline.LinkedBrandIdList;
        }
        catch (Exception e)
        {
            Logger.LogError("Unable to read guideline " + m_documentId + " : " + e.Message + "\n");
            guideline = null;
        }

        IGuidelineBackup backup = GetGuidelineBackup();
        // A backup is offered only when Load accepts it for this guideline; the popup then decides
        // which source is read.
        if (guideline != null && backup != null && backup.Load(guideline))
        {
            OfferBackup(backup);
            return;
        }
        _guidelineSourceRequester.Value.Request(m_documentId, ReadSceneSource);
    }

    /// <summary>
    /// Yes reads the backup's source. No deletes the backup file and fetches the saved source
    /// instead. IsLoadingAnyScene stays set until one of the two is chosen.
    /// </summary>
    private void OfferBackup(IGuidelineBackup backup)
    {
        PopupContext popup = new PopupContext("Backup", "A local backup of this guideline (" + backup.GetUtcTime().ToLocalTime() + ") is more recent than its last save. Do you want to open it?", PopupContext.Mode.YesNo);
        popup.okCallback = () => ReadSceneSource(backup.GetSource());
        popup.cancelCallback = () =>
        {
            backup.DeleteBackupFile();
            _guidelineSourceRequester.Value.Request(m_documentId, ReadSceneSource);
        };
        UIMainController.Instance.DisplayPopup(popup, PopupSkin.LoadSceneBackup);
    }

    private void OnCompositeLibEntryReceived(LibEntry libEntry)
    {
        ICatalogItem catalogItem = libEntry?.CatalogItem;
        // A composite needs either an inline source or a source URL; the inline source is used
        // when both exist.
        if (catalogItem == null || (string.IsNullOrEmpty(catalogItem.Source) && string.IsNullOrEmpty(catalogItem.SourceUrl)))
        {
            Logger.LogError("Composite " + m_documentId + " or its source is unavailable\n");
            EndLoading(false);
            return;
        }
        DocumentCreatorId = catalogItem.CreatorId;
        DocumentMarketIdList = catalogItem.MarketIdList;
        if (!string.IsNullOrEmpty(catalogItem.Source))
        {
            ReadSceneSource(catalogItem.Source);
        }
        else
        {
            AssetManager.GetInstance().RequestItemCompositeSource(m_documentId, catalogItem.SourceUrl, ReadSceneSource);
        }
    }

    /// <summary>
    /// Routes the source by its content. Null is a failure, and blank text is an empty scene that
    /// loads successfully. Text starting with '&lt;' is read as an XML scene, and anything else
    /// goes to the 2D guideline loader.
    /// </summary>
    private void ReadSceneSource(string source)
    {
        if (source == null)
        {
            Logger.LogError("Source of " + m_documentId + " is unavailable\n");
            NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Could not load the scene " + m_documentId), NotificationSkin.Basic);
            EndLoading(false);
        }
        else if (string.IsNullOrWhiteSpace(source))
        {
            EndLoading(true);
        }
        else if (source.TrimStart().StartsWith("<"))
        {
            // The load does not end here; Update ends it once the pending count added by this read
            // has dropped to zero.
            m_loadSuccess = ReadSceneDocument(source, null, Vector3.zero, Vector3.zero, GetDocumentProvenance(), true);
            m_onSceneReadyForUIDisplay?.Invoke();
            m_isWaitingForNodes = true;
        }
        else
        {
            LoadGuideline2d(source);
        }
    }

    /// <summary>
    /// As an async void method, no caller can observe its exceptions, so failures are caught here.
    /// On success, EndLoading comes from the creator's callback instead.
    /// </summary>
    private async void LoadGuideline2d(string source)
    {
        try
        {
            BayItemsCreator bayItemsCreator = new BayItemsCreator(source, m_documentId, BayProvenanceType.Project, GetRootNode(), Vector3.zero, Quaternion.identity, _ => EndLoading(true));
            m_onSceneReadyForUIDisplay?.Invoke();
            await bayItemsCreator.Create();
        }
        catch (EmptyOrNullBaysException)
        {
            // A 2D guideline without bays still loads, as an empty scene.
            Logger.LogWarning("2D guideline " + m_documentId + " has no bay\n");
            m_onSceneReadyForUIDisplay?.Invoke();
            EndLoading(true);
        }
        catch (Exception e)
        {
            Logger.LogError("Unable to load 2D guideline " + m_documentId + " :\n" + e);
            EndLoading(false);
        }
    }

    /// <summary>
    /// Clears the loading flag before the callbacks run, so a handler is not refused if it starts
    /// another load. An import stops after the items-loaded callback. A successful guideline load
    /// then sets up the backup with a deferred XML snapshot of the scene.
    /// </summary>
    private void EndLoading(bool success)
    {
        Logger.Log((m_isImporting ? "Import" : "Scene " + m_documentId) + " loaded, success : " + success + "\n", Logger.DebugMask.DATA_LOADING);
        IsLoadingAnyScene = false;
        m_onSceneItemsLoaded?.Invoke(success);
        if (m_isImporting)
        {
            m_isImporting = false;
            return;
        }

        if (success && m_documentType == SourceSaverRequestType.GUIDELINE && GetGuidelineBackup() != null)
        {
            // The lambda rewrites the whole scene each time the backup asks for its source.
            GetGuidelineBackup().Setup(m_documentId, () => WriteScene().GetAllDocuments()[DataFormat.Xml]);
            m_isBackupReady = true;
        }
        m_onGuidelineFullyLoaded?.Invoke(success);
    }

    /// <summary>
    /// Reads a scene document under the parent (the root when null): globals first, items, then the notes and rulers that hang on the items.
    /// </summary>
    private bool ReadSceneDocument(string source, Item parent, Vector3 localPosition, Vector3 worldOffset, ItemProvenance provenance, bool readGlobals)
    {
        Item parentItem = parent != null ? parent : m_rootNode;
        ItemsReader itemsReader = new ItemsReader(parentItem, localPosition, provenance);
        // Item and imported-document sections are always read; the scene globals are read only
        // when readGlobals is set.
        Dictionary<string, ISceneReaderComponent> components = new Dictionary<string, ISceneReaderComponent>
        {
            { SceneReader.ChildrenSection, itemsReader },
            { "importedDocuments", new ImportedDocumentsReader() }
        };
        // Notes and rulers are read in a second pass over the same source, after the items they
        // attach to exist, and are shifted by worldOffset.
        Dictionary<string, ISceneReaderComponent> lateComponents = new Dictionary<string, ISceneReaderComponent>();
        if (readGlobals)
        {
            components.Add("manipulators", new ManipulatorsReader());
            components.Add("cameras", new CamerasReader());
            components.Add("background", new BackgroundReader());
            components.Add("grid", new GridReader());
            lateComponents.Add("notes", new NotesReader(worldOffset));
            lateComponents.Add("rulers", new RulersReader(worldOffset));
        }

        // A snapshot of the existing items, so the cleanup below removes only items created by
        // this read.
        HashSet<Item> existingItems = new HashSet<Item>(parentItem.GetComponentsInChildren<Item>(true));
        bool success;
        try
        {
            // Only XmlException is caught below; any other exception from the readers reaches the
            // caller.
            success = new SceneReader(components).Read(new DocumentHandler(source));
            if (lateComponents.Count > 0)
            {
                // The &= keeps a failure from the first pass in the result.
                success &= new SceneReader(lateComponents).Read(new DocumentHandler(source));
            }
        }
        catch (XmlException e)
        {
            Logger.LogError("Scene document is not valid XML :\n" + e.Message + "\n");
            success = false;
        }

        int readItemCount = itemsReader.ReadItemCount;
        foreach (Item item in parentItem.GetComponentsInChildren<Item>(true))
        {
            // An item created without a Model failed to read, so it and its subtree are destroyed
            // at once and not counted as pending. Its destroyed children show up as null later in
            // this loop and are skipped. Example: 10 read items and one failed item with 2
            // children give 10 - 3 = 7.
            if (item != null && item.Model == null && !existingItems.Contains(item))
            {
                Logger.LogWarning("Item " + item.name + " could not be read, it is skipped with its children\n");
                readItemCount -= item.GetComponentsInChildren<Item>(true).Length;
                DestroyImmediate(item.gameObject);
            }
        }
        // Adds to the count rather than replacing it; Max(0) keeps a negative result from lowering
        // the total.
        m_nodesToLoadCount += Mathf.Max(0, readItemCount);
        return success;
    }

    /// <summary>
    /// Reads a composite's items under parent, without globals. They join the pending count, but
    /// this method sets nothing that waits for them.
    /// </summary>
    public void ReadCompositeDocument(string source, Composite3dItem parent, Vector3 localPosition, ItemProvenance itemProvenance)
    {
        if (string.IsNullOrEmpty(source))
        {
            Logger.LogError("Source of composite " + (parent != null ? parent.name : "undefined") + " is empty\n");
            return;
        }
        ReadSceneDocument(source, parent, localPosition, Vector3.zero, itemProvenance, false);
    }

    /// <summary>
    /// Makes an outside scene document fit into this scene: skipped sections removed, new node and ruler ids, maximum ids kept.
    /// </summary>
    public void MergeExternal3DDocument(ref string document, ref Vector3 offsetCameraPosition, List<string> skippedXPaths)
    {
        XmlDocument xmlDocument = new XmlDocument();
        // A null XmlResolver stops the document from fetching external resources such as DTDs.
        xmlDocument.XmlResolver = null;
        try
        {
            xmlDocument.LoadXml(document);
        }
        catch (XmlException e)
        {
            Logger.LogError("Unable to merge document :\n" + e.Message + "\n");
            return;
        }

        // ToList runs first, so removing nodes does not disturb the XPath result being walked.
        foreach (string xPath in skippedXPaths ?? new List<string>())
        {
            foreach (XmlNode node in xmlDocument.SelectNodes(xPath).Cast<XmlNode>().ToList())
            {
                node.ParentNode.RemoveChild(node);
            }
        }

        Dictionary<string, string> newIds = new Dictionary<string, string>();
        // Each non-negative internalId in the item tree gets a fresh id, and the old-to-new
        // mapping is kept for the references below; negative ids stay as they are. Because
        // allocation advances the counter, the new ids are all distinct even before their nodes
        // register.
        foreach (XmlAttribute attribute in xmlDocument.SelectNodes("/Document/children/descendant-or-self::children/*/@internalId"))
        {
            int id;
            if (int.TryParse(attribute.Value, out id) && id >= 0)
            {
                newIds[attribute.Value] = AllocateNodeId().ToString();
                attribute.Value = newIds[attribute.Value];
            }
        }

        string newId;
        foreach (XmlAttribute attribute in xmlDocument.SelectNodes("/Document/globals/notes/list/note/@parentId | /Document/globals/rulers/list/ruler/*/@parentId"))
        {
            // A note or ruler that points to an item outside the merged tree gets parent -1.
            attribute.Value = newIds.TryGetValue(attribute.Value, out newId) ? newId : "-1";
        }

        // Rulers are renumbered after the scene's current highest ruler id. For example, a maximum
        // of 12 and two rulers give ids 13 and 14.
        int maxRulerId = HUDRuler.MaxRulerInternalId;
        foreach (XmlAttribute attribute in xmlDocument.SelectNodes("/Document/globals/rulers/list/ruler/@internalId"))
        {
            attribute.Value = (++maxRulerId).ToString();
        }
        // Each section's maxInternalId in the document is raised to the scene's value, never
        // lowered, so ids made after the merge start above both.
        SetMaxInternalId(xmlDocument, "rulers", maxRulerId);
        SetMaxInternalId(xmlDocument, "manipulators", LORREDOR.Manipulation.BaseManipulator.MaxInternalId);
        if (HUDNoteV2Manager.Instance != null)
        {
            SetMaxInternalId(xmlDocument, "notes", HUDNoteV2Manager.Instance.MaxNoteInternalId);
        }

        document = xmlDocument.OuterXml;
    }

    /// <summary>
    /// Leaves the document unchanged if the attribute is missing, unparsable, or already at least
    /// currentMaxId.
    /// </summary>
    private static void SetMaxInternalId(XmlDocument xmlDocument, string section, int currentMaxId)
    {
        XmlAttribute attribute = xmlDocument.SelectSingleNode("/Document/globals/" + section + "/@maxInternalId") as XmlAttribute;
        int documentMaxId;
        if (attribute != null && int.TryParse(attribute.Value, out documentMaxId) && documentMaxId < currentMaxId)
        {
            attribute.Value = currentMaxId.ToString();
        }
    }

    /// <summary>
    /// Imports into the open scene. It marks the scene as loading and importing, so EndLoading,
    /// reached later through Update, skips the backup setup. worldOffset is the parent point in
    /// world space (or parentLocalPos itself when there is no parent) plus the camera offset.
    /// </summary>
    public void LoadImportedGuidelineFromSource(ref string document, Item parent, Vector3 parentLocalPos, Vector3 offsetCameraPosition, string guidelineId)
    {
        Vector3 worldOffset = offsetCameraPosition + (parent != null ? parent.Transform.TransformPoint(parentLocalPos) : parentLocalPos);
        IsLoadingAnyScene = true;
        m_isImporting = true;
        m_loadSuccess = ReadSceneDocument(document, parent, parentLocalPos, worldOffset, new ItemProvenance(guidelineId, ItemProvenanceType.Project), true);
        m_isWaitingForNodes = true;
    }

    public Dictionary<G2dExternalIdInfo, G2dDocumentResource> GetAllGuideline2dDocuments()
    {
        return m_guideline2dDocuments;
    }

    public void AddGuideline2dDocument(string externalId, string index, XmlNode documentNode)
    {
        G2dExternalIdInfo key = new G2dExternalIdInfo(externalId, index);
        if (!m_guideline2dDocuments.ContainsKey(key))
        {
            // If the key is already present, the first document stored under it is kept.
            m_guideline2dDocuments.Add(key, new G2dDocumentResource(documentNode));
        }
    }

    public XmlNode GetGuideline2dDocument(string externalId, string index)
    {
        G2dDocumentResource resource;
        if (!m_guideline2dDocuments.TryGetValue(new G2dExternalIdInfo(externalId, index), out resource) || resource.documentNode == null)
        {
            return null;
        }
        // Each successful get adds a reference, which ReleaseGuideline2dDocument must later drop.
        resource.AddReference();
        return resource.documentNode;
    }

    public void ReleaseGuideline2dDocument(string externalId, string index)
    {
        G2dExternalIdInfo key = new G2dExternalIdInfo(externalId, index);
        G2dDocumentResource resource;
        if (m_guideline2dDocuments.TryGetValue(key, out resource))
        {
            resource.RemoveReference();
            // At zero references the entry is removed, so later gets return null until the
            // document is added again.
            if (resource.GetReferencesCount() == 0)
            {
                m_guideline2dDocuments.Remove(key);
            }
        }
    }

    /// <summary>
    /// Refuses an overlapping save with only a warning. With no document, or during a load, it
    /// reports failure through the saved callback. Otherwise it saves the XML and JSON, and
    /// OnSceneSourceSaved then saves the texture links.
    /// </summary>
    public void Save()
    {
        if (IsSaving)
        {
            Logger.LogWarning("A save is already running, this save is refused\n");
            return;
        }
        if (string.IsNullOrEmpty(m_documentId) || IsLoadingAnyScene)
        {
            Logger.LogError("No loaded scene to save\n");
            m_onGuidelineSaved?.Invoke(false);
            return;
        }

        IsSaving = true;
        string source = null;
        string data = null;
        try
        {
            SceneWriter sceneWriter = WriteScene();
            sceneWriter.GetAllDocuments().TryGetValue(DataFormat.Xml, out source);
            sceneWriter.GetAllDocuments().TryGetValue(DataFormat.JSon, out data);
            // The lambda captures source, so the texture pass reads exactly what was saved.
            _sceneSourceSaver.Value.Save(m_documentId, source, success => OnSceneSourceSaved(success, source), m_documentType, data);
        }
        catch (Exception e)
        {
            Logger.LogError("Unable to save scene " + m_documentId + " :\n" + e);
            OnSceneSaved(false);
        }
    }

    private SceneWriter WriteScene()
    {
        // Guidelines and composites are written in different modes, from the root model's children
        // rather than from the root itself.
        SceneWriter sceneWriter = new SceneWriter(m_documentType == SourceSaverRequestType.GUIDELINE ? SceneWriter.Mode.SaveGuideline : SceneWriter.Mode.SaveComposite, m_rootNode.Model.GetChildren(false));
        if (!sceneWriter.Write())
        {
            Logger.LogWarning("Some parts of the scene could not be written\n");
        }
        return sceneWriter;
    }

    private void OnSceneSourceSaved(bool success, string source)
    {
        if (!success)
        {
            OnSceneSaved(false);
            return;
        }

        // Collects the distinct, non-empty textureId values from the saved XML's item tree, in
        // first-seen order.
        List<string> textureIds = new List<string>();
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.XmlResolver = null;
        xmlDocument.LoadXml(source);
        foreach (XmlAttribute attribute in xmlDocument.SelectNodes("/Document/children//@textureId"))
        {
            if (!string.IsNullOrEmpty(attribute.Value) && !textureIds.Contains(attribute.Value))
            {
                textureIds.Add(attribute.Value);
            }
        }

        if (m_documentType == SourceSaverRequestType.GUIDELINE)
        {
            _textureLinksSaver.Value.SaveGuidelineTextureLinks(m_documentId, textureIds, OnSceneSaved);
        }
        else
        {
            _textureLinksSaver.Value.SaveCompositeTextureLinks(m_documentId, textureIds, OnSceneSaved);
        }
    }

    private void OnSceneSaved(bool success)
    {
        // IsSaving is reset before the callback, so a handler is not refused if it starts another
        // save.
        IsSaving = false;
        if (success)
        {
            Logger.Log("Scene " + m_documentId + " saved\n");
            if (m_isBackupReady)
            {
                // A successful save makes the local backup stale, so its file is deleted.
                GetGuidelineBackup()?.DeleteBackupFile();
            }
        }
        else
        {
            Logger.LogError("Scene " + m_documentId + " could not be saved\n");
            NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Could not save the scene"), NotificationSkin.Basic);
        }
        m_onGuidelineSaved?.Invoke(success);
    }

    /// <summary>
    /// Exports the selected, non-deleted items as a composite. An item is dropped when one of its
    /// ancestors is also selected, so each subtree is written once: selecting a parent and its
    /// child exports only the parent.
    /// </summary>
    public void SaveSelectionAsComposite()
    {
        List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
        List<ISerializableItem> items = new List<ISerializableItem>();
        foreach (Node node in selectedNodes)
        {
            Item item = node as Item;
            if (item != null && !item.IsDeleted && !selectedNodes.Any(other => other != node && IsAncestor(other, node)))
            {
                items.Add(item.Model);
            }
        }
        if (items.Count == 0)
        {
            Logger.LogWarning("No selected item to save as a composite\n");
            return;
        }

        SceneWriter sceneWriter = new SceneWriter(SceneWriter.Mode.ExportComposite, items);
        string source;
        if (!sceneWriter.Write() || !sceneWriter.GetAllDocuments().TryGetValue(DataFormat.Xml, out source))
        {
            Logger.LogError("Unable to write the selection as a composite\n");
            return;
        }
        _compositeExporter.Value.Export(source, OnCompositeExported);
    }

    /// <summary>
    /// Walks the Parent links upward; a node never counts as its own ancestor.
    /// </summary>
    private static bool IsAncestor(Node ancestor, Node node)
    {
        for (Node parent = node.Parent; parent != null; parent = parent.Parent)
        {
            if (parent == ancestor)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An empty URL means the export failed. Otherwise the new composite's URL is opened.
    /// </summary>
    private void OnCompositeExported(string compositeUrl)
    {
        if (string.IsNullOrEmpty(compositeUrl))
        {
            NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Could not create the composite"), NotificationSkin.Basic);
            return;
        }
        Logger.Log("Composite created : " + compositeUrl + "\n");
        Application.OpenURL(compositeUrl);
    }

    /// <summary>
    /// Resolving a missing binding throws ZenjectException. The handle is then set to null, so
    /// later calls return null without retrying or logging again.
    /// </summary>
    private IGuidelineBackup GetGuidelineBackup()
    {
        try
        {
            return _guidelineBackup?.Value;
        }
        catch (ZenjectException e)
        {
            Logger.LogWarning("No guideline backup : " + e.Message + "\n");
            _guidelineBackup = null;
            return null;
        }
    }

    #endregion
}
