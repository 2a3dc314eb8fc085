/*
 * Turns a placeholder scene item into its concrete item type once library data and 3D content
 * arrive. Start gets a LibEntry from the model, from a cached lookup or from an AssetManager
 * request, and passes it to Finish. Finish loads content only after the parent item is loaded, and
 * polls in Update until then. OnContentLoaded starts the CreateItem coroutine, which reads tag
 * children of the asset, adds the matching Item subclass to the same GameObject, copies state
 * across and destroys this component. Composite 3D items instead load a source document and report
 * once their children load. Results and several failure paths go out through m_onLoadedCallback;
 * failures carry a null item.
 */
using System;
using System.Collections;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Resources;
using LORREDOR.UI.Interface;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Behaviours/DummyLibItem")]
public class DummyLibItem : Item
{
    private readonly IItemTypes _itemTypes = ItemTypes.GetInstance();

    /// <summary>
    /// Set only when Init receives a DummyLibItemModel; every later method dereferences it without
    /// a null check.
    /// </summary>
    private DummyLibItemModel m_dummyLibItemModel;
    /// <summary>
    /// Multicast handler that receives the created item, a composite's load info once its children
    /// load, or a null item on several failure paths.
    /// </summary>
    private Action<ItemLoadInfo> m_onLoadedCallback;

    /// <summary>
    /// The concrete item that replaces this placeholder; it is null after CreateItem when creation
    /// failed or a composite still has to load its source.
    /// </summary>
    private Item m_createdItem;

    /// <summary>
    /// True while Finish waits for the parent item to load; Update keeps running only while it is
    /// set.
    /// </summary>
    private bool m_waitingForParentToLoad = false;

    /// <summary>
    /// Bit flags gathered by LookForTags from the asset's tag children; several can be set at once,
    /// and CreateItem checks them in a fixed priority order.
    /// </summary>
    private Tag m_tag = Tag.None;
    private enum Tag
    {
        None = 0,
        Blister = 1 << 0,
        G2dMapping = 1 << 1,
        ModularItem = 1 << 2,
        Fixture3D = 1 << 3
    }

    /// <summary>
    /// Valid only after a successful Init, because it reads the model directly.
    /// </summary>
    public Vector3 Scale
    {
        get { return m_dummyLibItemModel.AssetScale; }
    }

    /// <summary>
    /// A model of any other type logs an error and destroys this object before base.Init runs, so
    /// the base item state is never set up for it.
    /// </summary>
    public override void Init(int id, ItemModel itemModel)
    {
        this.m_dummyLibItemModel = itemModel as DummyLibItemModel;

        if (this.m_dummyLibItemModel == null)
        {
            Logger.LogError("Unable to init DummyLibItem as data model is undefined!\n");
            this.DestroySelf(true);
            return;
        }

        base.Init(id, itemModel);
    }

    /// <summary>
    /// Handlers accumulate as a multicast delegate; adding the same delegate twice makes it run
    /// twice per invocation.
    /// </summary>
    public void AddOnLoadedCallback(Action<ItemLoadInfo> callback)
    {
        if (m_onLoadedCallback == null)
        {
            m_onLoadedCallback = callback;
        }
        else
        {
            m_onLoadedCallback += callback;
        }
    }

    /// <summary>
    /// Removing a handler that was never added leaves the list unchanged.
    /// </summary>
    public void RemoveOnLoadedCallback(Action<ItemLoadInfo> callback)
    {
        if (m_onLoadedCallback != null)
        {
            m_onLoadedCallback -= callback;
        }
    }

    /// <summary>
    /// Three routes lead to Finish. If the model already holds a LibEntry, it builds its visual
    /// representation first. If an entry for the external id is already known, it is used directly.
    /// Otherwise one is requested asynchronously and delivered to OnLibEntryAvailable.
    /// </summary>
    public override void Start()
    {
        base.Start();    

        if (m_dummyLibItemModel.LibEntry != null)
        {
            m_dummyLibItemModel.LibEntry.CreateVisualRepresentation(Finish);
        }
        else
        {            
            LibEntry libEntry = LibEntry.GetLibEntry(m_dummyLibItemModel.ExternalId);
            if (libEntry == null)
            {
                // An external id of "-1" is never requested; it goes straight to the failure path
                // in OnLibEntryAvailable, which destroys this item.
                if (m_dummyLibItemModel.ExternalId != "-1")
                {
                    Logger.Log("DummyLibItem : " + m_id + " request lib entry : " + m_dummyLibItemModel.ExternalId + "\n", m_transform, Logger.DebugMask.Items);

                    AssetManager.GetInstance().RequestLibEntry(m_dummyLibItemModel.ExternalId, m_dummyLibItemModel.Provenance, OnLibEntryAvailable);
                }
                else
                {
                    OnLibEntryAvailable(null);
                }              
            }
            else
            {
                Finish(libEntry);
            }
        }
    }

    /// <summary>
    /// Rebuilds m_tag from scratch by checking only direct children of the asset root. A tag nested
    /// deeper is ignored, and a missing asset root leaves no tags.
    /// </summary>
    private void LookForTags() 
    {
        m_tag = Tag.None;

        if (m_assetTransform != null)
        {
            for (int i = 0; i < m_assetTransform.childCount; i++)
            {
                Transform child = m_assetTransform.GetChild(i);
                // Names compare case-insensitively, so "TAG_Blister" and "tag_blister" both match.
                string childName = child.name.ToLower();
                if (childName.Equals("tag_blister"))
                {
                    m_tag |= Tag.Blister;
                }
                else if (childName.Equals("tag_g2dmapping"))
                {
                    // A tag_g2dmapping child counts as a G2D mapping only when its bay and shelf
                    // hierarchy passes IsG2dMappingItem; otherwise the asset is treated as a 3D
                    // fixture.
                    if (IsG2dMappingItem(child))
                    {
                        m_tag |= Tag.G2dMapping;
                    }
                    else
                    {
                        m_tag |= Tag.Fixture3D;
                    }
                }
                else if (childName.Equals("tag_modularpointofsale") || childName.Equals("tag_modularobject"))
                {
                    m_tag |= Tag.ModularItem;
                }
            }
        }
    }
    /// <summary>
    /// Accepts the hierarchy only if it has at least one bay and every bay has at least one child.
    /// Every child of every bay must also be named shelf_&lt;a&gt;-&lt;b&gt;, with a and b integers
    /// and a case-insensitive prefix. The first mismatch returns false.
    /// </summary>
    private bool IsG2dMappingItem(Transform mappingParent)
    {
        if (mappingParent.childCount == 0)
        {
            return false;
        }

        foreach (Transform bayTransform in mappingParent)
        {
            if (bayTransform.childCount == 0)
            {
                return false;
            }

            foreach (Transform shelfTransform in bayTransform)
            {
                // For example "Shelf_2-0" splits into "Shelf" and "2-0", then into "2" and "0",
                // both integers, so it passes. "Shelf_2" fails the second split, and "Shelf_2_0"
                // fails this one with three parts.
                string[] shelfTransformNameSplit = shelfTransform.name.Split('_');

                if (shelfTransformNameSplit == null || shelfTransformNameSplit.Length != 2)
                {
                    return false;
                }

                if (!shelfTransformNameSplit[0].ToLower().Equals("shelf"))
                {
                    return false;
                }

                string[] shelfIndex = shelfTransformNameSplit[1].Split('-');

                if (shelfIndex == null || shelfIndex.Length != 2)
                {
                    return false;
                }

                int bayIndex, shelfPosX;
                if (!int.TryParse(shelfIndex[0], out bayIndex) || !int.TryParse(shelfIndex[1], out shelfPosX))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Removes the placeholder from the scene manager; CreateItem calls it before adding the
    /// replacement component.
    /// </summary>
    private void UnregisterItem()
    {
        SceneManager.GetInstance().UnregisterNode(this);
    }

    /// <summary>
    /// Each Create method adds the replacement to this same GameObject and initialises it with this
    /// placeholder's id.
    /// </summary>
    private Item CreateModularItem()
    {
        ModularItem modularItem = gameObject.AddComponent<ModularItem>();
        ModifiableItemModel modifiableItemModelData = new ModifiableItemModel(m_dummyLibItemModel);
        
        // With no modifiers on the model, a default ModularItemModifier is added, so the modular
        // model always holds at least one.
        if(m_dummyLibItemModel.Modifiers == null || m_dummyLibItemModel.Modifiers.Count == 0)
        {
            modifiableItemModelData.AddModifier(new ModularItemModifier());
        }
        else
        {  
            modifiableItemModelData.Modifiers = m_dummyLibItemModel.Modifiers;
        }

        modularItem.Init(m_id, modifiableItemModelData);

        return modularItem;
    }

    private Item CreateG2dMappingItem()
    {
        G2dMappingItem g2dMappingItem = gameObject.AddComponent<G2dMappingItem>();
        G2dItemModel g2dItemModelData = new G2dItemModel(m_dummyLibItemModel);
        g2dItemModelData.ExternalId = m_dummyLibItemModel.ExternalId;
        g2dItemModelData.Index = "0";

        g2dMappingItem.Init(m_id, g2dItemModelData);

        return g2dMappingItem;
    }

    private Item CreateFixture3DItem()
    {
        Fixture3DItem fixture3DItem = gameObject.AddComponent<Fixture3DItem>();
        ItemModel itemModelData = new ItemModel(m_dummyLibItemModel);
        fixture3DItem.Init(m_id, itemModelData);

        return fixture3DItem;
    }

    /// <summary>
    /// Picks by mesh count. One mesh gives a BlisterItem. Several give a MultiShapeItem when
    /// isMultiShape is set, and a BlisterItem otherwise. None, or no asset root, logs an error and
    /// returns null.
    /// </summary>
    private Item CreateBlisterItem(bool isMultiShape, MeshFilter[] meshFilters)
    {
        int meshFiltersCount = 0;
        if (meshFilters != null)
        {
            meshFiltersCount = meshFilters.Length;
        }

        if (meshFiltersCount == 1)
        {
            BlisterItem blisterItem = gameObject.AddComponent<BlisterItem>();
            ItemModel itemModelData = new ItemModel(m_dummyLibItemModel);
            blisterItem.Init(m_id, itemModelData);
            return blisterItem;
        }
        else if (meshFiltersCount > 1)
        {
            if (isMultiShape)
            {
                return CreateMultiShapeItem();
            }
            else
            {
                BlisterItem blisterItem = gameObject.AddComponent<BlisterItem>();
                ItemModel itemModelData = new ItemModel(m_dummyLibItemModel);
                blisterItem.Init(m_id, itemModelData);
                return blisterItem;
            }
        }

        Logger.LogError("Unable to find any mesh filter !\n");

        return null;
    }

    private Item CreateVisualItem()
    {
        VisualItem visualItem = gameObject.AddComponent<VisualItem>();
        ItemModel itemModelData = new ItemModel(m_dummyLibItemModel);
        visualItem.Init(m_id, itemModelData);
        return visualItem;
    }

    /// <summary>
    /// Known composites are returned ready, with their children marked as created. Otherwise the
    /// scene's pending-load count goes up, loading starts and null is returned, so CreateItem skips
    /// its finishing steps; CompositeChildrenLoaded later lowers the count. With an inline source,
    /// the whole loading chain, including destroying this component, runs before this method
    /// returns.
    /// </summary>
    private Item CreateCompositeItem()
    {
        if(ScreenshoterManager.GetInstance() != null && ScreenshoterManager.GetInstance().JobType == JobType.ExportScreenshot)
        {
            ScreenshoterManager.GetInstance().IsCompositeItem = true;
        }

        Composite3dItem compositeItem = gameObject.AddComponent<Composite3dItem>();

        Composite3dItemModel compositeItemModelData = new Composite3dItemModel(m_dummyLibItemModel);
        compositeItem.Init(m_id, compositeItemModelData);

        if (m_dummyLibItemModel.IsKnownComposite3DItem)
        {
            compositeItem.ChildrenDummyCreated = true;
        }
        else
        {
            // Not known yet. Loading it
            SceneManager.GetInstance().NodesToLoadCount++;
            LoadCompositeItem(compositeItem, m_dummyLibItemModel.LibEntry.CatalogItem.Id, Transform.localPosition);
            return null;
        }

        return compositeItem;
    }

    private Item CreateAnimatedItem()
    {
        AnimatedItem animatedItem = gameObject.AddComponent<AnimatedItem>();

        AnimatedItemModel animatedItemModelData = new AnimatedItemModel(m_dummyLibItemModel);

        // Keeps the model's animation index only if it is below the current shape's variant count.
        // With 3 variants, index 2 is kept and index 5 becomes 0.
        if (m_dummyLibItemModel.AnimIndex < VisualRepresentation.VariantCountForCurrentShape())
        {
            animatedItemModelData.AnimIndex = m_dummyLibItemModel.AnimIndex;
        }
        else
        {
            animatedItemModelData.AnimIndex = 0;
        }

        animatedItem.Init(m_id, animatedItemModelData);

        return animatedItem;
    }

    private Item CreateMultiShapeItem()
    {
        MultiShapeItem multiShapeItem = gameObject.AddComponent<MultiShapeItem>();

        MultiShapeItemModel multiShapeItemModelData = new MultiShapeItemModel(m_dummyLibItemModel);
        // The variant is chosen from the placeholder model's shape and variant id.
        multiShapeItemModelData.SetVariant(m_dummyLibItemModel.Shape, m_dummyLibItemModel.VariantId);

        multiShapeItem.Init(m_id, multiShapeItemModelData);

        return multiShapeItem;
    }

    private Item CreateGenericItem()
    {
        GenericItem genericItem = gameObject.AddComponent<GenericItem>();
        ItemModel itemModelData = new ItemModel(m_dummyLibItemModel);
        genericItem.Init(m_id, itemModelData);
        return genericItem;
    }

    /// <summary>
    /// Runs as a coroutine so it can wait a frame between adding the replacement item and copying
    /// state into it.
    /// </summary>
    private IEnumerator CreateItem()
    {
        MeshFilter[] meshFilters = null;
        string itemType = m_dummyLibItemModel.LibEntry.CatalogItem.Type;

        // Unregisters first, so the scene manager no longer tracks the placeholder while the
        // replacement, which reuses the same id, is set up.
        UnregisterItem();
        // Tags and mesh filters need the loaded asset root; without it no tags are set and the
        // mesh filter array stays null.
        LookForTags();

        if (m_assetTransform != null)
        {
            meshFilters = m_assetTransform.GetComponentsInChildren<MeshFilter>();
        }               

        // The order sets priority when several conditions hold: modular tag, G2D mapping tag,
        // fixture tag, blister, shelf talker or visual type, composite type, all-animated
        // variants, multiple variants, then a generic item. For example, an asset tagged both
        // modular and blister becomes a ModularItem.
        if ((m_tag & Tag.ModularItem) != 0)
        {
            m_createdItem = CreateModularItem();
        }
        else if((m_tag & Tag.G2dMapping) != 0)
        {
            m_createdItem = CreateG2dMappingItem();
        }
        else if((m_tag & Tag.Fixture3D) != 0)
        {
            m_createdItem = CreateFixture3DItem();
        }
        else if (m_dummyLibItemModel.LibEntry.CatalogItem.IsBlister || (m_tag & Tag.Blister) != 0)
        {
            // A missing visual representation counts as having a single variant.
            m_createdItem = CreateBlisterItem(VisualRepresentation?.HasMultipleVariants ?? false, meshFilters);
        }
        else if(m_dummyLibItemModel.LibEntry.CatalogItem.IsShelfTalker || itemType == _itemTypes.Visual.Name)
        {
            m_createdItem = CreateVisualItem();
        }
        else if (itemType == _itemTypes.CompositeObject3D.Name)
        {
            m_createdItem = CreateCompositeItem();
        }
        else if (VisualRepresentation != null && VisualRepresentation.ContainsOnlyAnimatedVariants)
        {            
            m_createdItem = CreateAnimatedItem();
        }
        else if (VisualRepresentation?.HasMultipleVariants ?? false)
        {            
            m_createdItem = CreateMultiShapeItem();
        }
        else
        {
            m_createdItem = CreateGenericItem();
        }

        // Null means creation failed or an unknown composite has started loading its source; the
        // else branch tells these apart by item type and the known-composite flag.
        if (m_createdItem != null)
        {
            // Waiting a frame to let the item init itself correctly and to let unity initialize the data model (send OnValidate)
            yield return new WaitForEndOfFrame();

            Model = m_createdItem.Model; // because ModelChanged events

            CopyTo(m_createdItem);

            // An assembled-part flag with no root assembly is cleared on the new model.
            if (m_createdItem.Model.IsAssembledItemPart)
            {
                if (m_createdItem.Model.RootAssembledItem == null)
                {
                    m_createdItem.Model.SetAssembledItemPart(false);
                }
            }

            // restore group
            if (IsInGroup)
            {
                m_createdItem.Group(GroupNodeRefs);
            }

            if (m_dummyLibItemModel.IsAssembledItemPart && m_dummyLibItemModel.RootAssembledItem is Composite3dItem)
            {
                // A composite item child shouldn't be visible
                foreach (NodeObject node in NodeObjects)
                {
                    node.Renderer.enabled = false;
                }
            }
            else
            {
                // Only items that are not composite parts get the up-axis mapping. It is applied
                // to the item itself but not its children, and the result is written back to the
                // model.
                m_createdItem.SetUpAxis(m_dummyLibItemModel.UpAxisMapping, rotateChildrenAxis: false, updateModel: true);
            }

            // Destroy yourself when the new item is set
            DestroyComponent(false, true);
            
            // Make sure that the item is loaded, stock is rendered too
            if (!m_createdItem.IsLoaded)
            {
                // OnLoaded(true) is forced when the new item has not flagged itself loaded, so it
                // is loaded before the callback below runs.
                Logger.Log("Loading created item " + m_createdItem.name, m_createdItem, Logger.DebugMask.Items);
                m_createdItem.OnLoaded(true);
            }

            // Callers receive the replacement item rather than this placeholder.
            m_onLoadedCallback?.Invoke(new ItemLoadInfo(m_createdItem));

            if (m_dummyLibItemModel.HasStock)
            {
                // Stock is generated after the callback; the second argument is false only for a
                // MultiShapeItem.
                m_createdItem.GenerateStock(m_createdItem.Model.StockSize, !(m_createdItem is MultiShapeItem));
            }
        }
        else
        {
            // Case for composite3d item which hasn't been loaded yet
            if (itemType != _itemTypes.CompositeObject3D.Name || m_dummyLibItemModel.IsKnownComposite3DItem)
            {
                // Reached when creation returned null for anything but a composite still loading
                // its source; the placeholder is destroyed without invoking m_onLoadedCallback.
                Logger.LogError("Created item is null!\n");
                DestroySelf(false);
            }
        }
    }

    /// <summary>
    /// An inline Source on the catalog item is used directly and processed synchronously. Without
    /// one, AssetManager fetches the document using the catalog id and SourceUrl, and the lambda
    /// keeps the target item and position for when it arrives.
    /// </summary>
    private void LoadCompositeItem(Composite3dItem item, string externalId, Vector3 localPosition)
    {
        Logger.Log("Loading composite item " + externalId, item, Logger.DebugMask.Items);
        if (!string.IsNullOrEmpty(Model.LibEntry.CatalogItem.Source))
        {
            // DB
            OnCompositeItemSourceAvailable(item, Model.LibEntry.CatalogItem.Source, localPosition);
        }
        else
        {
            // Web Service
            AssetManager.GetInstance().RequestItemCompositeSource(externalId, Model.LibEntry.CatalogItem.SourceUrl, source => OnCompositeItemSourceAvailable(item, source, localPosition));
        }
    }

    private void OnCompositeItemSourceAvailable(Composite3dItem item, string source, Vector3 localPosition)
    {
        // The document is read into the composite with a merchandising provenance built from the
        // composite's external id.
        ItemProvenance itemProvenance = new ItemProvenance(item.Model.GetExternalId(), ItemProvenanceType.Merchandising);
        SceneManager.GetInstance().ReadCompositeDocument(source, item , localPosition, itemProvenance);

        // Marked as soon as the document has been read; completion of the children's loading is
        // reported later through CompositeChildrenLoaded.
        item.ChildrenDummyCreated = true;

        OnCompositeItemLoaded(new ItemLoadInfo(item));
    }

    /// <summary>
    /// Clears the LibEntry and destroys this component, then waits for the composite's children to
    /// load. A non-composite item skips the wait and is reported straight away.
    /// </summary>
    private void OnCompositeItemLoaded(ItemLoadInfo loadInfo)
    {
        Composite3dItem composite3dItem = loadInfo.loadedItem as Composite3dItem;

        Logger.Log("OnCompositeItemLoaded : " + loadInfo.loadedItem.m_id + "\n",  loadInfo.loadedItem);
        Model.LibEntry = null;
        DestroyComponent(false, true);

        if (composite3dItem != null)
        {
            composite3dItem.AddOnChildrenLoadedCallBack(CompositeChildrenLoaded);
        }
        else
        {
            Logger.LogError("Loaded item is not a composite");
            CompositeChildrenLoaded(loadInfo);
        }
    }

    /// <summary>
    /// It unsubscribes itself first, so any later children-loaded notification does not repeat the
    /// count update or the callback.
    /// </summary>
    private void CompositeChildrenLoaded(ItemLoadInfo loadInfo)
    {
        Logger.Log("Composite children loaded for " + loadInfo.loadedItem.name, loadInfo.loadedItem, Logger.DebugMask.Items);

        Composite3dItem loadedComposite3DItem = loadInfo.loadedItem as Composite3dItem;
        if (loadedComposite3DItem != null)
        {
            loadedComposite3DItem.RemoveOnChildrenLoadedCallBack(CompositeChildrenLoaded);
        }

        // If there is only one child composite 3d item, transfer its contents to the parent composite 3d item
        if (loadInfo.loadedItem.Children.Count == 1)
        {
            // A composite whose only child is itself a composite absorbs that child. Root
            // references and children move up one level, and the emptied child is destroyed.
            Composite3dItem composite3DItemChild = loadInfo.loadedItem.Children[0] as Composite3dItem;
            if (composite3DItemChild != null)
            {
                Logger.LogWarning("3D composite item : " + loadInfo.loadedItem.m_id + " has only one 3D composite child item. Transferring contents\n", loadInfo.loadedItem);
                composite3DItemChild.TransferCompositeRootRecursively(loadInfo.loadedItem.Reference);
                composite3DItemChild.TransferChildrenTo(loadInfo.loadedItem);
                composite3DItemChild.DestroySelf(true);
            }
        }

        // Lowers the pending-load count raised in CreateCompositeItem, never below zero, then
        // notifies callers with the composite so they see its recursively loaded children.
        if (SceneManager.GetInstance().NodesToLoadCount > 0)
        {
            SceneManager.GetInstance().NodesToLoadCount--;
        }

        // Notify here to let the root process know about the recursively loaded children grand grand..... items
        m_onLoadedCallback?.Invoke(loadInfo);
    }

    /// <summary>
    /// Handles both the asynchronous request from Start and the direct call for id "-1". A null
    /// entry reports failure to listeners and destroys this item.
    /// </summary>
    private void OnLibEntryAvailable(LibEntry libEntry)
    {
        if (libEntry != null)
        {
            Logger.Log("DummyLibItem : " + m_id + " lib entry : " + m_dummyLibItemModel.ExternalId + " received\n", Logger.DebugMask.Items);

            Finish(libEntry);
        }
        else
        {
            Logger.LogError("Lib entry : " + m_dummyLibItemModel.ExternalId + " unavailable! Destroying item : " + m_id + "\n", this);

            OnLoaded(false);
            m_onLoadedCallback?.Invoke(new ItemLoadInfo((Item)null));
            DestroySelf(true);
        }
    }

    /// <summary>
    /// Fails only when there is no asset root although the catalog item names an asset bundle URL.
    /// With no URL, for example for a composite, creation continues without an asset root.
    /// </summary>
    private void OnContentLoaded()
    {
        if (m_assetTransform == null)
        {
            if (!string.IsNullOrEmpty(m_dummyLibItemModel.LibEntry.CatalogItem.Model3D?.AssetBundleResourceLocation?.Url))
            {
                Logger.LogError("Unable to create item as asset transform is undefined. Lib id : " + m_dummyLibItemModel.ExternalId + "\n", this);
            
                // The error notification is shown only outside scene loading and when a
                // GuidelineManager exists.
                if (!SceneManager.GetInstance().IsLoadingAnyScene && GuidelineManager.GetInstance() != null)
                {
                    NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Item #" + m_dummyLibItemModel.ExternalId + " 3D content is not valid", 2f), NotificationSkin.Basic, true);
                }
            
                OnLoaded(false);
            
                m_onLoadedCallback?.Invoke(new ItemLoadInfo((Item)null));
            
                DestroySelf(true);
            
                return;
            }
        }

        StartCoroutine(CreateItem());
    }

    /// <summary>
    /// Polls once per frame while Finish is waiting for a parent. It retries FindParent until a
    /// parent exists, then requests content once that parent Item is loaded or is the scene root
    /// with id -1. When it is not waiting, or once content is requested, the component disables
    /// itself so Update stops. A parent that is not an Item keeps it polling.
    /// </summary>
    private void Update()
    {
        if (!m_waitingForParentToLoad)
        {
            enabled = false;
        }
        else
        {
            if (Parent != null)
            {
                if (!IsAboutToBeDestroyed)
                {
                    Item item = Parent as Item;
                    if (item != null)
                    {
                        if (item.IsLoaded || item.m_id == -1)  // Scene root
                        {                        
                            AssetManager.GetInstance().RequestLoadItemContent(this, OnContentLoaded);
                            m_waitingForParentToLoad = false;
                            enabled = false;
                        }
                    }
                }
            }
            else
            {
                FindParent();
            }
        }
    }

    /// <summary>
    /// Stores the entry on the model, then routes by type. Composites go straight to
    /// OnContentLoaded. Items with a visual representation request their content now or once the
    /// parent loads. Anything else fails.
    /// </summary>
    private void Finish(LibEntry libEntry)
    {
        Logger.Log("Finish dummyLib Item " + libEntry.CatalogItem.Type, m_transform, Logger.DebugMask.Items);

        this.m_dummyLibItemModel.LibEntry = libEntry;
       
        if (libEntry.CatalogItem.Type != _itemTypes.CompositeObject3D.Name)  // Case of a composite item which hasn't been read yet
        {
            if (libEntry.HasVisualRepresentation)
            {
                // Content is requested only under a loaded parent or the scene root; otherwise,
                // including when no parent Item is found yet, Update takes over the wait.
                FindParent();

                Item parent = null;
                if (Parent != null)
                {
                    parent = Parent as Item;
                }

                if (parent != null)
                {
                    if (parent.IsLoaded || parent.m_id == -1)  // Scene root
                    {
                        AssetManager.GetInstance().RequestLoadItemContent(this, OnContentLoaded);
                    }
                    else
                    {
                        m_waitingForParentToLoad = true;
                        enabled = true;
                    }
                }
                else
                {
                    m_waitingForParentToLoad = true;
                    enabled = true;
                }
            }
            else
            {
                Logger.LogError("Unable to load 3D content for item " + m_id + " of type : " + libEntry.CatalogItem.Type + " and libId : " + libEntry.CatalogItem.Id);

                // Unlike OnContentLoaded, this notification is suppressed whenever a screenshotter
                // instance exists.
                if (!SceneManager.GetInstance().IsLoadingAnyScene && !ScreenshoterManager.GetInstance())
                {
                    NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Item #" + m_id + ", id: " + libEntry.CatalogItem.Id + " 3D content is undefined!", 2f), NotificationSkin.Basic, true);
                }

                OnLoaded(false);
                DestroySelf(true);
                m_onLoadedCallback?.Invoke(new ItemLoadInfo((Item)null));
            }
        }
        else
        {
            OnContentLoaded();
        }
    }
}
