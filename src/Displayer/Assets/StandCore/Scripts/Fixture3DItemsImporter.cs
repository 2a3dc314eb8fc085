/*
 * Deserializes a JSON 2D planogram into bays, shelves and catalog items, then places matching
 * items on the shelves of an existing 3D fixture. Import first preloads every referenced item
 * through dummy placeholders, including stacked and glorified children. It then walks the bays
 * from left to right and pairs each 2D shelf with a 3D shelf by rank. Items created for each shelf
 * gather in a shared load info, which goes to the callback on success or is destroyed on failure.
 * Preloaded items are destroyed either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using Newtonsoft.Json;
using UnityEngine;

public class Fixture3DItemsImporter
{
    /// <summary>
    /// Orders doubles but treats values within the precision (default 1e-5) as equal, so
    /// coordinates that differ only by float-to-double conversion tie and fall through to the
    /// secondary sort key; for example 0.30000001 and 0.3 compare as 0.
    /// </summary>
    private class CustomDoubleComparer : IComparer<double>
    {
        private float _precision = Mathf.Pow(10f, -5f);

        public CustomDoubleComparer() { }

        public CustomDoubleComparer(float precision)
        {
            _precision = precision;
        }

        public int Compare(double a, double b)
        {
            if (Math.Abs(a - b) <= _precision) // Ignore small difference between 2 doubles due to casting from float
                return 0;

            if (a > b)
            {
                return 1;
            }
            if (a < b)
            {
                return -1;
            }
            return 0;
        }
    }

    private Action<ItemLoadInfo> _onItemLoadedCallback;
    private Fixture3DItem _parent;
    private ItemProvenance _itemsProvenance;
    /// <summary>
    /// Accumulates every node created across all shelves; it is both what the callback receives and
    /// what CleanCreatedItems destroys on failure.
    /// </summary>
    private LORREDOR.Displayer.Items.ItemLoadInfo _loadedItems = new ItemLoadInfo(new List<Node>());
    private Document2D _document2D;
    private List<Item> _preloadedItems = new List<Item>();

    public Fixture3DItemsImporter(string source, string guidelineId, Fixture3DItem parent, System.Action<ItemLoadInfo> onItemLoadedCallback)
    {
        _parent = parent;
        _onItemLoadedCallback = onItemLoadedCallback;
        _itemsProvenance = new ItemProvenance(guidelineId, global::ItemProvenanceType.ExportGuideline);
        // Throws EmptyOrNullBaysException when deserialization yields null or there are no bays,
        // so later steps can assume at least one bay.
        _document2D = JsonConvert.DeserializeObject<Document2D>(source);
        if (_document2D?.Bays == null || _document2D.Bays.Count <= 0)
        {
            throw new EmptyOrNullBaysException("No Bays found in the Document2D");
        }
    }

    /// <summary>
    /// Fetches the product models and then spawns each item creating the items if new or updating the existing ones.
    /// </summary>
    public async Task Import()
    {
        // Preloading finishes before CreateItems runs. An exception from either step destroys the
        // shelf items already created and is rethrown, so the callback fires only on success,
        // while the finally block always removes the preloaded items.
        try
        {
            await PreloadItems();
            await CreateItems(_parent);
        }
        catch (Exception)
        {
            CleanCreatedItems();
            throw;
        }
        finally
        {
            // ToArray passes a snapshot of the list to the cleanup loop.
            CleanPreloadedItems(_preloadedItems.ToArray());
        }

        _onItemLoadedCallback(_loadedItems);
    }

    private Task<Item[]> PreloadItems()
    {
        List<Task<Item>> preloadItemsTasks = new List<Task<Item>>();
        foreach (Bay2D bay2d in _document2D.Bays)
        {
            if (bay2d.Shelves == null)
            {
                continue;
            }

            foreach (var shelf2d in bay2d.Shelves)
            {
                preloadItemsTasks.AddRange(CreatePreloadTasksFor(shelf2d.Testers));
                preloadItemsTasks.AddRange(CreatePreloadTasksFor(shelf2d.Products));
            }
        }

        // Task.WhenAll faults if any dummy fails to load, which sends Import into its catch path.
        return Task.WhenAll(preloadItemsTasks);
    }

    private List<Task<Item>> CreatePreloadTasksFor(IEnumerable<CatalogItem2D> catalogItems)
    {
        var tasks = new List<Task<Item>>();
        if (catalogItems == null)
        {
            return tasks;
        }

        foreach (var item2D in catalogItems)
        {
            tasks.Add(CreatePreloadDummyTask(item2D.Id));
            tasks.AddRange(CreatePreloadChildrenDummiesTasks(item2D));
        }

        return tasks;
    }

    /// <summary>
    /// Creates a placeholder GameObject under the fixture, initialized with id -1, and resolves the
    /// returned task from its load callback. A null load result faults the task with the external
    /// id. A loaded item is flagged IsDeleted and recorded in _preloadedItems so Import can destroy
    /// it afterwards.
    /// </summary>
    private Task<Item> CreatePreloadDummyTask(string externalId)
    {
        GameObject gameObject = new GameObject("dummy");
        gameObject.transform.SetParent(_parent.Transform);
        gameObject.transform.localRotation = Quaternion.identity;
        var dummy = gameObject.AddComponent<DummyLibItem>();
        dummy.Init(-1, new DummyLibItemModel { ExternalId = externalId, Provenance = _itemsProvenance });
        var taskCompletion = new TaskCompletionSource<Item>();

        dummy.AddOnLoadedCallback((itemLoadInfo) =>
        {
            if (itemLoadInfo == null || itemLoadInfo.loadedItem == null)
            {
                taskCompletion.TrySetException(new System.Exception("Unable to load item: " + externalId));
                return;
            }
            itemLoadInfo.loadedItem.IsDeleted = true;
            _preloadedItems.Add(itemLoadInfo.loadedItem);
            taskCompletion.TrySetResult(itemLoadInfo.loadedItem);
        });

        return taskCompletion.Task;
    }

    /// <summary>
    /// Recurses through Stack and GlorifiedItems so children at any depth get a preload task; null
    /// collections are skipped.
    /// </summary>
    private List<Task<Item>> CreatePreloadChildrenDummiesTasks(CatalogItem2D item2D)
    {
        var preloadItemsTasks = new List<Task<Item>>();

        if (item2D.Stack != null)
        {
            foreach (var childItem2D in item2D.Stack)
            {
                preloadItemsTasks.Add(CreatePreloadDummyTask(childItem2D.Id));
                preloadItemsTasks.AddRange(CreatePreloadChildrenDummiesTasks(childItem2D));
            }
        }

        if (item2D.GlorifiedItems != null)
        {
            foreach (var childItem2D in item2D.GlorifiedItems)
            {
                preloadItemsTasks.Add(CreatePreloadDummyTask(childItem2D.Id));
                preloadItemsTasks.AddRange(CreatePreloadChildrenDummiesTasks(childItem2D));
            }
        }

        return preloadItemsTasks;
    }

    private void CleanPreloadedItems(Item[] preloadedItems)
    {
        if (preloadedItems == null)
        {
            return;
        }

        foreach (Node preloadedItem in preloadedItems)
        {
            if (preloadedItem == null)
            {
                continue;
            }

            preloadedItem.DestroySelf(true);
        }
    }

    private void CleanCreatedItems()
    {
        foreach (var loadedItem in _loadedItems.loadedNodes)
        {
            loadedItem.DestroyRecursively(true);
        }
    }

    private async Task CreateItems(Fixture3DItem parent)
    {
        // Bays are matched to GetShelvesByBayIndex by their rank after sorting on
        // PositionInMeters.x, so the leftmost 2D bay maps to index 0. A bay with no shelves or no
        // matching index is skipped without stopping the loop.
        var sorted2DBays = Sort2DBays(_document2D.Bays);
        var shelves3DByBayIndex = parent.GetShelvesByBayIndex();

        for (int bayIndex = 0; bayIndex < sorted2DBays.Count; bayIndex++)
        {
            var bay = sorted2DBays[bayIndex];

            if (bay.Shelves == null || bay.Shelves.Count == 0)
            {
                continue;
            }

            if (!shelves3DByBayIndex.TryGetValue(bayIndex, out var shelves3D))
            {
                continue; // Don't stop processing, continue to the next bay instead of breaking
            }

            var sorted3DShelves = Sort3DShelves(shelves3D);
            var sorted2DShelves = Sort2DShelves(bay.Shelves);

            // Shelves are paired by position in their sorted lists, so surplus 2D shelves get
            // nothing; with five 2D shelves and four 3D shelves, only the first four receive
            // items.
            for (int i = 0; i < sorted2DShelves.Count; i++)
            {
                if (i >= sorted3DShelves.Count) // Avoid processing if we don't have a matching Shelf3D
                {
                    break;
                }

                var shelf2D = sorted2DShelves[i];
                var shelf3D = sorted3DShelves[i];

                // Each shelf is awaited before the next one starts.
                await CreateShelfItems(parent, shelf3D, shelf2D);
            }
        }
    }

    private async Task CreateShelfItems(Fixture3DItem parent, Fixture3DItem.Shelf shelf3D, Shelf2D shelf2D)
    {
        var shelfSize = shelf3D.Size;

        // Items are positioned using the 3D shelf's size, position and rotation, while the testers
        // and products come from the 2D shelf.
        List<Item> loadedItems = await CatalogItem2DImporter.ImportOnShelf(_itemsProvenance, parent, shelfSize, shelf2D.Testers, shelf2D.Products, shelf3D.Position, shelf3D.Rotation);
        _loadedItems.loadedNodes.AddRange(loadedItems);
    }

    private List<Bay2D> Sort2DBays(List<Bay2D> bays)
    {
        return bays.OrderBy(bay => bay.PositionInMeters.x).ToList();
    }

    private List<Shelf2D> Sort2DShelves(List<Shelf2D> shelves2D)
    {
        var comparer = new CustomDoubleComparer();
        // 2D shelves rank by top edge (Y + Height), then X, while 3D shelves rank by
        // PositionInBay.y, then x. Since CreateItems pairs shelves by rank, these two orders must
        // line up shelf for shelf.
        return shelves2D.OrderBy(shelf => shelf.Y + shelf.Height, comparer)
            .ThenBy(shelf => shelf.X, comparer)
            .ToList();
    }
    private List<Fixture3DItem.Shelf> Sort3DShelves(List<Fixture3DItem.Shelf> shelves3D)
    {
        var comparer = new CustomDoubleComparer();
        return shelves3D.OrderBy(shelf => (double)shelf.PositionInBay.y, comparer)
            .ThenBy(shelf => (double)shelf.PositionInBay.x, comparer)
            .ToList();
    }
}
