/*
 * Builds 3D bays, their structural parts and the catalog items placed on them from a JSON 2D
 * layout document. The constructor deserializes the document and rejects one without bays. Create
 * then preloads every referenced catalog item as a hidden dummy, so bounds are known before
 * anything visible is built. After that it builds each bay and its parts one after another. Each
 * created node is recorded in the shared _loadedItems, which is handed to the callback on success
 * or used to destroy the created bays on failure. Preloaded items are destroyed in either case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using Newtonsoft.Json;
using UnityEngine;

public class BayItemsCreator
{
    /// <summary>
    /// Invoked once, with _loadedItems, at the end of a Create call that threw nothing.
    /// </summary>
    private Action<ItemLoadInfo> _onItemLoadedCallback;
    private Node _parent;
    private Vector3 _worldOrigin;
    private Quaternion _commonRotation;
    /// <summary>
    /// Collects bays and parts through WaitForItemLoad, and imported catalog items through
    /// AddRange, in creation order. CleanBayItems reads it on failure and the callback receives it
    /// on success.
    /// </summary>
    private LORREDOR.Displayer.Items.ItemLoadInfo _loadedItems = new LORREDOR.Displayer.Items.ItemLoadInfo(new List<Node>());
    private string _provenanceId;
    private BayProvenanceType _provenanceType;
    private ItemProvenance _itemsProvenance;
    private Document2D _document2D;
    /// <summary>
    /// Filled from the preload callbacks; each entry is flagged deleted and later destroyed in
    /// Create's finally block.
    /// </summary>
    private List<Item> _preloadedItems = new List<Item>();

    public BayItemsCreator(string source, string provenanceId, BayProvenanceType provenanceType, Node parent, Vector3 worldOrigin, Quaternion commonRotation, Action<ItemLoadInfo> onItemLoadedCallback)
    {
        _parent = parent;
        _worldOrigin = worldOrigin;
        _commonRotation = commonRotation;
        _onItemLoadedCallback = onItemLoadedCallback;

        _provenanceId = provenanceId;
        _provenanceType = provenanceType;
        // Project maps to Project; every other bay provenance maps to SmartSet.
        ItemProvenanceType itemProvenanceType = provenanceType == BayProvenanceType.Project ? ItemProvenanceType.Project : ItemProvenanceType.SmartSet;
        _itemsProvenance = new ItemProvenance(_provenanceId, itemProvenanceType);

        // Deserialization is eager, so a null document, a null Bays list or an empty one throws
        // here. CreateBays can therefore rely on at least one bay, which keeps its minX/maxX
        // bounds finite.
        _document2D = JsonConvert.DeserializeObject<Document2D>(source);
        if (_document2D?.Bays == null || _document2D.Bays.Count <= 0)
        {
            throw new EmptyOrNullBaysException("No Bays found in the Document2D");
        }
    }

    #region Bays Loading

    /// <summary>
    /// The order matters: every preload task must finish before the first bay is created, and the
    /// callback only runs after cleanup. A failed preload skips bay creation entirely and goes
    /// straight to the catch block.
    /// </summary>
    public async Task Create()
    {
        try
        {
            // We preload all CatalogItems, so we get all necessary bounds before creating their visual representation.
            await PreloadItems();

            await CreateBays(parent: _parent, 
                             worldOrigin: _worldOrigin, 
                             commonRotation: _commonRotation);
        }
        catch (Exception)
        {
            // Only BayItem nodes are destroyed, recursively. Parts and imported items are expected
            // to go with their bay rather than being destroyed one by one.
            CleanBayItems();
            throw;
        }
        finally
        {
            // Runs on both success and failure, so preload dummies never outlive Create. ToArray
            // snapshots the list before destruction.
            CleanPreloadNodes(_preloadedItems.ToArray());
        }

        // Reached only when no exception escaped, and after the preload items have already been
        // removed.
        _onItemLoadedCallback.Invoke(_loadedItems);
    }

    #region Preload CatalogItems

    /// <summary>
    /// Creates one task per catalog item id, including nested stacked and glorified children. Ids
    /// that repeat get separate dummies. Task.WhenAll faults if any single dummy fails to load, and
    /// Create ignores the returned Item array.
    /// </summary>
    private Task<Item[]> PreloadItems()
    {
        List<Task<Item>> tasks = new List<Task<Item>>();

        foreach (Bay2D bay2D in _document2D.Bays)
        {
            tasks.AddRange(CreatePreloadTasksFor(bay2D.BackPanelVisuals));
            tasks.AddRange(CreatePreloadTasksFor(bay2D.HeaderVisuals));
            tasks.AddRange(CreatePreloadTasksFor(bay2D.FooterVisuals));
            tasks.AddRange(CreatePreloadTasksFor(bay2D.LeftSideVisuals));
            tasks.AddRange(CreatePreloadTasksFor(bay2D.RightSideVisuals));

            // Null part collections are skipped, as they are in CreatePreloadTasksFor.
            if (bay2D.VerticalSeparators != null)
            {
                foreach (VerticalSeparator2D verticalSeparator2D in bay2D.VerticalSeparators)
                {
                    tasks.AddRange(CreatePreloadTasksFor(verticalSeparator2D.Visuals));
                }
            }

            if (bay2D.Shelves != null)
            {
                foreach (Shelf2D shelf2D in bay2D.Shelves)
                {
                    tasks.AddRange(CreatePreloadTasksFor(shelf2D.Visuals));
                    tasks.AddRange(CreatePreloadTasksFor(shelf2D.Testers));
                    tasks.AddRange(CreatePreloadTasksFor(shelf2D.Products));
                }
            }

            if (bay2D.Hooks != null)
            {
                foreach (Hook2D hook2D in bay2D.Hooks)
                {
                    if (hook2D.HookedItem != null)
                    {
                        // Only the hooked item's own id is preloaded here; its children are not
                        // walked.
                        tasks.Add(CreatePreloadDummyTask(hook2D.HookedItem.Id));
                    }
                }
            }
        }
        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// A null collection yields an empty list. For each item, the item's own task comes first,
    /// followed by its descendants.
    /// </summary>
    private List<Task<Item>> CreatePreloadTasksFor(IEnumerable<CatalogItem2D> catalogItems)
    {
        List<Task<Item>> preloadTasks = new List<Task<Item>>();
        if (catalogItems != null)
        {
            foreach (CatalogItem2D catalogItem in catalogItems)
            {
                preloadTasks.Add(CreatePreloadDummyTask(catalogItem.Id));
                preloadTasks.AddRange(CreatePreloadChildrenDummiesTasks(catalogItem));
            }
        }
        return preloadTasks;
    }

    /// <summary>
    /// The dummy is parented under the creator's root node and initialised with index -1. Its task
    /// completes from the load callback: a null load info or loaded item faults it with the
    /// external id. The Try* calls keep a repeated callback from throwing.
    /// </summary>
    private Task<Item> CreatePreloadDummyTask(string externalId)
    {
        GameObject dummyGameObject = new GameObject("dummy");
        dummyGameObject.transform.SetParent(_parent.Transform);
        dummyGameObject.transform.localRotation = Quaternion.identity;
        DummyLibItem dummyItem = dummyGameObject.AddComponent<DummyLibItem>();
        var model = new LORREDOR.Displayer.Items.Model.DummyLibItemModel();
        model.ExternalId = externalId;
        model.Provenance = _itemsProvenance;
        dummyItem.Init(-1, model);

        var taskCompletion = new TaskCompletionSource<Item>();
        dummyItem.AddOnLoadedCallback((itemLoadInfo) =>
        {
            if (itemLoadInfo == null || itemLoadInfo.loadedItem == null)
            {
                taskCompletion.TrySetException(new Exception("Unable to load item: " + externalId));
            }
            else
            {
                // Marked deleted so the preloaded copy is treated as discardable, then recorded
                // for CleanPreloadNodes.
                itemLoadInfo.loadedItem.IsDeleted = true;
                _preloadedItems.Add(itemLoadInfo.loadedItem);
                taskCompletion.TrySetResult(itemLoadInfo.loadedItem);
            }
        });
        return taskCompletion.Task;
    }

    /// <summary>
    /// Depth-first recursion through Stack and GlorifiedItems. For example, an item whose stack
    /// holds A, where A has glorified child B, yields tasks for A then B; the caller adds the item
    /// itself.
    /// </summary>
    private List<Task<Item>> CreatePreloadChildrenDummiesTasks(CatalogItem2D item2D)
    {
        List<Task<Item>> preloadTasks = new List<Task<Item>>();
        if (item2D.Stack != null)
        {
            foreach (CatalogItem2D childStackedItem in item2D.Stack)
            {
                preloadTasks.Add(CreatePreloadDummyTask(childStackedItem.Id));
                preloadTasks.AddRange(CreatePreloadChildrenDummiesTasks(childStackedItem));
            }
        }
        if (item2D.GlorifiedItems != null)
        {
            foreach (CatalogItem2D childGlorifiedItem in item2D.GlorifiedItems)
            {
                preloadTasks.Add(CreatePreloadDummyTask(childGlorifiedItem.Id));
                preloadTasks.AddRange(CreatePreloadChildrenDummiesTasks(childGlorifiedItem));
            }
        }
        return preloadTasks;
    }

    /// <summary>
    /// A null array returns at once, and null entries are skipped.
    /// </summary>
    private void CleanPreloadNodes(Item[] preloadedItems)
    {
        if (preloadedItems == null)
        {
            return;
        }

        foreach (var item in preloadedItems)
        {
            if (item == null)
            {
                continue;
            }
            item.DestroySelf(true);
        }
    }

    #endregion Preload CatalogItems

    private void CleanBayItems()
    {
        foreach (Node node in _loadedItems.loadedNodes)
        {
            if (node is BayItem)
            {
                node.DestroyRecursively(true);
            }
        }
    }

    /// <summary>
    /// First pass finds the overall x extent and the deepest bay. Example: bays at x=0 width 1 and
    /// x=1 width 1.5 give minX=0, maxX=2.5 and xOffset=1.25.
    /// </summary>
    private async Task CreateBays(Node parent, Vector3 worldOrigin, Quaternion commonRotation)
    {
        var minX = float.PositiveInfinity;
        var maxX = float.NegativeInfinity;
        var maxDepth = float.NegativeInfinity;
        foreach (var bay in _document2D.Bays)
        {
            if (bay.PositionInMeters.x < minX)
            {
                minX = bay.PositionInMeters.x;
            }
            if (bay.PositionInMeters.x + bay.SizeInMeters.x > maxX)
            {
                maxX = bay.PositionInMeters.x + bay.SizeInMeters.x;
            }
            if (bay.SizeInMeters.z > maxDepth)
            {
                maxDepth = bay.SizeInMeters.z;
            }
        }

        // Subtracting this centres the whole row on worldOrigin along x.
        var xOffset = (minX + maxX) * 0.5f;

        foreach (Bay2D bay2D in _document2D.Bays)
        {
            // Adding half the width moves each position to the bay centre: with the example above,
            // the bays land at x=-0.75 and x=0.5. The z term centres shallower bays within the
            // deepest one; a 0.4 m bay beside a 0.6 m bay shifts by 0.1.
            Vector3 localPosition = new Vector3(bay2D.PositionInMeters.x - xOffset + bay2D.SizeInMeters.x * 0.5f, 
                                                bay2D.PositionInMeters.y, 
                                                bay2D.PositionInMeters.z + (maxDepth - bay2D.SizeInMeters.z) * 0.5f);
            // The bay postion is relative to the bay to draw, therefore to get the worldPosition we need to apply the rotation of that bay
            Vector3 worldPosition = commonRotation * localPosition + worldOrigin;

            // Bays are built strictly one after another, each awaited before its parts.
            BayItem bayItem = await CreateBay(parent, worldPosition, commonRotation);

            if (!string.IsNullOrEmpty(bay2D.Comment))
            {
                // Places the note at the top of the bay, centred in width and depth from the bay's
                // stored corner position.
                var commentOffset = new Vector3(bay2D.SizeInMeters.x * 0.5f, bay2D.SizeInMeters.y, bay2D.SizeInMeters.z * 0.5f);
                Note2DImporter.Import(bayItem, commentOffset, bay2D.Comment);
            }

            // This bay's parts and items are finished before the next bay starts.
            await CreateBayPartsAndItems(bay2D, bayItem);
        }
    }

    #endregion Bays Loading

    #region Item / Part creation helpers

    /// <summary>
    /// The position and rotation are world values rather than local ones. The Node parent is set
    /// separately from the Unity transform parent.
    /// </summary>
    private Task<BayItem> CreateBay(Node parent, Vector3 bayPosition, Quaternion rotation)
    {
        BayItem bayItem = (new GameObject() { transform = { parent = parent.Transform, position = bayPosition, rotation = rotation } }).AddComponent<BayItem>();
        var model = new BayItemModel(_provenanceId, _provenanceType);
        bayItem.Init(-1, model);
        bayItem.Parent = parent;
        return WaitForItemLoad(bayItem);
    }

    #endregion Item / Part creation helpers

    #region Generate BayParts / Items

    /// <summary>
    /// The back panel is always created. Header, footer and sides are created only when their raw
    /// height or width is positive. Shelves, separators and hooks follow in that order. Each part
    /// is awaited before its visuals are imported relative to it, and every imported item is
    /// appended to _loadedItems.
    /// </summary>
    private async Task CreateBayPartsAndItems(Bay2D bay2D, BayItem bayItem)
    {
        BayBackPanelItem bayBackPanelItem = await CreateBackPanel(bay2D, bayItem);
        if (bay2D.BackPanelVisuals != null)
        {
            // The back panel origin is at the centre of its inner width, so this shifts the
            // visuals to its left edge. For example, a 1.0 m bay with 0.05 m sides gives an inner
            // width of 0.9 and an offset of -0.45.
            var offset = new Vector3(-(bay2D.SizeInMeters.x - bay2D.LeftSideWidthInMeters - bay2D.RightSideWidthInMeters) * 0.5f, 0, 0);
            var backPanelItems = await CatalogItem2DImporter.ImportVisualItems(_itemsProvenance, bay2D.BackPanelVisuals, bayBackPanelItem, offset);
            _loadedItems.loadedNodes.AddRange(backPanelItems);
        }

        if (bay2D.HeaderHeight > 0)
        {
            BayHeaderItem bayHeaderItem = await CreateHeader(bay2D, bayItem);
            if (bay2D.HeaderVisuals != null)
            {
                // Moves the import origin from the part centre to its minimum x and z corner, the
                // same corner convention used for the other parts.
                var offset = new Vector3(-bay2D.SizeInMeters.x * 0.5f, 0, -bay2D.SizeInMeters.z * 0.5f);
                var headerItems = await CatalogItem2DImporter.ImportVisualItems(_itemsProvenance, bay2D.HeaderVisuals, bayHeaderItem, offset);
                _loadedItems.loadedNodes.AddRange(headerItems);
            }
        }

        if (bay2D.FooterHeight > 0)
        {
            BayFooterItem bayFooterItem = await CreateFooter(bay2D, bayItem);
            if (bay2D.FooterVisuals != null)
            {
                var offset = new Vector3(-bay2D.SizeInMeters.x * 0.5f, 0, -bay2D.SizeInMeters.z * 0.5f);
                var footerItems = await CatalogItem2DImporter.ImportVisualItems(_itemsProvenance, bay2D.FooterVisuals, bayFooterItem, offset);
                _loadedItems.loadedNodes.AddRange(footerItems);
            }
        }

        if (bay2D.LeftSideWidth > 0)
        {
            BayLeftSideItem bayLeftSideItem = await CreateLeftSide(bay2D, bayItem);
            if (bay2D.LeftSideVisuals != null)
            {
                // The side's own width is used here, not the bay width, because the side transform
                // sits at the centre of its strip.
                Vector3 offset = new Vector3(-bay2D.LeftSideWidthInMeters * 0.5f, 0, -bay2D.SizeInMeters.z * 0.5f);
                List<Item> leftSideItems = await CatalogItem2DImporter.ImportVisualItems(_itemsProvenance, bay2D.LeftSideVisuals, bayLeftSideItem, offset);
                _loadedItems.loadedNodes.AddRange(leftSideItems);
            }
        }

        if (bay2D.RightSideWidth > 0)
        {
            BayRightSideItem bayRightSideItem = await CreateRightSide(bay2D, bayItem);
            if (bay2D.RightSideVisuals != null)
            {
                Vector3 offset = new Vector3(-bay2D.RightSideWidthInMeters * 0.5f, 0, -bay2D.SizeInMeters.z * 0.5f);
                var rightSideItems = await CatalogItem2DImporter.ImportVisualItems(_itemsProvenance, bay2D.RightSideVisuals, bayRightSideItem, offset);
                _loadedItems.loadedNodes.AddRange(rightSideItems);
            }
        }

        if (bay2D.Shelves != null)
        {
            foreach (Shelf2D shelf in bay2D.Shelves)
            {
                BayShelfItem bayShelfItem = await CreateShelf(bay2D, shelf, bayItem);

                if (shelf.Visuals != null)
                {
                    Vector3 offset = new Vector3(-shelf.SizeInMeters.x * 0.5f, 0, -shelf.SizeInMeters.z * 0.5f);
                    var shelfItems = await CatalogItem2DImporter.ImportVisualItems(_itemsProvenance, shelf.Visuals, bayShelfItem, offset);
                    _loadedItems.loadedNodes.AddRange(shelfItems);
                }
                // Testers and products are placed with the shelf's world position and rotation,
                // not with a corner offset like the visuals.
                var shelfItemsOn = await CatalogItem2DImporter.ImportOnShelf(_itemsProvenance, bayShelfItem, shelf.SizeInMeters, shelf.Testers, shelf.Products, bayShelfItem.transform.position, bayShelfItem.transform.rotation);
                _loadedItems.loadedNodes.AddRange(shelfItemsOn);
            }
        }

        if (bay2D.VerticalSeparators != null)
        {
            foreach (VerticalSeparator2D verticalSeparator in bay2D.VerticalSeparators)
            {
                BayVerticalSeparatorItem bayVerticalSeparatorItem = await CreateVerticalSeparator(bay2D, verticalSeparator, bayItem);

                if (verticalSeparator.Visuals != null)
                {
                    Vector3 offset = new Vector3(-verticalSeparator.SizeInMeters.x * 0.5f, 0, -verticalSeparator.SizeInMeters.z * 0.5f);
                    var vSeparatorItems = await CatalogItem2DImporter.ImportVisualItems(_itemsProvenance, verticalSeparator.Visuals, bayVerticalSeparatorItem, offset);
                    _loadedItems.loadedNodes.AddRange(vSeparatorItems);
                }
            }
        }

        if (bay2D.Hooks != null)
        {
            foreach (Hook2D hook in bay2D.Hooks)
            {
                BayHookItem bayHookItem = await CreateHook(bay2D, hook, bayItem);

                if (hook.HookedItem != null)
                {
                    // The hook anchor is at the bottom of the hooking bar. Position it at the middle of the depth.
                    var offset = new Vector3(0, 0, -hook.SizeInMeters.z * 0.5f);
                    // The hook depth is passed as well, alongside the mid-depth offset.
                    List<Item> hookedItems = await CatalogItem2DImporter.ImportHookedItemWithChildren(_itemsProvenance, hook.HookedItem, bayHookItem, offset, hook.SizeInMeters.z);
                    _loadedItems.loadedNodes.AddRange(hookedItems);
                }
            }
        }
    }

    /// <summary>
    /// Completes when the item's Loaded event fires. On success the item is recorded in
    /// _loadedItems and the same instance is returned; a failure or null item faults the task with
    /// the part type name.
    /// </summary>
    private Task<T> WaitForItemLoad<T>(T partItem) where T : Item
    {
        var taskCompletion = new TaskCompletionSource<T>();
        partItem.Loaded += (item, success) =>
        {
            if (!success || item == null)
            {
                taskCompletion.TrySetException(new Exception("Unable to create bay part: " + typeof(T)?.ToString()));
            }
            else
            {
                _loadedItems.loadedNodes.Add(item);
                taskCompletion.SetResult(partItem);
            }
        };
        return taskCompletion.Task;
    }

    #region BayPart Creation

    /// <summary>
    /// Spans the area between the sides and between footer and header. Its depth is a near-zero
    /// 0.0001 m.
    /// </summary>
    private Task<BayBackPanelItem> CreateBackPanel(Bay2D bay2D, BayItem parent)
    {
        // Inner size of the back panel
        var size = new Vector3(bay2D.SizeInMeters.x - bay2D.LeftSideWidthInMeters - bay2D.RightSideWidthInMeters,
                               bay2D.SizeInMeters.y - bay2D.FooterHeightInMeters - bay2D.HeaderHeightInMeters,
                               0.0001f);

        // x sits at the inner span's centre: -W/2 + left + inner/2, which is 0 when the sides are
        // equal. y starts at the footer's top. z sits just behind the bay's back face at depth/2
        // plus half the thickness.
        BayBackPanelItem backPanelItem = (new GameObject()
        {
            transform =
            {
                parent = parent.Transform,
                localPosition = new Vector3(-bay2D.SizeInMeters.x * 0.5f + bay2D.LeftSideWidthInMeters + size.x * 0.5f,
                                            bay2D.FooterHeightInMeters,
                                            bay2D.SizeInMeters.z * 0.5f + size.z * 0.5f),
                localRotation = Quaternion.identity
            }
        }).AddComponent<BayBackPanelItem>();
        var model = new BayBackPanelItemModel(size, bay2D.BackPanelColor, bay2D.BackPanelTextureId, bay2D.BackPanelTextureFillMode);
        backPanelItem.Init(-1, model);
        // Marks the part as an assembled piece of the parent bay, identified by the bay's
        // Reference.
        backPanelItem.Model.SetAssembledItemPart(true, parent.Reference);
        backPanelItem.Parent = parent;
        return WaitForItemLoad(backPanelItem);
    }

    private Task<BayHeaderItem> CreateHeader(Bay2D bay2D, BayItem parent)
    {
        Vector3 size = new Vector3(bay2D.SizeInMeters.x, bay2D.HeaderHeightInMeters, bay2D.SizeInMeters.z);

        // Local y equals the bay height minus the header height, which puts the header at the top;
        // a 2 m bay with a 0.3 m header gives y=1.7.
        BayHeaderItem headerItem = (new GameObject() { transform = { parent = parent.Transform, localPosition = new Vector3(0, bay2D.SizeInMeters.y - size.y, 0), localRotation = Quaternion.identity } }).AddComponent<BayHeaderItem>();
        var model = new BayHeaderItemModel(size, bay2D.HeaderColor, bay2D.HeaderTextureId, bay2D.HeaderTextureFillMode);
        headerItem.Init(-1, model);
        headerItem.Model.SetAssembledItemPart(true, parent.Reference);
        headerItem.Parent = parent;
        return WaitForItemLoad(headerItem);
    }

    private Task<BayFooterItem> CreateFooter(Bay2D bay2D, BayItem parent)
    {
        Vector3 size = new Vector3(bay2D.SizeInMeters.x, bay2D.FooterHeightInMeters, bay2D.SizeInMeters.z);

        // The footer sits at the bay origin and spans the full width and depth.
        BayFooterItem footerItem = (new GameObject() { transform = { parent = parent.Transform, localPosition = new Vector3(0, 0, 0), localRotation = Quaternion.identity } }).AddComponent<BayFooterItem>();
        var model = new BayFooterItemModel(size, bay2D.FooterColor, bay2D.FooterTextureId, bay2D.FooterTextureFillMode);
        footerItem.Init(-1, model);
        footerItem.Model.SetAssembledItemPart(true, parent.Reference);
        footerItem.Parent = parent;
        return WaitForItemLoad(footerItem);
    }

    private Task<BayLeftSideItem> CreateLeftSide(Bay2D bay2D, BayItem parent)
    {
        Vector3 size = new Vector3(bay2D.LeftSideWidthInMeters, bay2D.SizeInMeters.y - bay2D.FooterHeightInMeters - bay2D.HeaderHeightInMeters, bay2D.SizeInMeters.z);

        // x=(left-W)/2 centres the strip against the left edge; with W=1 and left=0.1 that is
        // -0.45. Its height excludes the footer and header, and it starts on top of the footer.
        BayLeftSideItem leftSideItem = (new GameObject() { transform = { parent = parent.Transform, localPosition = new Vector3((size.x - bay2D.SizeInMeters.x) * 0.5f, bay2D.FooterHeightInMeters, 0), localRotation = Quaternion.identity } }).AddComponent<BayLeftSideItem>();
        var model = new BayLeftSideItemModel(size, bay2D.LeftSideColor, bay2D.LeftSideTextureId, bay2D.LeftSideTextureFillMode);
        leftSideItem.Init(-1, model);
        leftSideItem.Model.SetAssembledItemPart(true, parent.Reference);
        leftSideItem.Parent = parent;
        return WaitForItemLoad(leftSideItem);
    }

    private Task<BayRightSideItem> CreateRightSide(Bay2D bay2D, BayItem parent)
    {
        Vector3 size = new Vector3(bay2D.RightSideWidthInMeters, bay2D.SizeInMeters.y - bay2D.FooterHeightInMeters - bay2D.HeaderHeightInMeters, bay2D.SizeInMeters.z);

        // Mirror of the left side: x=(W-right)/2 centres it against the right edge.
        BayRightSideItem rightSideItem = (new GameObject() { transform = { parent = parent.Transform, localPosition = new Vector3((bay2D.SizeInMeters.x - size.x) * 0.5f, bay2D.FooterHeightInMeters, 0), localRotation = Quaternion.identity } }).AddComponent<BayRightSideItem>();
        var model = new BayRightSideItemModel(size, bay2D.RightSideColor, bay2D.RightSideTextureId, bay2D.RightSideTextureFillMode);
        rightSideItem.Init(-1, model);
        rightSideItem.Model.SetAssembledItemPart(true, parent.Reference);
        rightSideItem.Parent = parent;
        return WaitForItemLoad(rightSideItem);
    }

    private Task<BayShelfItem> CreateShelf(Bay2D bay2D, Shelf2D shelf2D, BayItem parent)
    {
        Vector3 size = shelf2D.SizeInMeters;
        // The inner origin sits at the left side's inner edge, the footer's top and minus half the
        // depth. The shelf's 2D position is measured from this point.
        var offset = new Vector3(-bay2D.SizeInMeters.x * 0.5f + bay2D.LeftSideWidthInMeters,
                                 bay2D.FooterHeightInMeters,
                                 -bay2D.SizeInMeters.z * 0.5f);
        // Moves from the shelf's stored corner to its centre in x and z; y stays at its bottom.
        var item2DOffset = new Vector3(size.x * 0.5f, 0, size.z * 0.5f);
        BayShelfItem shelfItem = (new GameObject() { transform = { parent = parent.Transform, localPosition = offset + shelf2D.PositionInMeters + item2DOffset, localRotation = Quaternion.identity } }).AddComponent<BayShelfItem>();
        var model = new BayShelfItemModel(size, shelf2D.Color, shelf2D.TextureId, shelf2D.TextureFillMode);
        shelfItem.Init(-1, model);
        shelfItem.Model.SetAssembledItemPart(true, parent.Reference);
        shelfItem.Parent = parent;

        if (!string.IsNullOrEmpty(shelf2D.Comment))
        {
            // The note sits at the top of the shelf, centred in width, with no depth offset.
            var commentOffset = new Vector3(shelf2D.SizeInMeters.x * 0.5f, shelf2D.SizeInMeters.y, 0);
            Note2DImporter.Import(shelfItem, commentOffset, shelf2D.Comment);
        }

        return WaitForItemLoad(shelfItem);
    }

    private Task<BayVerticalSeparatorItem> CreateVerticalSeparator(Bay2D bay2D, VerticalSeparator2D verticalSeparator2D, BayItem parent)
    {
        Vector3 size = verticalSeparator2D.SizeInMeters;
        var offset = new Vector3(-bay2D.SizeInMeters.x * 0.5f + bay2D.LeftSideWidthInMeters,
                                 bay2D.FooterHeightInMeters,
                                 -bay2D.SizeInMeters.z * 0.5f);
        // Same corner-to-centre shift as shelves: x and z only, with y kept at the bottom.
        var item2DOffset = new Vector3(size.x * 0.5f, 0, size.z * 0.5f);
        BayVerticalSeparatorItem verticalSeparatorItem = (new GameObject() { transform = { parent = parent.Transform, localPosition = offset + verticalSeparator2D.PositionInMeters + item2DOffset, localRotation = Quaternion.identity } }).AddComponent<BayVerticalSeparatorItem>();
        var model = new BayVerticalSeparatorItemModel(size, verticalSeparator2D.Color, verticalSeparator2D.TextureId, verticalSeparator2D.TextureFillMode);
        verticalSeparatorItem.Init(-1, model);
        verticalSeparatorItem.Model.SetAssembledItemPart(true, parent.Reference);
        verticalSeparatorItem.Parent = parent;

        if (!string.IsNullOrEmpty(verticalSeparator2D.Comment))
        {
            var commentOffset = new Vector3(verticalSeparator2D.SizeInMeters.x * 0.5f, verticalSeparator2D.SizeInMeters.y, 0);
            Note2DImporter.Import(verticalSeparatorItem, commentOffset, verticalSeparator2D.Comment);
        }
        return WaitForItemLoad(verticalSeparatorItem);
    }

    private Task<BayHookItem> CreateHook(Bay2D bay2D, Hook2D hook2D, BayItem parent)
    {
        Vector3 size = hook2D.SizeInMeters;
        var offset = new Vector3(-bay2D.SizeInMeters.x * 0.5f + bay2D.LeftSideWidthInMeters,
                                 bay2D.FooterHeightInMeters,
                                 -bay2D.SizeInMeters.z * 0.5f);
        // Unlike shelves and separators, the hook is centred on all three axes, y included.
        var item2DOffset = size * 0.5f;
        BayHookItem hookItem = (new GameObject() { transform = { parent = parent.Transform, localPosition = offset + hook2D.PositionInMeters + item2DOffset, localRotation = Quaternion.identity } }).AddComponent<BayHookItem>();
        // Only the hook depth goes into the model; colour and texture are not passed.
        var model = new BayHookItemModel(size.z);
        hookItem.Init(-1, model);
        hookItem.Model.SetAssembledItemPart(true, parent.Reference);
        hookItem.Parent = parent;

        if (!string.IsNullOrEmpty(hook2D.Comment))
        {
            // Placed at the middle height of the hook relative to its centred origin.
            var commentOffset = new Vector3(0, hook2D.SizeInMeters.y * 0.5f, 0);
            Note2DImporter.Import(hookItem, commentOffset, hook2D.Comment);
        }

        return WaitForItemLoad(hookItem);
    }

    #endregion BayPart Creation

    #endregion Generate BayParts / Items
}
