/*
 * Reads a JSON 2D layout of bays and shelves and creates the matching 3D testers and products on
 * the shelves of a parent mapping item. Import works in two phases. First, each tester and product
 * id, and the ids of their stacked and glorified children, is loaded through a temporary dummy
 * under the parent. Only after all those loads finish are the shelf items created. Each 2D bay is
 * paired with a parent bay by its rank in x, and each 2D shelf gets a two-part index that must
 * equal a 3D shelf's index. Created nodes are recorded for rollback on failure, and preloaded
 * items are destroyed whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Utils;
using Newtonsoft.Json;
using UnityEngine;


/* US class that converts a 2DPackage in 3D items.
 * 
 */
public class SmartImporterOfItems
{
    /// <summary>
    /// Called once with every recorded node, and only when Import finishes without an exception.
    /// </summary>
    private Action<ItemLoadInfo> _onItemLoadedCallback;

    private G2dMappingItem _parent;
    private ItemProvenance _itemsProvenance;
    
    // Document2D and it's bays
    private Document2D         _document2D;
    
    // loaded items infos : needed to correctly clean loaded items in case of error during the process
    private ItemLoadInfo _loadedItems = new ItemLoadInfo(new List<Node>());
    /// <summary>
    /// Filled by the preload callbacks; each entry is already flagged deleted and is destroyed in
    /// Import's finally block.
    /// </summary>
    private List<Item> _preloadedItems = new List<Item>();

    // Internal class needed to handle robustness
    private class Shelf2DWithIndex
    {
        public Shelf2D    Shelf2D;
        /// <summary>
        /// Index[0] is the column within a height group, counted along x. Index[1] is the height
        /// group, numbered in the order groups are found while scanning shelves from the lowest top
        /// edge upward.
        /// </summary>
        public readonly int[]     Index = new int[2];
    }

    /// <summary>
    /// The JSON is parsed right away. A null parse result or an empty bay list throws
    /// EmptyOrNullBaysException, so a constructed importer always has at least one bay.
    /// </summary>
    public SmartImporterOfItems(string source, string guidelineId, G2dMappingItem parent, Action<ItemLoadInfo> onItemLoadedCallback)
    {
        _parent                     = parent;
        _onItemLoadedCallback       = onItemLoadedCallback;
        _itemsProvenance            = new ItemProvenance(guidelineId, ItemProvenanceType.JsonImported);
        _document2D = JsonConvert.DeserializeObject<Document2D>(source);
        if (_document2D?.Bays == null || _document2D.Bays.Count <= 0)
        {
            throw new EmptyOrNullBaysException("No Bays found in the Document2D");
        }
    }

    // Import method
    // The items are created as child of parent object ( ex, if parent is a floor, imported bays items will be children of their corresponding floor's bay )
    public async Task Import()
    {
        try
        {
            // Creation starts only after every preload has completed, so a failed preload faults
            // the awaited task and no shelf items are built.
            await PreloadItems();
            await CreateItems(_parent);
        }
        catch (System.Exception)
        {
            // Removes only nodes that CreateShelfItems has already recorded; the bare throw
            // rethrows the original exception to the caller.
            CleanCreatedItems();
            throw;
        }
        finally
        {
            // Runs on both success and failure, so preloaded items never outlive Import. The list
            // is copied to an array before destroying.
            CleanPreloadedItems(_preloadedItems.ToArray());
        }
        
        // Reached only when neither preloading nor creation threw.
        _onItemLoadedCallback(_loadedItems);
    }
    
    #region Preloading
    
    /// <summary>
    /// Collects preload tasks from every shelf of every bay, skipping bays whose shelf list is
    /// null. The combined task faults if any dummy fails to load.
    /// </summary>
    private Task<Item[]> PreloadItems()
    {
        var itemsPreloadTasks = new List<Task<Item>>();

        foreach (Bay2D bay2d in _document2D.Bays)
        {
            if (bay2d.Shelves == null)
                continue;
            
            foreach (Shelf2D shelf2D in bay2d.Shelves)
            {
                itemsPreloadTasks.AddRange(CreatePreloadTasksFor(shelf2D.Testers));
                itemsPreloadTasks.AddRange(CreatePreloadTasksFor(shelf2D.Products));
            }
        }
        
        return Task.WhenAll(itemsPreloadTasks);
    }
    
    /// <summary>
    /// A null collection yields an empty list. Each item adds its own dummy followed by dummies for
    /// its nested items, depth first. An id that occurs several times gets one dummy per
    /// occurrence.
    /// </summary>
    private List<Task<Item>> CreatePreloadTasksFor(IEnumerable<CatalogItem2D> catalogItems)
    {
        var itemsPreloadTasks = new List<Task<Item>>();
        
        if (catalogItems == null)
            return itemsPreloadTasks;
        
        foreach (var i in catalogItems)
        {
            itemsPreloadTasks.Add(CreatePreloadDummyTask(i.Id));
            itemsPreloadTasks.AddRange(CreatePreloadChildrenDummiesTasks(i));
        }

        return itemsPreloadTasks;
    }

    /// <summary>
    /// Builds a dummy GameObject under the parent with identity local rotation, and a DummyLibItem
    /// model carrying the id and provenance. The dummy's load callback is bridged to a
    /// TaskCompletionSource, so callers can await the load.
    /// </summary>
    private Task<Item> CreatePreloadDummyTask(string externalId)
    {
        var dummyNodeObj       = new GameObject("dummy");
        dummyNodeObj.transform.SetParent(_parent.Transform);
        dummyNodeObj.transform.localRotation = Quaternion.identity;
        var dummy       = dummyNodeObj.AddComponent<DummyLibItem>();
        DummyLibItemModel dummyModel = new DummyLibItemModel();
        dummyModel.ExternalId = externalId;
        dummyModel.Provenance = _itemsProvenance;
        dummy.Init(-1, dummyModel);

        TaskCompletionSource<Item> taskCompletion = new TaskCompletionSource<Item>();
        
        dummy.AddOnLoadedCallback((itemLoadInfo) =>
        {
            // A missing load result faults the task with a message naming the id, which in turn
            // faults PreloadItems.
            if (itemLoadInfo == null || itemLoadInfo.loadedItem == null)
            {
                taskCompletion.TrySetException(new Exception($"Unable to load item: {externalId}"));
                return;
            }

            // The item is flagged and recorded before the task completes, so it is already in
            // _preloadedItems when WhenAll resumes Import.
            itemLoadInfo.loadedItem.IsDeleted = true;
            _preloadedItems.Add(itemLoadInfo.loadedItem);
            taskCompletion.TrySetResult(itemLoadInfo.loadedItem);
        });
        return taskCompletion.Task;
    }
    
    /// <summary>
    /// Recurses through both Stack and GlorifiedItems, so children at any depth get dummies; null
    /// lists are skipped.
    /// </summary>
    private List<Task<Item>> CreatePreloadChildrenDummiesTasks(CatalogItem2D item2D)
    {
        var preloadTasks = new List<Task<Item>>();
        
        if (item2D.Stack != null)
        {
            foreach (var c in item2D.Stack)
            {
                preloadTasks.Add(CreatePreloadDummyTask(c.Id));
                preloadTasks.AddRange(CreatePreloadChildrenDummiesTasks(c));
            }
        }

        if (item2D.GlorifiedItems != null)
        {
            foreach (var g in item2D.GlorifiedItems)
            {
                preloadTasks.Add(CreatePreloadDummyTask(g.Id));
                preloadTasks.AddRange(CreatePreloadChildrenDummiesTasks(g));
            }
        }

        return preloadTasks;
    }
    
    /// <summary>
    /// A null array, or null entries within it, are skipped.
    /// </summary>
    private void CleanPreloadedItems(Item[] preloadedItems)
    {
        if (preloadedItems == null)
            return;
        
        foreach (var item in preloadedItems)
        {
            if (item == null)
                continue;
            
            item.DestroySelf(true);
        }
    }
    
    #endregion
    
    
    /// <summary>
    /// Covers only nodes that CreateShelfItems has already added to _loadedItems.
    /// </summary>
    private void CleanCreatedItems()
    {
        foreach (var node in _loadedItems.loadedNodes)
        {
            node.DestroyRecursively(true);
        }
    }

    // Item creation sequence
    // 1 : The Bays are sorted en function of their position in x
    // 2 : The 2D shelves are indexed by grouping them in function of their height and position in x
    // 3 : Each 2D shelf is matched with the parent's 3D shelf of the same index
    // 4 : The different shelves items are created
    private async Task CreateItems(G2dMappingItem parent)
    {
        // bayIndex serves both as the position in the x-sorted list and as the parent's bay
        // mapping index, so the leftmost 2D bay maps to bay 0.
        List<Bay2D> sorted2DBays = Sort2DBays(_document2D.Bays);
        int bayIndex = 0;
        while (bayIndex < sorted2DBays.Count)
        {
            var bay2D = sorted2DBays[bayIndex];
            G2dMappingItem.BayMappingInfo bayMappingInfos;
            try
            {
                bayMappingInfos = parent.GetBayMappingInfo(bayIndex);
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString());
                bayIndex++;
                continue;
            }
            var shelves3DWithIndex = bayMappingInfos.shelfMappingInfos;
            // A null shelf list is treated as empty.
            var shelves2DWithIndex = Create2DShelvesIndexes(bay2D.Shelves ?? new List<Shelf2D>());

            foreach (var shelf2DWithIndex in shelves2DWithIndex)
            {
                Shelf2D shelf2D               = shelf2DWithIndex.Shelf2D;
                int[]    shelf2DIndex          = shelf2DWithIndex.Index;
                bool    found                = false;
                // The first 3D shelf whose two index parts both match is used. Shelves are awaited
                // one after another.
                foreach (var shelf3DWithIndex in shelves3DWithIndex)
                {
                    int[] shelf3DIndex = shelf3DWithIndex.index;
                    if (shelf2DIndex[0] != shelf3DIndex[0] || shelf2DIndex[1] != shelf3DIndex[1])
                        continue;
                    
                    found = true;
                    await CreateShelfItems(parent, shelf3DWithIndex, shelf2D);
                    break;
                }

                if (!found)
                {
                    // An unmatched 2D shelf is logged and its items are not created; the import
                    // continues.
                    Logger.LogError($"No shelf3DIndex found for shelf2DIndex : ( {shelf2DIndex[0]} - {shelf2DIndex[1]} )\n");
                }
            }
            
            bayIndex++;
        }
        
    }
    
    // Creates products and testers for a given shelf, define by its transform and its bounds
    private async Task CreateShelfItems(G2dMappingItem parent, G2dMappingItem.ShelfMappingInfo shelfMappingInfo, Shelf2D shelf2D)
    {
        // ShelfSize is passed to the importer as the shelf's bounds.
        Vector3 boundsExtents = shelfMappingInfo.ShelfSize;
        List<Item> shelfItems = await CatalogItem2DImporter.ImportOnShelf(
            _itemsProvenance, parent, 
            boundsExtents, 
            shelf2D.Testers, 
            shelf2D.Products, 
            shelfMappingInfo.shelfTransform.position, 
            shelfMappingInfo.shelfTransform.rotation);
        
        // Recorded both for rollback and for the final callback.
        _loadedItems.loadedNodes.AddRange(shelfItems);
    }

    private List<Bay2D> Sort2DBays(List<Bay2D> bays)
    {
        // OrderBy is stable, so bays with equal x keep their document order.
        return bays.OrderBy(bay => bay.PositionInMeters.x).ToList();
    }
    
    /// <summary>
    /// Tolerances in meters. A shelf whose top edge lies within 0.05 of a group's running mean
    /// height joins that group. A group whose shelves span less than 0.01 in x counts as a single
    /// column.
    /// </summary>
    private static float _groupShelvesDistanceThresholdY = 0.05f;
    private static float _groupShelvesDistanceThresholdX = 0.01f;
    
    /// <summary>
    /// Example: take shelves with tops 1.00, 1.03 and 1.50 at x 0, 1 and 0. The first two share
    /// group 0 with a mean of 1.015, and the third starts group 1. Group 0 spans 1 in x, so its
    /// shelves get columns 0 and 1. The indexes are [0,0], [1,0] and [0,1].
    /// </summary>
    private List<Shelf2DWithIndex> Create2DShelvesIndexes(List<Shelf2D> shelves)
    {
        List<Shelf2DWithIndex> shelfHandlers = shelves.Select(shelf2D => new Shelf2DWithIndex() {Shelf2D = shelf2D}).ToList();
        
        // sorting by shelf height (y position plus y size), lowest first
        shelfHandlers.Sort((s1, s2) =>
        {
            // The sort key is the top edge, position y plus size y. List.Sort is not stable, so
            // shelves of equal height may come out in any order.
            if (s1.Shelf2D.PositionInMeters.y + s1.Shelf2D.SizeInMeters.y > s2.Shelf2D.PositionInMeters.y + s2.Shelf2D.SizeInMeters.y)
                return 1;
            if (s1.Shelf2D.PositionInMeters.y + s1.Shelf2D.SizeInMeters.y < s2.Shelf2D.PositionInMeters.y + s2.Shelf2D.SizeInMeters.y)
                return -1;
            return 0;
        });

        List<int> shelvesPerGroup     = new List<int>();
        List<float> shelvesGroupHeight = new List<float>();
        
        
        for (int i = 0; i < shelfHandlers.Count; i++)
        {
            Shelf2DWithIndex shelfHandler = shelfHandlers[i];
            Shelf2D shelf2D        = shelfHandler.Shelf2D;
            
            bool added = false;
            // A shelf joins the first group within the threshold, not necessarily the closest one.
            for (int k = 0; k < shelvesGroupHeight.Count; ++k)
            {
                float shelvesHeight = shelvesGroupHeight[k];
                float shelfHeight   = shelf2D.PositionInMeters.y + shelf2D.SizeInMeters.y;

                if (Mathf.Abs(shelfHeight - shelvesHeight) > _groupShelvesDistanceThresholdY) 
                    continue;
                
                added = true;
                var shelvesCount = shelvesPerGroup[k];
                // Running mean update: a mean of 1.00 over one shelf plus a shelf at 1.03 gives (1
                // × 1.00 + 1.03) / 2 = 1.015.
                shelvesGroupHeight[k] = (shelvesCount * shelvesHeight + shelfHeight) / (shelvesCount + 1f);
                shelvesPerGroup[k]++;
                
                shelfHandler.Index[1] = k;
                break;
            }

            if (!added)
            {
                shelfHandler.Index[1] = shelvesGroupHeight.Count;
                shelvesGroupHeight.Add(shelf2D.PositionInMeters.y + shelf2D.SizeInMeters.y);
                shelvesPerGroup.Add(1);
            }
        }

        // sorting another time by position in x
        shelfHandlers.Sort((s1, s2) =>
        {
            if (s1.Shelf2D.PositionInMeters.x > s2.Shelf2D.PositionInMeters.x)
                return 1;
            if (s1.Shelf2D.PositionInMeters.x < s2.Shelf2D.PositionInMeters.x)
                return -1;
            return 0;
        });
        
        for (int i = 0; i < shelvesPerGroup.Count; i++)
        {
            var groupCount = shelvesPerGroup[i];
            var indexValue = 1;
            // An indexValue of 0 gives every shelf in the group column 0. This applies to
            // single-shelf groups and to groups stacked at nearly the same x, whose shelves then
            // share one index and match the same 3D shelf.
            if (groupCount <= 1)
            {
                indexValue = 0;
            }
            else
            {
                float maxX = float.NegativeInfinity;
                float minX = float.PositiveInfinity;
                for (int j = 0; j < shelfHandlers.Count; j++)
                {
                    if (shelfHandlers[j].Index[1] != i)
                        continue;

                    float x = shelfHandlers[j].Shelf2D.PositionInMeters.x;
                    minX = x < minX ? x : minX;
                    maxX = x > maxX ? x : maxX;
                }
                if (maxX - minX < _groupShelvesDistanceThresholdX)
                {
                    indexValue = 0;
                }
            }
            
            var currentIndex = 0;
            for (int j = 0; j < shelfHandlers.Count; j++)
            {
                Shelf2DWithIndex shelfHandler = shelfHandlers[j];
                
                if (shelfHandler.Index[1] != i)
                    continue;
                
                // Columns advance by indexValue in x order, giving 0, 1, 2, or 0 for every shelf.
                shelfHandler.Index[0] = currentIndex;
                currentIndex += indexValue;
            }
        }

        return shelfHandlers;
    }
}
