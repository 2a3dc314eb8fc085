/*
 * Imports a list of requested catalog items into the scene and lays them out on a generated slab
 * or wall. Do creates a hidden slab under the root, starts one CreateItemCommand per request, and
 * chains the remaining copies of a request off its first copy's completion. Every completion
 * increments a shared counter. When the counter reaches the summed quantities, OnAllItemsLoaded
 * runs the slab or wall layout, focuses the camera and sets the done flag, which may be after Do
 * has returned. Undo deletes the created containers through a DeleteCommand, and a later Do undoes
 * that deletion instead of importing again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Collision;
using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Utils;
using UnityEngine;
namespace LORREDOR.Displayer.Commands
{
    internal class ImportItemsCommand : ISynchronizedCommand
    {
        /// <summary>
        /// Returned by GetName for every instance.
        /// </summary>
        private static string m_name = "ImportItems";

        /// <summary>
        /// Top-level containers produced by the layout: the slab, the wall, or the wall's extra
        /// slab. Undo selects them for deletion, and a non-empty list makes Do take the redo path.
        /// </summary>
        private System.Collections.Generic.List<Node> m_createdNodes = new System.Collections.Generic.List<Node>();
        /// <summary>
        /// Transforms of every holder made by PlaceOnWall; the list is only appended here and
        /// cleared on Undo or discard.
        /// </summary>
        private System.Collections.Generic.List<Transform> m_holders = new System.Collections.Generic.List<Transform>();
        /// <summary>
        /// Shared across the undo/redo cycle: Undo calls its Do and a later Do calls its Undo, so
        /// the same instance must be kept.
        /// </summary>
        private DeleteCommand m_deleteCmd = new DeleteCommand(true);

        private ItemImportUtil.ImportOption m_importOption;

        private List<ItemImportUtil.RequestedItem> m_requestedItems;
        /// <summary>
        /// Parent given to every CreateItemCommand; it starts as the hidden slab and is replaced by
        /// the wall in wall mode.
        /// </summary>
        private InternalItem m_currentParent;
        private bool m_isDone = false;
        /// <summary>
        /// Sum of the requested quantities; OnAllItemsLoaded fires when m_nbLoadedItems reaches it.
        /// </summary>
        private int m_totalItemsCount = 0;
        private int m_nbLoadedItems = 0;
        /// <summary>
        /// Both sizes are read right after the prefab is created and before any rescaling, so later
        /// width and height steps use the unscaled size. PlaceOnWall also uses the slab size for
        /// its extra slab.
        /// </summary>
        private Vector3 m_wallInitialSize;
        private Vector3 m_slabInitialSize;
        /// <summary>
        /// Depth along z of the first holder's hierarchy bounds, used as the fill capacity of every
        /// later holder.
        /// </summary>
        private float m_holderLength;

        private float m_startTime;

        public ImportItemsCommand()
        {}

        /// <summary>
        /// The list is kept by reference, so the Clear calls in the discard handlers empty the
        /// caller's list as well.
        /// </summary>
        public ImportItemsCommand(
            List<ItemImportUtil.RequestedItem> requestedItems,
            ItemImportUtil.ImportOption option)
        {
            m_requestedItems = requestedItems;
            m_importOption = option;
        }

        public bool Do()
        {
            // Reset on every Do, including the redo path, for the timing log in OnDone.
            m_startTime = Time.time;

            // Redo: the containers from the first run still exist in deleted form, so restoring
            // them is enough. m_isDone keeps the true value set by the first run.
            if (m_createdNodes != null && m_createdNodes.Count > 0)
            {
                m_deleteCmd.Undo();
                return true;
            }

            m_isDone = false;

            // The selection is cleared through the command manager so the import starts from an
            // empty selection.
            if (ManipulationsManager.GetInstance().SelectedNodes.Count > 0)
            {
                CommandManager.GetInstance()
                    .SetCommand<SelectCommand>(Node.Nothing);
            }
            
            Node parent = SceneManager.GetInstance().GetRootNode();
            // The slab is created at the origin and then moved to a free spot 0.5 in front of the
            // scene. Its size is captured before any scaling. It stays hidden while items load.
            m_currentParent = CreatePrefabItem("Slab", parent, Vector3.zero);
            m_currentParent.Transform.position = FindFreeSpotInFront(0.5f, m_currentParent);
            m_slabInitialSize = m_currentParent.HierarchyAABB.Size;
            m_currentParent.IsVisible = false;

            // Worked example: requests with quantities 3 and 1 give 4, so the layout runs after
            // the fourth completion callback.
            m_totalItemsCount = GetTotalItemsCount(m_requestedItems);

            CreateImportedItems();

            return true;
        }

        public void Undo()
        {
            new SelectCommand(null).Do();

            foreach (Node node in m_createdNodes)
            {
                new AddToSelectionCommand(node).Do();
            }

            m_deleteCmd.Do();
            m_holders.Clear();
            m_currentParent = null;
            m_totalItemsCount = 0;
            m_nbLoadedItems = 0;
        }

        private void CreateImportedItems()
        {
            DropSnapType snapType = m_importOption == ItemImportUtil.ImportOption.PLACE_ON_CURRENT_AREA
                ? DropSnapType.Axis
                : DropSnapType.Axis;
            // Items start on the slab's top surface. For example, a slab at (0,0,-3) with an
            // initial height of 1 gives (0,1,-3).
            Vector3 importPosition = m_currentParent.Transform.position + new Vector3(0f, m_slabInitialSize.y, 0f);

            foreach (var requestedItem in m_requestedItems)
            {
                var createCmd = new CreateItemCommand(
                    requestedItem.id,
                    requestedItem.is2DFixture,
                    requestedItem.sourceUrl,
                    importPosition,
                    Quaternion.identity,
                    m_currentParent,
                    snapType);

                // Subscribed before the quantity handler below, so the first copy is counted
                // before its extra copies are requested.
                createCmd.OnDone += OnSingleItemCreated;

                // The extra copies are created only after the first copy completes. For a quantity
                // of 3, that completion counts 1 and then starts 2 more, so the total is reached
                // only when those 2 are done.
                if (requestedItem.quantity > 1)
                {
                    createCmd.OnDone += _ =>
                    {
                        CreateQuantity(requestedItem, requestedItem.quantity - 1, importPosition, snapType);
                    };
                }

                createCmd.Do();
            }
        }

        /// <summary>
        /// Uses an equality test, so the layout runs once, on the callback that makes the count
        /// equal the total.
        /// </summary>
        private void OnSingleItemCreated(ItemLoadInfo itemLoadInfo)
        {
            m_nbLoadedItems++;
            if (m_nbLoadedItems == m_totalItemsCount)
            {
                OnAllItemsLoaded();
            }
        }

        /// <summary>
        /// Each copy is created at the same position and under the same parent as the first copy.
        /// The layout step moves them apart later.
        /// </summary>
        private void CreateQuantity(
            ItemImportUtil.RequestedItem requestedItem,
            int quantity,
            Vector3 position,
            DropSnapType dropSnapType)
        {
            for (var i = 0; i < quantity; i++)
            {
                var createCmd = new CreateItemCommand(
                    requestedItem.id,
                    requestedItem.is2DFixture,
                    requestedItem.sourceUrl,
                    position,
                    Quaternion.identity,
                    m_currentParent,
                    dropSnapType);

                createCmd.OnDone += OnSingleItemCreated;
            
                createCmd.Do();
            }
        }

        /// <summary>
        /// Slab mode shows the slab and lays the items out on it. Wall mode moves the loaded items
        /// from the slab onto a new wall and lays them out there.
        /// </summary>
        private void OnAllItemsLoaded()
        {
            if (m_importOption == ItemImportUtil.ImportOption.PLACE_ON_CURRENT_AREA)
            {
                m_currentParent.IsVisible = true;

                m_createdNodes.Add(m_currentParent);
                PlaceOnSlab(m_currentParent);
            }
            else
            {
                // The slab is flagged deleted and then destroyed once its children have moved.
                // TransferChildrenTo must run before DestroyRecursively, or the loaded items would
                // be destroyed with it.
                m_currentParent.IsDeleted = true;

                InternalItem wall = CreatePrefabItem(
                    "Wall",
                    SceneManager.GetInstance().GetRootNode(),
                    m_currentParent.Transform.position);
                
                m_wallInitialSize = wall.HierarchyAABB.Size;

                m_currentParent.TransferChildrenTo(wall);
                m_currentParent.DestroyRecursively();

                m_currentParent = wall;
                // The free spot is recomputed for the wall's own depth. The wall is added to
                // m_createdNodes before PlaceOnWall, which removes it again if no hanging item is
                // found.
                m_currentParent.Transform.position = FindFreeSpotInFront(0.5f, m_currentParent);
                m_createdNodes.Add(m_currentParent);
                PlaceOnWall(wall);
            }

            // Frames every created container, including any extra slab that PlaceOnWall added.
            CameraController.Main.FocusOnScene(
                CameraController.ViewOrientation.Custom,
                true,
                CameraController.FocusFitScheme.AutoFit,
                m_createdNodes);

            OnDone();
        }

        /// <summary>
        /// Sets the flag polled through IsDone and logs the loaded count against the number of
        /// requests.
        /// </summary>
        private void OnDone()
        {
            m_isDone = true;
            float elapsedTime = Time.time - m_startTime;

            Debug.Log("Imported " + m_nbLoadedItems + " items in " + elapsedTime + " seconds (" + m_requestedItems.Count + " refs)");
        }

        /// <summary>
        /// Lays the slab's items out in rows along z and columns along x, widening the slab as
        /// columns are added and then fitting its depth to the deepest row.
        /// </summary>
        private void PlaceOnSlab(InternalItem slabNode)
        {
            var loadedItems = new List<Node>();
            // The list is ordered by request, so copies of the same item are adjacent, which the
            // stacking test below relies on.
            slabNode.GetChildren(ref loadedItems, true);
            var nodes = SortByRequestedOrder(loadedItems);

            if (nodes.Count == 0)
            {
                Logger.LogError("No items to place on slab!");
                return;
            }

            float slabSizeZ = slabNode.GetExtents().z * 2f;

            float shelfSizeZ = 0f, maxShelfSizeZ = 0f, shelfSizeX = 0f;
            string prevItemId = "";
            int prevElementIndex = -1;

            // Shifts each item in x and z only, so the minimum of its bounds lands on the slab
            // position minus the slab extents. Every item therefore starts from the same corner.
            foreach (Node node in nodes)
            {
                var offset = slabNode.Transform.position - slabNode.GetExtents() - MiscUtils.GetHierarchicalBounds(node.Transform).min;

                node.Transform.Translate(
                    new Vector3(
                        offset.x,
                        0f,
                        offset.z));
            }

            var selectCmd = new SelectCommand(Node.Nothing);
            var spaceCommand = new DistributeSpaceCommand("left");

            // shelfSizeZ2 keeps the largest row depth reached, for AdjustSlabDepth.
            // prevElementIndex2 is the index of the previous item, whether it was stacked or not.
            var shelfSizeZ2 = 0f;
            var prevElementIndex2 = -1;

            for (int i = 0; i < nodes.Count; ++i)
            {
                var item = nodes[i] as Item;
                var size = item.HierarchyAABB.Size;

                // An item stacks on the previous one only if it is a MultiShapeItem, has the same
                // external id as the previous item, is flatter than both its footprint sides, and
                // the previous item sits below a height of 1.
                bool shouldStackNode = item is MultiShapeItem
                     && prevElementIndex2 > -1
                     && prevItemId.Equals(item.Model.GetExternalId())
                     && size.y < size.z
                     && size.y < size.x
                     && nodes[prevElementIndex2].Transform.position.y < 1f;

                // When a stack run ends, the bounds of its last node are updated before the layout
                // continues.
                if (!shouldStackNode && prevElementIndex2 > -1)
                {
                    nodes[prevElementIndex2].UpdateBounds(false, false);
                }

                // Starts a new column when this item would overflow the slab depth. The distribute
                // command is applied to the items selected for the finished row, the selection is
                // cleared, and x moves by the widest item seen plus 0.05.
                if (!shouldStackNode && shelfSizeZ + size.z > slabSizeZ)
                {
                    spaceCommand.Do();
                    selectCmd.Do();

                    shelfSizeZ = 0f;
                    shelfSizeX += maxShelfSizeZ;
                }

                // Worked example: a slab width of 1, a column offset of 0.8 and an item width of
                // 0.4 give 0.8+0.4+0.05-1 = 0.25, so the slab is widened.
                float newWidth = shelfSizeX + size.x + 0.05f - slabNode.GetExtents().x * 2f;
                if (newWidth > 0)
                {
                    IncreaseSlabWidth(slabNode, newWidth);
                }

                if (shouldStackNode)
                {
                    // The item is placed one of its own heights above the previous item and
                    // parented to it. The last non-stacked base item is then added to the
                    // selection.
                    Vector3 globalPos = ((size.y) * Vector3.up) + nodes[prevElementIndex2].Transform.position;
                    item.Transform.position = globalPos;
                    item.Parent = nodes[prevElementIndex2];
                    var selectCmd2 = new AddToSelectionCommand(nodes[prevElementIndex]);
                    selectCmd2.Do();
                }
                else
                {
                    // Only non-stacked items advance the row depth and receive the column's x
                    // offset.
                    prevElementIndex = i;
                    shelfSizeZ += size.z;
                    item.Transform.Translate(new Vector3(shelfSizeX, 0, 0), Space.World);
                    var selectCmd2 = new AddToSelectionCommand(item);
                    selectCmd2.Do();

                    // The column step is the largest item width plus 0.05. It is not reset for a
                    // new column.
                    if (maxShelfSizeZ < size.x + 0.05f)
                    {
                        maxShelfSizeZ = size.x + 0.05f;
                    }
                }

                prevItemId = item.Model.GetExternalId();
                prevElementIndex2 = i;

                if (shelfSizeZ2 < shelfSizeZ)
                {
                    shelfSizeZ2 = shelfSizeZ;
                }
            }

            // The last row is distributed and the selection cleared here, because the loop only
            // does this when a row overflows.
            spaceCommand.Do();
            selectCmd.Do();

            // The depth is fitted to the deepest row, the node origin is moved onto the resized
            // asset, and the bounds are refreshed.
            AdjustSlabDepth(slabNode, shelfSizeZ2);
            RecenterAssetTransform(slabNode);

            var pickable = slabNode.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
            }
            slabNode.UpdateBoundsFull();
        }

        /// <summary>
        /// Hangs items that have a hanging variant, or that can have blister behaviour, on holders
        /// arranged in columns down the wall. Every other item is moved to a separate slab in
        /// front. The wall is removed if nothing hangs on it.
        /// </summary>
        private void PlaceOnWall(InternalItem wallNode)
        {
            var loadedItems = new List<Node>();
            wallNode.GetChildren(ref loadedItems, true);
            var nodes = SortByRequestedOrder(loadedItems);

            if (nodes.Count == 0)
            {
                Logger.LogError("No items to place on wall!");
                return;
            }

            // The first holder sits 0.1 below the top of the wall on its front face, along -z. It
            // is then pulled back by half its own length along z.
            Vector3 holderPosition = wallNode.Transform.position +
                new Vector3(0f, m_wallInitialSize.y - 0.1f, -m_wallInitialSize.z * 0.5f);
            
            var holder = CreatePrefabItem("Holder", wallNode, holderPosition);
            m_holders.Add(holder.Transform);
            var holderSnapCollider = holder.GetComponentInChildren<AxisSnapCollider>();

            m_holderLength = holder.HierarchyAABB.Size.z;
            holderPosition -= new Vector3(0f, 0f, m_holderLength * 0.5f);
            holder.Transform.position = holderPosition;

            float holderSizeZ = 0f, holderHeight = 0f;
            string prevItemId = "";

            InternalItem itemsSlab = null;

            bool wallTooSmall = false;

            var pickable = wallNode.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;

            // holderHeight stays 0 until the first hanging item. That zero later signals that the
            // wall got no hanging items.
            for (int i = 0, nodeCount = nodes.Count; i < nodeCount; ++i)
            {
                var item = nodes[i] as Item;

                var blisterItem = item as MultiShapeItem;
                if ((blisterItem != null && blisterItem.HasAVariantForShape(ShapeType.HANGING))
                    || item.CanHaveBlisterBehaviour)
                {
                    var itemSize = item.HierarchyAABB.Size;

                    if (holderHeight == 0f)
                    {
                        holderHeight = itemSize.y;
                    }

                    // A new holder starts when the external id changes on a non-empty holder, or
                    // when the next item would fill more than 95% of the holder length.
                    if ((!prevItemId.Equals(item.Model.GetExternalId()) && holder.ChildCount > 0)
                        || (holderSizeZ + itemSize.z > m_holderLength * 0.95f))
                    {
                        float holderOffset = 0f;

                        // If another row fits above the floor, the next holder goes one row height
                        // plus 0.1 lower. For example, with a column top of 1.9, a current holder
                        // at 1.9 and a row height of 0.3, the offset is 0.4 and the new holder
                        // sits at 1.5.
                        if ((holder.Transform.position.y - holderHeight - itemSize.y - 0.1f) > 0f)
                        {
                            holderOffset = holderPosition.y - holder.Transform.position.y + holderHeight + 0.1f;
                        }
                        else
                        {
                            // Otherwise the wall is widened by one initial width toward +x, and a
                            // new column starts at the top, shifted by that width.
                            wallTooSmall = true;

                            wallNode.AssetLocalScale += Vector3.right;
                            wallNode.AssetTransform.localPosition += m_wallInitialSize.x * Vector3.right * 0.5f;

                            if (pickable != null)
                            {
                                pickable.RefreshBounds();
                            }

                            holderPosition.x += m_wallInitialSize.x;
                        }

                        holderHeight = itemSize.y;

                        holder = CreatePrefabItem("Holder", wallNode, holderPosition + Vector3.down * holderOffset);
                        m_holders.Add(holder.Transform);
                        holderSnapCollider = holder.GetComponentInChildren<AxisSnapCollider>();
                        holderSizeZ = 0f;
                    }

                    // Items fill each holder from its +z end toward -z, one item depth at a time.
                    // Each item is then snapped to the holder and parented to it.
                    holderSizeZ += itemSize.z;
                    item.Transform.position = holder.Transform.position
                        + new Vector3(0f, 0f, m_holderLength * 0.5f - holderSizeZ);
                    holderSnapCollider.TrySnap(item);

                    item.Parent = holder;
                    item.UpdateBounds(true, false);
                }
                else
                {
                    // The extra slab is created only when the first non-hanging item appears, and
                    // it is recorded so Undo removes it as well.
                    if (itemsSlab == null)
                    {
                        itemsSlab = CreatePrefabItem(
                            "Slab",
                            SceneManager.GetInstance().GetRootNode(),
                            wallNode.Transform.position);
                        m_createdNodes.Add(itemsSlab);
                    }

                    item.Parent = itemsSlab;
                    item.Transform.position = itemsSlab.Transform.position + new Vector3(0f, m_slabInitialSize.y, 0f);

                    var multiShapeItem = item as MultiShapeItem;
                    // Items with a laid variant are switched to it so they rest on the slab.
                    if (multiShapeItem != null && multiShapeItem.HasAVariantForShape(ShapeType.LAID))
                    {
                        multiShapeItem.SetVariant(ShapeType.LAID, itemsSlab);
                    }
                }

                prevItemId = item.Model.GetExternalId();
            }

            // No hanging item was seen, so the wall and its first holder are removed from the
            // scene and from m_createdNodes.
            if (holderHeight == 0)
            {
                m_createdNodes.Remove(wallNode);
                wallNode.IsDeleted = true;
                wallNode.DestroyRecursively();
            }
            else
            {
                // Skipped once the wall has been widened. The wall node and its holders move down
                // by the space left under the last row while the asset moves up by the same
                // amount. The asset height is then scaled, for example by (2-0.6)/2 = 0.7 for a
                // wall height of 2 and an offset of 0.6.
                if (!wallTooSmall)
                {
                    float offset = holder.Transform.position.y - holderHeight - 0.1f;

                    wallNode.Transform.localPosition -= offset * Vector3.up;
                    wallNode.AssetTransform.localPosition += offset * Vector3.up;

                    Vector3 assetScale = wallNode.AssetLocalScale;
                    Vector3 adjust =
                        new Vector3(1f, (m_wallInitialSize.y - offset) / m_wallInitialSize.y, 1f);
                    wallNode.AssetLocalScale = Vector3.Scale(assetScale, adjust);
                }

                RecenterAssetTransform(wallNode);

                if (pickable != null)
                {
                    pickable.RefreshBounds();
                }
                wallNode.UpdateBoundsFull();
            }

            // The extra slab is placed in front of everything, the wall included, and laid out
            // with the same slab routine, which reuses the first slab's initial size.
            if (itemsSlab != null)
            {
                itemsSlab.Transform.position = FindFreeSpotInFront(0.5f, itemsSlab);
                PlaceOnSlab(itemsSlab);
            }
        }

        /// <summary>
        /// Builds one bucket per request, in request order. A 2D fixture matches on the provenance
        /// id of its BayItemModel; other items match on the external id. Nodes that match no
        /// request are logged as critical and left out of the result, so they are not laid out.
        /// </summary>
        private List<Node> SortByRequestedOrder(List<Node> nodes)
        {
            var sortedNodes = new List<Node>();
            foreach (var requestedItem in m_requestedItems)
            {
                List<Node> sortedNodesBucket;
                if (requestedItem.is2DFixture)
                {
                    sortedNodesBucket = nodes.FindAll(node =>
                    {
                        var item = node as Item;
                        var modelTyped = (item.Model as BayItemModel);
                        return modelTyped?.ProvenanceId == requestedItem.id;
                    });
                }
                else
                {
                    sortedNodesBucket = nodes.FindAll(node => (node as Item).Model.GetExternalId() == requestedItem.id);
                }
                sortedNodes.AddRange(sortedNodesBucket);
            }

            var forgottenNodes = nodes.Except(sortedNodes);
            if (forgottenNodes.Count() > 0)
            {
                string msg = "Item(s) ";
                foreach (var forgottenNode in forgottenNodes)
                {
                    var item = forgottenNode as Item;
                    var itemModel = item.Model;
                    var bayItemModel = itemModel as BayItemModel;
                    if (bayItemModel != null)
                    {
                        msg += bayItemModel.ProvenanceId + ",";
                    }
                    else 
                    {
                        msg += itemModel.GetExternalId() + ",";   
                    }
                }
                msg += " were received but cannot be found in the imported items!";
                Logger.LogCritical(msg);
            }

            return sortedNodes;
        }

        /// <summary>
        /// Moves the node origin onto the asset's offset without moving anything in the world. The
        /// direct transform children are parked under a temporary object with their world positions
        /// kept, the root is moved, the children are re-parented, and the asset offset is zeroed.
        /// </summary>
        private void RecenterAssetTransform(InternalItem root)
        {
            var tempInvisibleParent = new GameObject("temp_" + root.name);
            tempInvisibleParent.transform.position = root.Transform.position;
            
            while (root.Transform.childCount > 0)
            {
                root.Transform.GetChild(0).SetParent(tempInvisibleParent.transform, true);
            }

            root.Transform.position += root.AssetTransform.localPosition;

            while (tempInvisibleParent.transform.childCount > 0)
            {
                tempInvisibleParent.transform.GetChild(0).SetParent(root.Transform, true);
            }

            root.AssetTransform.localPosition = Vector3.zero;

            UnityEngine.Object.Destroy(tempInvisibleParent);
        }

        /// <summary>
        /// Uses the smallest whole number of initial widths that covers the missing width. For
        /// example, an initial width of 1 and a missing width of 1.3 give a multiplier of 2. The
        /// asset moves by half the added width so the growth goes toward +x.
        /// </summary>
        private void IncreaseSlabWidth(Node slabNode, float missingWidth)
        {
            int multiplier = 1;
            while (multiplier * m_slabInitialSize.x < missingWidth)
            {
                multiplier++;
            }

            slabNode.AssetLocalScale += Vector3.right * multiplier;
            slabNode.AssetTransform.localPosition += (m_slabInitialSize.x * Vector3.right * 0.5f) * multiplier;

            var pickable = slabNode.GetFirstVisibleNodeObjectInLayer(Layers.LayerDefines.allPickablesMask) as Pickable;
            if (pickable != null)
            {
                pickable.RefreshBounds();
            }
        }

        /// <summary>
        /// Scales the depth to the items' depth. For example, a depth of 1 and items 0.6 deep scale
        /// z by 0.6, move the asset by 0.2 against forward, and move the node by 0.4 forward.
        /// </summary>
        private void AdjustSlabDepth(Node slabNode, float itemsSizeZ)
        {
            float slabSizeZ = slabNode.GetExtents().z * 2f;

            Vector3 assetScale = slabNode.AssetLocalScale;
            Vector3 adjust =
                new Vector3(1f, 1f, itemsSizeZ / slabSizeZ);
            slabNode.AssetLocalScale = Vector3.Scale(assetScale, adjust);

            slabNode.AssetTransform.localPosition -= ((slabSizeZ - itemsSizeZ) * 0.5f) * Vector3.forward;
            slabNode.Transform.position += ((slabSizeZ - itemsSizeZ) * Vector3.forward);
        }

        /// <summary>
        /// Returns the origin when the root has no children, or only nodeToFit. Otherwise it
        /// encapsulates the visible root children with a non-negative id other than nodeToFit. The
        /// result is then moved in front of those bounds by the distance plus half of nodeToFit's
        /// depth. x and y are zeroed, and z is never positive.
        /// </summary>
        private static Vector3 FindFreeSpotInFront(float distance, Node nodeToFit = null)
        {
            var aabb = new AABB();
            var nodes = SceneManager.GetInstance().GetRootNode().Children;

            if (nodes == null || nodes.Count == 0 || (nodes.Count == 1 && nodes[0] == nodeToFit))
            {
                return Vector3.zero;
            }

            for (int i = 0; i < nodes.Count; ++i)
            {
                var node = nodes[i];

                if (node.m_id >= 0 && node.IsVisible && node != nodeToFit)
                {
                    aabb.Encapsulate(node.HierarchyAABB);
                }
            }

            // Worked example: bounds centred at z 0 with a z extent of 2, a distance of 0.5 and a
            // node half-depth of 0.5 give z = -3.
            var newPosition = aabb.Center - (aabb.Extents.z + distance) * Vector3.forward;
            if (nodeToFit != null)
            {
                newPosition -= nodeToFit.HierarchyAABB.Extents.z * Vector3.forward;
            }
            newPosition.y = 0f;
            newPosition.x = 0f;

            if (newPosition.z > 0f)
            {
                newPosition.z = 0f;
            }

            return newPosition;
        }

        /// <summary>
        /// Creates a bare InternalItem under the parent with identity rotation. Holders get a thin
        /// 0.02 x 0.005 x 0.5 model, and every other name gets a unit cube model. The item is
        /// initialised with id -2 and made visible.
        /// </summary>
        private static InternalItem CreatePrefabItem(string prefabName, Node parent, Vector3 position)
        {
            var prefab = new GameObject(prefabName);
            var item = prefab.AddComponent<InternalItem>();
            item.Parent = parent;
            item.Transform.position = position;
            item.Transform.rotation = Quaternion.identity;

            Vector3 size = Vector3.one;
            if (prefabName == "Holder")
            {
                size = new Vector3(0.02f, 0.005f, 0.5f);
            }

            var model = new InternalItemModel(prefabName, size);
            item.Init(-2, model);
            item.CreateAnticipatedVisualRepresentation();
            item.IsVisible = true;
            return item;
        }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// The created nodes are forgotten, so a later Do would no longer take the redo path.
        /// </summary>
        public void OnDiscardFromRedoHistory()
        {
            m_requestedItems.Clear();
            m_createdNodes.Clear();
        }

        public void OnDiscardFromUndoHistory()
        {
            m_createdNodes.Clear();
            m_holders.Clear();
            m_currentParent = null;
            m_totalItemsCount = 0;
            m_nbLoadedItems = 0;
            m_requestedItems.Clear();
        }

        public bool IsDone()
        {
            return m_isDone;
        }

        /// <summary>
        /// Sums the quantities as given, with no bounds or sign check.
        /// </summary>
        private static int GetTotalItemsCount(List<ItemImportUtil.RequestedItem> requestedItems)
        {
            int count = 0;

            foreach (var requestedItem in requestedItems)
            {
                count += requestedItem.quantity;
            }

            return count;
        }
    }
}
