/*
 * Builds a tree of JSON-ready data objects under a caller-supplied root by walking a scene's item
 * models, then turns that tree into a compact JSON string. Notes, StarIcons and Furnitures must be
 * set before AddToHierarchy for note text, the new flag and furniture expansion to appear; when
 * they are null those steps are skipped. Each item type maps to one kind of data object. Items
 * that are ignored or fail to convert get no node, and their children attach to the parent
 * instead. Serialize is meant to run after the tree is built, and internal ids met during the walk
 * are tracked so duplicates get logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Note;
using LORREDOR.Displayer.Scene.Document.DocumentStarItemIcons;
using LORREDOR.Displayer.Scene.FurnitureLocator;
using Newtonsoft.Json;

public class DataSerializer
{
    private readonly IDataObject _rootObject;
    public List<NoteModel> Notes { get; set; }
    public List<StarItemIcon> StarIcons { get; set; }
    public List<Furniture> Furnitures { get; set; }

    /// <summary>
    /// Item types that get no node of their own; their children are attached straight to the
    /// current parent.
    /// </summary>
    private readonly List<string> _typesToIgnore = new List<string>()
        { "CompositeObject3D", "InternalItem", "AssembledItem" };

    /// <summary>
    /// Ids seen by RegisterInternalId; the list lives as long as the instance, so ids accumulate
    /// across every AddToHierarchy call.
    /// </summary>
    private List<string> _internalIds = new List<string>();

    public DataSerializer(IDataObject rootObject)
    {
        _rootObject = rootObject ?? throw new ArgumentNullException(nameof(rootObject));
    }

    /// <summary>
    /// On any exception the error is logged and the method returns false with serializedData left
    /// null.
    /// </summary>
    public bool Serialize(out string serializedData)
    {
        serializedData = null;
        try
        {
            // NullValueHandling.Ignore drops a null NoteComment, Id or InternalId, and
            // DefaultValueHandling.Ignore drops IsNew when it is false.
            serializedData =
                JsonConvert.SerializeObject(_rootObject, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
        }
        catch (Exception e)
        {
            Logger.LogError("Data serializaion failed with exception:\n" + e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the number of null item models met in the whole subtree, or 0 when every model was
    /// defined.
    /// </summary>
    public int AddToHierarchy(ISerializableItem serializableItem)
    {
        return AddToHierarchy(serializableItem, _rootObject);
    }

    /// <summary>
    /// Creates the node for one item, attaches it, then recurses with that node as the new parent.
    /// Once a furniture has been expanded, shelfAncestor and furnitureAncestor carry the enclosing
    /// shelf and furniture, so the furniture's own shelves are not emitted twice.
    /// </summary>
    private int AddToHierarchy(ISerializableItem serializableItem, IDataObject parent,
        Shelf shelfAncestor = null, Furniture furnitureAncestor = null)
    {
        // Each null model adds 1 to the caller's sum. For example, a shelf whose three nodes
        // include one that is not an Item yields 1.
        if (serializableItem == null)
        {
            Logger.LogError("Item model is undefined!");
            return 1;
        }

        var result = 0;
        var type = serializableItem.GetItemType();
        string itemInternalId = serializableItem.GetInternalId();

        IDataObject dataObject;

        // Order matters: fixed types are checked first, then ignored types, then the node of the
        // current shelf, then the furniture's shelves, and everything else becomes a catalog item.
        if (type == "ModeledPointOfSale")
        {
            dataObject = new SceneObject(SceneObjectType.modeledStore);
        }
        else if (type == "Guideline" || type == "Bay")
        {
            // BayObject throws for an empty or "-1" internal id; the bay then gets no node and its
            // children attach to the parent.
            try
            {
                dataObject = new BayObject(itemInternalId);
            }
            catch (Exception e)
            {
                Logger.LogError("Error, skipping object serialization!\n" + e);
                dataObject = parent;
            }
        }
        else if (type == "BayBackPanel")
        {
            dataObject = new SceneObject(SceneObjectType.bayBackPanel);
        }
        else if (type == "BayHeader")
        {
            dataObject = new SceneObject(SceneObjectType.bayHeader);
        }
        else if (type == "BayFooter")
        {
            dataObject = new SceneObject(SceneObjectType.bayFooter);
        }
        else if (type == "BayLeftSide")
        {
            dataObject = new SceneObject(SceneObjectType.bayLeftSide);
        }
        else if (type == "BayRightSide")
        {
            dataObject = new SceneObject(SceneObjectType.bayRightSide);
        }
        else if (type == "BayVerticalSeparator")
        {
            dataObject = new SceneObject(SceneObjectType.verticalSeparator);
        }
        else if (type == "BayHook")
        {
            dataObject = new SceneObject(SceneObjectType.hook);
        }
        else if (type == "BayShelf")
        {
            // Has no external id here; shelves that come from Furnitures get both ids in the loop
            // below.
            dataObject = new ShelfObject(null, itemInternalId);
        }
        else if (_typesToIgnore.Contains(type))
        {
            dataObject = parent;
        }
        else if (shelfAncestor?.InternalId != null && shelfAncestor.InternalId == itemInternalId)
        {
            dataObject = parent;
        }
        else if (furnitureAncestor?.Shelves.Find(shelf => shelf.InternalId == itemInternalId) != null)
        {
            return result;
        }
        else
        {
            try
            {
                // Throws when either id is empty or "-1"; the item is then skipped, but its
                // children still attach to the parent.
                dataObject = new CatalogItemObject(serializableItem.GetExternalId(), itemInternalId);
                // Runs only after the constructor succeeds, so rejected items never enter the
                // duplicate check.
                RegisterInternalId(itemInternalId);
            }
            catch (Exception e)
            {
                Logger.LogError("Error, skipping object serialization!\n" + e);
                dataObject = parent;
            }
        }

        // Reference check: equality means the item was folded into its parent, so nothing is
        // added.
        if (dataObject != parent)
        {
            parent.Children.Add(dataObject);

            if (dataObject is SceneObject sceneObject)
            {
                // Collects every note whose parent node id matches and whose comment is not empty,
                // joining them with newlines; notes "a" and "b" give "a\nb".
                var noteForThis = Notes?.FindAll(n => n.ParentNodeId.ToString() == itemInternalId
                                                      && !string.IsNullOrEmpty(n.Comment));
                if (noteForThis != null && noteForThis.Count > 0)
                {
                    sceneObject.NoteComment =
                        String.Join("\n", noteForThis.Select(x => x.Comment).ToArray());
                }

                if (sceneObject is CatalogItemObject catalogItemObject)
                {
                    // Any star icon attached to this item marks it as new.
                    var starIcon = StarIcons?.Find(icon => icon.parentId.ToString() == itemInternalId);
                    if (starIcon != null)
                    {
                        catalogItemObject.IsNew = true;
                    }
                }
            }
        }

        // Compares the furniture root node's numeric id, as a string, with the item's internal id.
        var furniture = Furnitures?.Find(f => f.RootNode.m_id.ToString() == itemInternalId);

        // Fixes the order of children in the output: shelves with their sorted nodes, then sorted
        // hooks, then sorted vertical separators, then the remaining furniture nodes. In this
        // branch, GetChildren is not used for the item.
        if (furniture != null)
        {
            foreach (var shelf in furniture.Shelves)
            {
                var shelfObject = new ShelfObject(shelf.ExternalId, shelf.InternalId);
                if (!string.IsNullOrEmpty(shelf.InternalId))
                {
                    RegisterInternalId(shelf.InternalId);
                    var noteForThis = Notes?.FindAll(n => n.ParentNodeId.ToString() == shelf.InternalId
                                                          && !string.IsNullOrEmpty(n.Comment));
                    if (noteForThis != null && noteForThis.Count > 0)
                    {
                        shelfObject.NoteComment =
                            String.Join("\n", noteForThis.Select(x => x.Comment).ToArray());
                    }
                }

                // When the furniture item itself was folded or failed, dataObject is the parent,
                // so the shelves attach there.
                dataObject.Children.Add(shelfObject);
                // Sorts in place before the walk so that the output follows the shelf's order.
                shelf.SortNodesList(shelf.Nodes);
                foreach (var shelfNode in shelf.Nodes)
                {
                    // Passing shelf and furniture as ancestors enables the shelf-node and
                    // furniture-shelf checks above.
                    result += AddToHierarchy((shelfNode as Item)?.Model, shelfObject, shelf, furniture);
                }
            }

            furniture.SortHooks();
            foreach (var bayHook in furniture.Hooks)
            {
                result += AddToHierarchy(bayHook.Model, dataObject, null, furniture);
            }

            furniture.SortVerticalSeparators();
            foreach (var bayVerticalSeparator in furniture.VerticalSeparators)
            {
                result += AddToHierarchy(bayVerticalSeparator.Model, dataObject, null, furniture);
            }

            foreach (var furnitureNode in furniture.Nodes)
            {
                result += AddToHierarchy((furnitureNode as Item)?.Model, dataObject, null, furniture);
            }
        }
        else if (shelfAncestor != null)
        {
            // Inside a shelf, children come from the Item's non-deleted children, sorted by the
            // shelf. The model must be an ItemModel here, or the cast yields null and the Item
            // access throws.
            var list = (serializableItem as ItemModel)
                       .Item.AllChildren.Where(child => !child.IsDeleted).ToList();
            shelfAncestor.SortNodesList(list);
            foreach (var child in list)
            {
                result += AddToHierarchy((child as Item)?.Model, dataObject, shelfAncestor, furnitureAncestor);
            }
        }
        else
        {
            // Outside furniture and shelves, children come from GetChildren(false).
            foreach (var child in serializableItem.GetChildren(false))
            {
                result += AddToHierarchy(child, dataObject, shelfAncestor, furnitureAncestor);
            }
        }

        return result;
    }

    private void RegisterInternalId(string internalId)
    {
        // Empty ids are ignored. A duplicate is only logged; its node has already been created and
        // stays in the tree.
        if (string.IsNullOrEmpty(internalId))
        {
            return;
        }

        if (_internalIds.Contains(internalId))
        {
            Logger.LogError(internalId + " already added to guideline data!");
            return;
        }

        _internalIds.Add(internalId);
    }
}
