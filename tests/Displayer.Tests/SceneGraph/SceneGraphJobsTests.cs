/*
 * Exercises the scene graph on scenes built by SceneGraphScene. The tests cover swapping a node
 * for its loaded item while references follow it, hiding and deleting with their layer changes,
 * snap collider layers and hierarchy bounds. They also cover grouping, ray picking, up-axis and
 * drop snapping, and variant switching on a multi-shape item. Items are made under a parent with a
 * position and an optional size, and results are read back through node properties, layers and the
 * scene's node registry. The last test needs no scene and runs MERFinder on plain rectangles.
 */
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils.MER;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.SceneGraph
{
    [Collection("Engine")]
    public class SceneGraphJobsTests
    {
        [Fact]
        public void BuildsAHierarchyReadBackThroughReferences()
        {
            using var s = new SceneGraphScene();
            var shelf = s.Item(s.Root, new Vector3(0, 0, 5), Vector3.one);
            var product = s.Item(shelf, new Vector3(0, 1, 5), Vector3.one);
            // The reference is taken before the swap; the test later expects it to resolve to the
            // loaded item, not the dummy.
            NodeReference reference = product.Reference;

            // The loader swaps a dummy for the loaded item on the same object, under the same id.
            var loaded = product.gameObject.AddComponent<GenericItem>();
            // The dummy is unregistered before Init, and the loaded item then takes the same id,
            // which GetNode later finds.
            s.Scene.UnregisterNode(product);
            loaded.Init(product.m_id, new ItemModel());
            // After CopyTo and the destruction of the dummy, the loaded item is expected to hold
            // the dummy's parent, its place among the shelf's children and its node object.
            product.CopyTo(loaded);
            product.DestroyComponent(false, true);

            // The root node carries the id -1.
            Assert.Equal(-1, s.Root.m_id);
            Assert.Same(shelf, Assert.Single(s.Root.Children));
            Assert.Same(loaded, reference.Node);
            Assert.Same(loaded, s.Scene.GetNode(loaded.m_id));
            Assert.Same(shelf, loaded.Parent);
            Assert.Equal(new List<Node> { loaded }, shelf.AllChildren);
            // The single node object now points back to the loaded item rather than the destroyed
            // dummy.
            Assert.Same(loaded, Assert.Single(loaded.NodeObjects).Node);
        }

        [Fact]
        public void HidesDeletesAndRestoresNodesWithTheirChildren()
        {
            using var s = new SceneGraphScene();
            var shelf = s.Item(s.Root, Vector3.zero, Vector3.one);
            var product = s.Item(shelf, Vector3.up, Vector3.one);
            GameObject productBox = product.AssetTransform.gameObject;

            // Hiding both nodes moves the product's box to the pickable-invisible layer, leaves
            // the shelf's visibility counter at 0 and clears the visible flag on its model.
            shelf.IsVisible = product.IsVisible = false;
            Assert.Equal(LayerDefines.pickableInvisible, productBox.layer);
            Assert.True(s.Scene.AnyHiddenNodes());
            Assert.Equal(0, shelf.VisibilityCounter);
            Assert.False(shelf.Model.IsVisible);

            shelf.IsVisible = product.IsVisible = true;
            // Deleting takes the shelf out of the root's children and keeps the box on the
            // invisible layer, even though both nodes are visible again.
            shelf.IsDeleted = product.IsDeleted = true;
            Assert.Empty(s.Root.Children);
            Assert.True(product.Model.IsDeleted);
            Assert.Equal(LayerDefines.pickableInvisible, productBox.layer);

            shelf.IsDeleted = product.IsDeleted = false;
            int count = 0;
            // Counts the items under the root recursively; 2 means the shelf and the product are
            // both back.
            s.Root.GetItemsCountRecursive(ref count, false, true, false);
            Assert.Equal(2, count);
            // Undeleting returns the box to the pickable layer and leaves the scene with no hidden
            // nodes.
            Assert.Equal(LayerDefines.pickable, productBox.layer);
            Assert.False(s.Scene.AnyHiddenNodes());
        }

        [Fact]
        public void SnapColliderOfAHiddenNodeShownWhileManipulatedGetsItsLayerBack()
        {
            using var s = new SceneGraphScene();
            var shelf = s.Item(s.Root, Vector3.zero, Vector3.one);
            // A snap collider is placed under the shelf's asset and registered with its pickable,
            // so layer changes on the shelf reach it.
            var snapCollider = new GameObject("pivot").AddComponent<PivotSnapCollider>();
            snapCollider.transform.SetParent(shelf.AssetTransform, false);
            shelf.AssetTransform.GetComponent<Pickable>().RegisterSnapColliderWithCollider(snapCollider);

            shelf.IsVisible = false;
            // Raycast ignoring is turned on while the node is hidden, and the node is then shown;
            // the collider must stay on camRaycastInvisible until the ignoring ends and
            // snapCollider comes back.
            shelf.IgnoreRayCastInternal(true);
            shelf.IsVisible = true;
            Assert.Equal(LayerDefines.camRaycastInvisible, snapCollider.gameObject.layer);
            shelf.IgnoreRayCastInternal(false);
            Assert.Equal(LayerDefines.snapCollider, snapCollider.gameObject.layer);
        }

        [Fact]
        public void UpdatesTheBoundsOfAHierarchyAfterAMove()
        {
            using var s = new SceneGraphScene();
            var shelf = s.Item(s.Root, new Vector3(0, 0, 5), Vector3.one);
            var product = s.Item(shelf, new Vector3(2, 0, 5), Vector3.one);
            // With two unit items, the shelf's hierarchy box spans x from -0.5 to 2.5, a size of
            // 3.
            shelf.UpdateBoundsFull();
            Assert.Equal(3f, shelf.HierarchyAABB.Size.x, 4);

            product.Transform.position += new Vector3(3, 0, 0);
            // Updating only the moved product must still widen the shelf's box: the product now
            // spans 4.5 to 5.5, so x runs from -0.5 to 5.5, with size 6 and center 2.5.
            product.UpdateBounds();

            Assert.Equal(6f, shelf.HierarchyAABB.Size.x, 4);
            Assert.Equal(2.5f, shelf.HierarchyAABB.Center.x, 4);
            // The product now sits at (5, 0, 5), and its anchor is half its unit height lower, at
            // y -0.5.
            Assert.Equal(new Vector3(5, -.5f, 5), product.GetAnchor());
        }

        [Fact]
        public void GroupsAndUngroupsNodes()
        {
            using var s = new SceneGraphScene();
            var first = s.Item(s.Root, Vector3.zero, Vector3.one);
            var second = s.Item(s.Root, Vector3.right, Vector3.one);
            var group = new List<NodeReference> { first.Reference, second.Reference };
            // Both nodes get the very same list object, which the test then expects them to share.
            first.Group(group);
            second.Group(group);

            Assert.True(first.IsInGroup && second.IsInGroup);
            Assert.Same(first.GroupNodeRefs, second.GroupNodeRefs);

            // Ungrouping the first node leaves the second still marked as grouped.
            first.Ungroup();
            Assert.False(first.IsInGroup);
            Assert.True(second.IsInGroup);
        }

        [Fact]
        public void PicksTheNodeUnderAScreenPointAndCastsARayByLayer()
        {
            using var s = new SceneGraphScene();
            var near = s.Item(s.Root, new Vector3(0, 0, 5), Vector3.one);
            s.Item(s.Root, new Vector3(0, 0, 9), Vector3.one);
            // A new camera sits at the origin looking along +z, and the ray goes through the
            // screen point of the nearer item's center.
            var camera = new GameObject("Camera").AddComponent<Camera>();
            Ray ray = camera.ScreenPointToRay(camera.WorldToScreenPoint(near.Transform.position));

            Assert.True(CollisionManager.GetInstance().RayCast(ray, out CustomRaycastHit hit, 100f, LayerDefines.allVisibleMask));
            Assert.Same(near, hit.collider.GetComponent<PickableBase>().Node);
            // The ray hits the near item's front face at z 4.5, its center minus half its unit
            // size, with a normal pointing back toward the camera; the item at z 9 is behind it.
            Assert.Equal(4.5f, hit.point.z, 3);
            Assert.Equal(Vector3.back, hit.normal);
            // The same ray hits nothing when only the snap collider layer is searched.
            Assert.False(CollisionManager.GetInstance().RayCast(ray, out hit, 100f, 1 << LayerDefines.snapCollider));
        }

        [Fact]
        public void SetsAnItemsUpAxisAndDropsItOnASurface()
        {
            using var s = new SceneGraphScene(withManipulations: true);
            var table = s.Item(s.Root, new Vector3(0, 0, 5), new Vector3(4, 1, 2));
            // The table is turned 90 degrees about y, so matching its forward direction later is
            // more than the default orientation.
            table.Transform.rotation = Quaternion.Euler(0, 90, 0);
            var box = s.Item(s.Root, Vector3.zero);
            // The box gets one variant of size 1 by 2 by 0.5, and one frame runs before its bounds
            // are read.
            SceneGraphScene.Representation(box, new List<IVariant> { SceneGraphScene.Variant("0", new Vector3(1, 2, .5f)) });
            EngineLoop.Step();

            box.SetUpAxis(UpAxisMapping.Right);
            Assert.Equal(UpAxisMapping.Right, box.Model.UpAxisMapping);
            // With the Right up axis, the box's size is expected as 2 by 1 by 0.5: its x and y
            // sizes swap.
            SceneGraphScene.Near(new Vector3(2, 1, .5f), box.HierarchyAABB.Size);

            box.OnDragBegin(null);
            // Drags the box onto the table top at (0, 0.5, 5) with an upward normal; default drop
            // snapping puts the anchor at that point and turns the box to the table's forward.
            box.DragMove(new Vector3(0, .5f, 5), Vector3.up, table.AssetTransform.GetComponent<Snapable>());
            Assert.Equal(DropSnapType.Default, box.Model.DropSnapType);
            SceneGraphScene.Near(new Vector3(0, .5f, 5), box.GetAnchor());
            SceneGraphScene.Near(table.Transform.forward, box.Transform.forward);
        }

        [Fact]
        public void SwitchesTheVariantsOfAnItemCurrentNextPreviousAndPerShape()
        {
            using var s = new SceneGraphScene();
            // A multi-shape item with two laid variants, 0 of size 1 and 1 of size 2, and one
            // hanging variant, h.
            var item = s.Item<MultiShapeItem>(s.Root, Vector3.zero, null, new MultiShapeItemModel());
            var laid = new List<IVariant> { SceneGraphScene.Variant("0", Vector3.one), SceneGraphScene.Variant("1", 2 * Vector3.one, false) };
            SceneGraphScene.Representation(item, laid, new List<IVariant> { SceneGraphScene.Variant("h", new Vector3(1, 3, 1)) });
            // Loading selects variant 0 first.
            item.OnLoaded(true);
            Assert.Equal("0", item.CurrentVariantId);

            item.SetNextVariant(null);
            Assert.Equal("1", item.VisualRepresentation.CurrentVariant.Id);
            // Extents are half the size, so variant 1, of size 2, gives extents of 1.
            Assert.Equal(Vector3.one, item.GetExtents());

            // Axis-snapping on drop switches to the hanging shape and its only variant, h; a plain
            // drop then returns to the laid shape and to variant 1, the one it last used.
            item.OnDropAxisSnap(s.Root);
            Assert.Equal(ShapeType.HANGING, item.CurrentShape);
            Assert.Equal("h", item.CurrentVariantId);

            item.OnDrop(s.Root);
            Assert.Equal("1", item.CurrentVariantId);
            item.SetPreviousVariant(null);
            // Stepping back from 1 gives 0, which the model records as the laid shape's variant,
            // and the first pickable of that variant is active.
            Assert.Equal("0", ((MultiShapeItemModel)item.Model).VariantIdByShape[ShapeType.LAID]);
            Assert.True(item.VisualRepresentation.CurrentVariant.Pickables[0].IsActive);
        }

        [Fact]
        public void MERFinderFindsTheLargestEmptyRectangle()
        {
            // Two blocks inside a 10 by 10 area: one covers x 2 to 4 and y 2 to 4, the other x 6
            // to 9 and y 5 to 9.
            var blocks = new List<Rect> { new Rect(2, 2, 2, 2), new Rect(6, 5, 3, 4) };

            Assert.True(new MERFinder(new Rect(0, 0, 10, 10), blocks).Find(out Rect empty));

            // An area of 36 is reached, for example, by x 0 to 6 and y 4 to 10, above the first
            // block and left of the second; the test checks only the area and that no block
            // overlaps the result.
            Assert.Equal(36f, empty.width * empty.height, 3);
            Assert.All(blocks, block => Assert.False(block.Overlaps(empty)));
        }
    }
}
