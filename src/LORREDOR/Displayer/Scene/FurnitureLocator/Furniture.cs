/*
 * Splits a scene node tree into furniture units and spreads the nodes inside each unit over its
 * shelves. GetFurnitures walks the tree depth-first, and every node that IsFurniture accepts
 * becomes a Furniture. Its constructor gathers its shelf transforms without entering nested
 * furniture, then sorts them top to bottom and left to right. The same walk then files the topmost
 * unfiled nodes below it under the current shelf, the hook or vertical separator lists, a shelf
 * found by geometry, or the furniture's loose Nodes. FurnitureLogger keeps a static text log of
 * what was built and can write it to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    /// <summary>
    /// This class represent a furniture
    /// with all its shelves
    /// </summary>
    public class Furniture
    {
        /// <summary>
        /// Node that IsFurniture accepted. Its transform is the frame for shelf positions, and its
        /// type picks the sorting tolerance and the filing rules.
        /// </summary>
        public Node RootNode { get; private set; }

        /// <summary>
        /// Filled and sorted once in the constructor, top row first and left to right within a row.
        /// The walk and DetectShelfIndex refer to shelves by index into this list.
        /// </summary>
        public List<Shelf> Shelves { get; private set; }

        /// <summary>
        /// Filled in walk order, and only with hooks met outside any shelf owner. SortHooks puts
        /// them in top-down, left-to-right order.
        /// </summary>
        public List<BayHookItem> Hooks { get; private set; } = new List<BayHookItem>();

        /// <summary>
        /// Collected like Hooks and ordered by SortVerticalSeparators.
        /// </summary>
        public List<BayVerticalSeparatorItem> VerticalSeparators { get; private set; } = new List<BayVerticalSeparatorItem>();

        // Nodes of the furniture that are not attached to any shelf
        public List<Node> Nodes { get; private set; } = null;
        /// <summary>
        /// Set to 0 for BayItem roots, so any difference in height or x orders the shelves.
        /// Otherwise it is 0.02, so shelves whose heights differ by up to 2 cm count as one row.
        /// </summary>
        float _shelfAlignmentThreshold; // +/- 2 cm
        /// <summary>
        /// Added to the item's half height in DetectShelfIndex, so a downward ray from the item
        /// centre still reaches a shelf sitting 1 cm below the item's bottom.
        /// </summary>
        public const float INTERSECTION_CHECK_DISTANCE_METER = 0.01f; // 0.01 m = 10mm = 1 cm

        private Furniture(Node rootNode)
        {
            // The root node should have a reference
            // to its transform
            this.RootNode = rootNode;
            _shelfAlignmentThreshold = this.RootNode is BayItem ? 0.0f : 0.02f;

            this.Nodes = new List<Node>();
            this.FindShelves();

            FurnitureLogger.Log("new furniture" + rootNode.m_id + " shelves count=" + this.Shelves.Count);
        }

        private void FindShelves()
        {
            // Get all shelves of the furniture
            // In floor plan scenes, it can be items with the name "shelf" in their children with a mesh and a mesh renderer
            var foundShelves = GetAllShelfTransforms(this.RootNode).Where(t => t.GetComponent<MeshFilter>() != null && t.GetComponent<Renderer>() != null).ToList();

            // Create object with find transforms
            this.Shelves = new List<Shelf>();
            foreach (var s in foundShelves)
            {
                // Both ids stay null when the shelf belongs to the furniture root itself. Only
                // shelves owned by a separate item can later be matched to a node through
                // InternalId.
                string ownerExternalId = null;
                string ownerInternalId = null;
                // Search the node containing the shelf if different from the furniture
                Item item = s.gameObject.GetComponentInParent<Item>();
                if (item != null && item.m_id != this.RootNode.m_id)
                {
                    ownerExternalId = item.Model.GetExternalId();
                    ownerInternalId = item.Model.GetInternalId();
                }
                this.Shelves.Add(new Shelf(s, this, ownerExternalId, ownerInternalId));
            }

            // Sort shelves from top to bottom, then from left to right (if height is same)
            // Top Down For Each Shelf
            this.Shelves.Sort(delegate (Shelf s1, Shelf s2)
            {
                // Example with threshold 0.02: shelves at y 1.00 and 1.015 differ by 0.015, so the
                // x test decides and the smaller x comes first. At y 1.00 and 1.05 the higher
                // shelf comes first.
                if (Mathf.Abs(s2.PositionInFurniture.y - s1.PositionInFurniture.y) > _shelfAlignmentThreshold)
                {
                    return s2.PositionInFurniture.y.CompareTo(s1.PositionInFurniture.y);
                }
                else if (Mathf.Abs(s2.PositionInFurniture.x - s1.PositionInFurniture.x) > _shelfAlignmentThreshold)
                {
                    return s1.PositionInFurniture.x.CompareTo(s2.PositionInFurniture.x);
                }
                return 0;
            });
        }

        /// <summary>
        /// Returns the shelf transforms under currentNode and skips child nodes that are furniture
        /// themselves, so their shelves are not claimed twice. A BayShelfItem contributes its asset
        /// transform. Any other node contributes each asset transform whose lowercased name
        /// contains shelf. Recursive calls set oneShelfOnly, so a child node yields at most one
        /// transform.
        /// </summary>
        private List<Transform> GetAllShelfTransforms(Node currentNode, bool oneShelfOnly = false)
        {
            var transformsFound = new List<Transform>();

            // Nodes with a negative id or marked deleted contribute nothing, and their children
            // are not searched.
            if(currentNode.m_id < 0 || currentNode.IsDeleted)
            {
                return transformsFound;
            }

            // detect if the node is a shelf
            if (currentNode is BayShelfItem)
            {
                transformsFound.Add(currentNode.AssetTransform);
            }
            // in flooplan the node can be a shelf if it has the correct name and a mesh in its hierarchy
            else if (currentNode.AssetTransform != null)
            {
                List<Transform> shelfTransforms = currentNode.AssetTransform.ChildrenByName("shelf");

                if (!oneShelfOnly || shelfTransforms.Count <= 1)
                {
                    transformsFound.AddRange(shelfTransforms);
                }
                else
                {
                    // this is definitely a bug on item side
                    // we have two items as shelf in item hierarchy !!
                    // @see : CARTONC.zip ISx windows after CPG import
                    Logger.LogError("Found " + shelfTransforms.Count + " shelfs on item-as-shelf " + currentNode.m_id + ". Only the last one will be used.");
                    // ChildrenByName visits breadth-first, so the last match is one from the
                    // deepest level that matched.
                    transformsFound.Add(shelfTransforms.Last());
                }
            }

            // foreach node children we look for shelves
            foreach (var childNode in currentNode.AllChildren)
            {
                // A nested furniture builds its own shelves when the walk reaches it.
                if (IsFurniture(childNode))
                {
                    continue;
                }

                // node is not a shelf ? We continue to search recursively into children
                var childrenShelfTransformFound = GetAllShelfTransforms(childNode, true);
                if (childrenShelfTransformFound != null)
                {
                    transformsFound.AddRange(childrenShelfTransformFound);
                }
            }
            return transformsFound;
        }

        /// <summary>
        /// Returns one Furniture per furniture node under rootNode, in depth-first order, with
        /// nodes already filed. If the walk throws, the error is logged and the furniture built so
        /// far is returned, so the list may be partial.
        /// </summary>
        public static List<Furniture> GetFurnitures(Node rootNode)
        {
            var furnitures = new List<Furniture>();

            try
            {
                RecursiveFindFurnitureAndShelves(rootNode, furnitures);
            }
            catch (Exception e)
            {
                Logger.LogError("An error occured during the parsing of the scene to get the furnitures : \n" + e);
            }

            return furnitures;
        }

        public void SortHooks()
        {
            this.Hooks.Sort(SortHooks);
        }

        /// <summary>
        /// Orders by local y, highest first, then by local x, smallest first. There is no
        /// tolerance, so any difference at all decides.
        /// </summary>
        private int SortHooks(BayHookItem h1, BayHookItem h2)
        {
            if (Mathf.Abs(h2.transform.localPosition.y - h1.transform.localPosition.y) > 0f)
            {
                return h2.transform.localPosition.y.CompareTo(h1.transform.localPosition.y);
            }
            else if (Mathf.Abs(h2.transform.localPosition.x - h1.transform.localPosition.x) > 0f)
            {
                return h1.transform.localPosition.x.CompareTo(h2.transform.localPosition.x);
            }

            return 0;
        }

        public void SortVerticalSeparators()
        {
            this.VerticalSeparators.Sort(SortVerticalSeparators);
        }

        /// <summary>
        /// Ranks separators by a point offset from their local position: left by half the variant
        /// width and up by the full variant height. Example: position (1, 0) with size (0.2, 1.5)
        /// gives (0.9, 1.5). Higher points come first, then smaller x, with no tolerance.
        /// </summary>
        private int SortVerticalSeparators(BayVerticalSeparatorItem vs1, BayVerticalSeparatorItem vs2)
        {
            Vector3 transformedPositionVs1 = vs1.transform.localPosition;
            transformedPositionVs1 += new Vector3(-vs1.VisualRepresentation.CurrentVariant.Size.x * 0.5f, vs1.VisualRepresentation.CurrentVariant.Size.y);
            Vector3 transformedPositionVs2 = vs2.transform.localPosition;
            transformedPositionVs2 += new Vector3(-vs2.VisualRepresentation.CurrentVariant.Size.x * 0.5f, vs2.VisualRepresentation.CurrentVariant.Size.y);

            if (Mathf.Abs(transformedPositionVs2.y - transformedPositionVs1.y) > 0f)
            {
                return transformedPositionVs2.y.CompareTo(transformedPositionVs1.y);
            }
            else if (Mathf.Abs(transformedPositionVs2.x - transformedPositionVs1.x) > 0f)
            {
                return transformedPositionVs1.x.CompareTo(transformedPositionVs2.x);
            }

            return 0;
        }

        /// <summary>
        /// Picks the shelf an item stands on. It first tests an axis-aligned box, built from the
        /// item centre and the doubled transformed extents, against each shelf's
        /// DetectionBoundsWorld, and a single overlap settles it. With no overlap or several, it
        /// casts a ray down the item's own up axis from its centre, as far as its half height plus
        /// INTERSECTION_CHECK_DISTANCE_METER, and the nearest shelf hit wins.
        /// </summary>
        private int DetectShelfIndex(Node itemNode)
        {
            Vector3 halfExtentInLocalSpace;
            itemNode.GetExtents().TransformExtents(itemNode.transform, out halfExtentInLocalSpace);

            var nodeBounds = new Bounds(itemNode.GetCenter(), halfExtentInLocalSpace * 2);

            var foundShelvesIntersection = 0;
            int indexOfLastOneIntersection = -1;
            for (int i = 0; i < this.Shelves.Count; i++)
            {
                if (this.Shelves[i].DetectionBoundsWorld.Intersects(nodeBounds))
                {
                    foundShelvesIntersection++;
                    indexOfLastOneIntersection = i;
                }
                // The scan stops at the second overlap, because the box test can no longer decide.
                if (foundShelvesIntersection > 1)
                {
                    break;
                }
            }
            if (foundShelvesIntersection == 1)
            {
                return indexOfLastOneIntersection;
            }

            var downRay = - itemNode.transform.up;

            Ray ray = new Ray(itemNode.GetCenter(), downRay);
            var itemHalfExtentY = itemNode.GetExtents().y + FurnitureLocator.Furniture.INTERSECTION_CHECK_DISTANCE_METER;
            var intersectionShelvesPositions = new Dictionary<int, MathUtils.Triangle3InterInfo>();
            for (var i = 0; i < this.Shelves.Count; ++i)
            {
                var shelf = this.Shelves[i];
                if (CollisionManager.RayCast(shelf.Mesh, shelf.Transform, ray, out MathUtils.Triangle3InterInfo info, itemHalfExtentY))
                {
                    intersectionShelvesPositions.Add(i, info);
                }
            }

            if (intersectionShelvesPositions.Count > 0)
            {
                float lowestDistance = float.MaxValue;
                foreach (var pair in intersectionShelvesPositions)
                {
                    MathUtils.Triangle3InterInfo foundInfo = pair.Value;
                    if(foundInfo.distance < lowestDistance)
                    {
                        lowestDistance = foundInfo.distance;
                        indexOfLastOneIntersection = pair.Key;
                    }
                }
            }

            // With no ray hit this is -1 after zero overlaps, but the index of the second
            // overlapping shelf after two.
            return indexOfLastOneIntersection;
        }

        #region Utils

        /// <summary>
        /// BayItem and G2dItem nodes always count. Other nodes must be an Item with a furniture or
        /// fixture catalog type and pass HasValidFurnitureHierarchy. A failed cast gives null,
        /// which IsFurnitureType rejects before AssetTransform is read.
        /// </summary>
        public static bool IsFurniture(Node node)
        {
            if ((node is BayItem) || (node is G2dItem))
            {
                return true;
            }

            return FurnitureLocator.Furniture.IsFurnitureType(node as Item) && FurnitureLocator.Furniture.HasValidFurnitureHierarchy(node.AssetTransform);
        }

        private static bool IsFurnitureType(Item item)
        {
            if (item == null || item.Model == null || item.Model.LibEntry == null)
            {
                return false;
            }
            // Only the catalog type is lowercased; the ItemTypes names are compared as they are.
            return !string.IsNullOrEmpty(item.Model.LibEntry.CatalogItem.Type) && (item.Model.LibEntry.CatalogItem.Type.ToLower() == ItemTypes.GetInstance().Furniture.Name ||
                item.Model.LibEntry.CatalogItem.Type.ToLower() == ItemTypes.GetInstance().Fixture.Name);
        }

        /// <summary>
        /// An asset qualifies when it has a tag_g2dmapping transform anywhere, or no transform
        /// whose name holds shelf. An asset that fails this is not furniture, and its shelf
        /// transforms can be collected by the enclosing furniture's search.
        /// </summary>
        private static bool HasValidFurnitureHierarchy(Transform assetTransform)
        {
            return (assetTransform != null &&
                (
                    // case items whise shelf differ from root item (dpv2, ...)
                    assetTransform.ChildrenByName("tag_g2dmapping").Count > 0 ||
                    // case root items can not be a shelf (shelf, ...)
                    assetTransform.ChildrenByName("shelf").Count == 0
                ));
        }

        /// <summary>
        /// Depth-first walk that both creates furniture and files nodes. currentFurniture and
        /// currentShelf are the nearest enclosing ones. parentListed becomes true once an ancestor
        /// was filed, so only the topmost unfiled node of a branch is filed and its descendants go
        /// with it. All three are passed by value, so a change reaches only this node's subtree and
        /// never its siblings.
        /// </summary>
        private static void RecursiveFindFurnitureAndShelves(Node node, List<Furniture> furnitures, Furniture currentFurniture = null, Shelf currentShelf = null, bool parentListed = false)
        {
            if (!node || node.IsDeleted)
            {
                return;
            }

            // set shelf here
            if (currentFurniture != null)
            {
                // A node whose m_id as text equals a shelf's InternalId owns that shelf. It
                // becomes the current shelf, is not filed itself, and filing restarts for its
                // children.
                var shelf = currentFurniture.Shelves.Find(s => s.InternalId == node.m_id.ToString());
                if (shelf != null)
                {
                    currentShelf = shelf;
                    parentListed = false;
                }
                else
                {
                    if (!parentListed)
                    {
                        if (currentShelf != null)
                        {
                            // Inside a shelf owner every node goes to that shelf, hooks and
                            // separators included.
                            currentShelf.Nodes.Add(node);
                        }
                        else if (node is BayHookItem{} hookItem)
                        {
                            currentFurniture.Hooks.Add(hookItem);
                        }
                        else if (node is BayVerticalSeparatorItem{} vsItem)
                        {
                            currentFurniture.VerticalSeparators.Add(vsItem);
                        }
                        else if (currentFurniture.RootNode is BayItem)
                        {
                            // In BayItem furniture, nodes outside shelf owners are never placed by
                            // geometry.
                            currentFurniture.Nodes.Add(node);
                        }
                        else
                        {
                            // Only furniture whose root is not a BayItem falls back to geometric
                            // detection; -1 means no shelf was found.
                            var shelfIndex = currentFurniture.DetectShelfIndex(node);
                            if (shelfIndex != -1)
                            {
                                currentFurniture.Shelves[shelfIndex].Nodes.Add(node);
                            }
                            else
                            {
                                currentFurniture.Nodes.Add(node);
                            }
                        }
                        parentListed = true;
                    }
                }
            }
            // is Furniture
            if (IsFurniture(node))
            {
                // A furniture node may already have been filed in the enclosing furniture. It then
                // starts its own Furniture, with no current shelf and filing reset for its
                // children.
                var furniture = new Furniture(node);
                furnitures.Add(furniture);

                currentFurniture = furniture;
                currentShelf = null;
                parentListed = false;
            }

            foreach (Node childNode in node.AllChildren)
            {
                RecursiveFindFurnitureAndShelves(childNode, furnitures, currentFurniture, currentShelf, parentListed);
            }
        }
        #endregion
    }

    // DEBUG
    public class FurnitureLogger
    {
        /// <summary>
        /// Static and never cleared here, so lines from every Furniture constructor and Dump call
        /// pile up, and each Dump writes all of them.
        /// </summary>
        static List<string> m_logs = new List<string>();

        /// <summary>
        /// Appends each furniture's id, its loose node ids, and each shelf's transform path with
        /// its node ids. It then writes the whole log to DebugFurnitureLocator.txt under
        /// Application.dataPath, replacing any earlier file.
        /// </summary>
        public void Dump(List<Furniture> furnitures)
        {
            Log("-- furnitures structure --");
            for (var i = 0; i < furnitures.Count; i++)
            {
                var f = furnitures[i];
                Log("furniture [" + i.ToString("D2") + "] id=" + f.RootNode.m_id);
                LogNodes(" [xx] ", f.Nodes);
                for (var j = 0; j < f.Shelves.Count; j++)
                {
                    var s = f.Shelves[j];
                    Log(" [" + j.ToString("D2") + "] " + FullName(s.Transform));
                    LogNodes("  Nodes ids=", s.Nodes);
                }
            }
            var filepath = Application.dataPath + "/DebugFurnitureLocator.txt";
            System.IO.File.WriteAllLines(filepath, m_logs.ToArray());
            Debug.Log("debug=" + filepath);
        }

        public static void Log(string text)
        {
            m_logs.Add(text);
        }

        public static void LogNodes(string prefix, List<Node> nodes)
        {
            for (var i = 0; i < nodes.Count; i++)
            {
                // Produces lines such as "  Nodes ids=12,15," with a trailing comma. An empty list
                // logs only the prefix.
                prefix += nodes[i].m_id + ",";
            }
            Log(prefix);
        }

        /// <summary>
        /// search up until root node and go down with the object name
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string FullName(Transform t)
        {
            if (t == null)
            {
                return string.Empty;
            }
            // Example: a shelf under Bay under Root gives "/Root/Bay/shelf". The leading slash
            // comes from the empty string returned above the top.
            return FullName(t.parent) + "/" + t.name;
        }
    }



}
