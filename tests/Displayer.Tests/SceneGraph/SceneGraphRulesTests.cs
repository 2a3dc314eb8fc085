/*
 * Checks scene-graph rules against a fresh SceneGraphScene: how CollisionManager ray casts treat
 * hidden, manipulated and distant pickable boxes; how an item subtree is cloned with OnPreClone
 * and OnPostClone; how destruction and recentering act; which variants VisualRepresentation
 * accepts; and whether MERFinder finds the largest free rectangle. Each test disposes its scene
 * through `using`, which resets the engine loop before the next test runs.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils.MER;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.SceneGraph
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, not in parallel, so these tests never
    /// share the engine singletons reached through GetInstance at the same moment.
    /// </summary>
    [Collection("Engine")]
    public class SceneGraphRulesTests
    {
        [Fact]
        public void RayCastsSkipHiddenManipulatedAndFarNodesAndKeepTheNearest()
        {
            using var s = new SceneGraphScene();
            // Each box is a unit cube, so the ray from the origin enters this one at z 4.5 and the
            // far one at z 8.5.
            var near = s.Item(s.Root, new Vector3(0, 0, 5), Vector3.one);
            var far = s.Item(s.Root, new Vector3(0, 0, 9), Vector3.one);
            var ray = new Ray(Vector3.zero, Vector3.forward);
            CollisionManager collisions = CollisionManager.GetInstance();

            // A range of 4 ends before the near face at 4.5, so nothing is hit.
            Assert.False(collisions.RayCast(ray, out CustomRaycastHit hit, 4f, LayerDefines.allVisibleMask));
            near.IsVisible = false;
            // With the near item hidden, the nearest hit left is the far box.
            Assert.True(collisions.RayCast(ray, out hit, 100f, LayerDefines.allVisibleMask));
            Assert.Same(far, hit.collider.GetComponent<PickableBase>().Node);
            near.IsVisible = true;
            near.SetManipulationMode(true, true);
            // The ternary returns 0 on a miss, so a miss fails the check instead of reading a
            // stale hit; 8.5 means the manipulated near box is left out of the pickable layer.
            Assert.Equal(8.5f, collisions.RayCast(ray, out hit, 100f, 1 << LayerDefines.pickable) ? hit.distance : 0f, 3);
            near.SetManipulationMode(false, true);
            // After manipulation ends, the near box's face at 4.5 is the nearest again.
            Assert.Equal(4.5f, collisions.RayCast(ray, out hit, 100f, 1 << LayerDefines.pickable) ? hit.distance : 0f, 3);
            // The ray starts at the near box's centre, and the far box begins 3.5 units further,
            // beyond the range of 1, so false means the box around the ray's origin is not
            // reported with these arguments.
            Assert.False(collisions.RayCast(new Ray(new Vector3(0, 0, 5), Vector3.forward), out hit, 1f, LayerDefines.allVisibleMask, true));
        }

        [Fact]
        public void ClonesGetNewIdsTheirOwnObjectsAndVariantsAndOutliveTheirSource()
        {
            using var s = new SceneGraphScene();
            var item = s.Item(s.Root, new Vector3(0, 0, 20));
            SceneGraphScene.Representation(item, new List<IVariant> { SceneGraphScene.Variant("0", Vector3.one), SceneGraphScene.Variant("1", Vector3.one, false) });
            // Variant "1" is not the default, so the clone's check below shows that an explicit
            // choice is carried over, not just a fresh default.
            item.VisualRepresentation.Set(ShapeType.LAID, "1");
            var child = s.Item(item, new Vector3(0, 1, 20), Vector3.one);

            item.OnPreClone();
            // Instantiate copies the hierarchy in order, so originals[i] and clones[i] are the
            // same node in the two trees.
            Node[] originals = item.GetComponentsInChildren<Node>(true);
            Node[] clones = UnityEngine.Object.Instantiate(item.gameObject).GetComponentsInChildren<Node>(true);
            for (int i = 0; i < clones.Length; i++)
            {
                clones[i].OnPostClone(originals[i]);
            }
            // GetComponentsInChildren lists the root's own component first, so index 0 is the
            // cloned item.
            var clone = (Item)clones[0];
            clone.Transform.position = new Vector3(0, 0, 30);
            // The source is destroyed before the assertions, so everything checked below must
            // belong to the clone alone.
            item.DestroyRecursively(true);

            Assert.Same(s.Root, clone.Parent);
            Assert.NotEqual(child.m_id, Assert.Single(clone.AllChildren).m_id);
            Assert.NotSame(item.Model, clone.Model);
            Assert.Equal("1", clone.VisualRepresentation.CurrentVariant.Id);
            Assert.Same(clone.Transform, clone.AssetTransform.parent);
            // With the source gone, a hit from z 10 along the axis can only come from the clone at
            // z 30.
            Assert.True(CollisionManager.GetInstance().RayCast(new Ray(new Vector3(0, 0, 10), Vector3.forward), out CustomRaycastHit hit, 100f, LayerDefines.allVisibleMask));
            Assert.Same(clone, hit.collider.GetComponent<PickableBase>().Node);
        }

        [Fact]
        public void DestroyedNodesLeaveTheRegistryAndRecenteringKeepsChildrenInPlace()
        {
            using var s = new SceneGraphScene();
            var shelf = s.Item(s.Root, new Vector3(10, 0, 0));
            // Boxes at x 12 and 14 together span x 11.5 to 14.5 and y 0.5 to 1.5.
            var product = s.Item(shelf, new Vector3(12, 1, 0), Vector3.one);
            var other = s.Item(shelf, new Vector3(14, 1, 0), Vector3.one);
            NodeReference otherRef = other.Reference;

            shelf.RecenterChildren(true);
            // The expected (13, 0.5, 0) is the x midpoint of the children's boxes and the bottom
            // of their y extent.
            SceneGraphScene.Near(new Vector3(13, 0.5f, 0), shelf.Transform.position);
            // The product keeps its world position, because recentering moves the shelf and not
            // its children.
            SceneGraphScene.Near(new Vector3(12, 1, 0), product.Transform.position);

            other.DestroySelf();
            // The reference is cleared at once, before any engine step.
            Assert.Null(otherRef.Node);
            int productId = product.m_id;
            shelf.DestroyRecursively();
            // The registry is checked only after a step of the engine loop has passed.
            EngineLoop.Step();
            Assert.Null(s.Scene.GetNode(productId));
            Assert.Empty(s.Root.AllChildren);
        }

        [Fact]
        public void VisualRepresentationsRefuseEmptyOrUnknownVariants()
        {
            using var s = new SceneGraphScene();
            // An empty laid list is refused with ArgumentException by the same pair of
            // constructors that SceneGraphScene.Representation uses.
            Assert.Throws<ArgumentException>(() => new VisualRepresentation(new VisualRepresentation(new List<IVariant>())));
            Assert.ThrowsAny<Exception>(() => new Variant("0", "empty", new GameObject("empty").transform, Vector3.one));

            // Only "1" is marked as default, and no hanging list is given.
            var vr = new VisualRepresentation(new List<IVariant> { SceneGraphScene.Variant("0", Vector3.one, false), SceneGraphScene.Variant("1", Vector3.one), SceneGraphScene.Variant("2", Vector3.one, false) });
            Assert.Null(vr.CurrentVariant);
            Assert.True(vr.SetDefault(ShapeType.LAID));
            // Each failed Set or SetDefault below returns false and leaves "1" as the current
            // variant.
            Assert.False(vr.Set(ShapeType.LAID, ""));
            Assert.False(vr.Set(ShapeType.HANGING, "0"));
            Assert.False(vr.SetDefault(ShapeType.MANNEQUIN));
            Assert.Equal("1", vr.CurrentVariant.Id);
        }

        [Fact]
        public void MERFinderMatchesAnExhaustiveSearchAndTakesTheWholeFloorWithoutBlocks()
        {
            // A null block list leaves the whole 8 by 5 floor free.
            Assert.True(new MERFinder(new Rect(0, 0, 8, 5), null).Find(out Rect whole));
            Assert.Equal(new Rect(0, 0, 8, 5), whole);

            // A fixed seed makes the 100 random layouts the same on every run.
            var random = new System.Random(3);
            for (int t = 0; t < 100; t++)
            {
                var occupied = new bool[12, 12];
                var blocks = new List<Rect>();
                for (int k = 0; k < 4; k++)
                {
                    int x = random.Next(0, 10), y = random.Next(0, 10), w = random.Next(1, 4), h = random.Next(1, 4);
                    var block = new Rect(x, y, Math.Min(w, 12 - x), Math.Min(h, 12 - y));
                    // Overlapping blocks are dropped, so each layout has up to four disjoint
                    // blocks.
                    if (!blocks.Exists(b => b.Overlaps(block)))
                    {
                        blocks.Add(block);
                        Fill(occupied, block);
                    }
                }
                new MERFinder(new Rect(0, 0, 12, 12), blocks).Find(out Rect found);
                // Only areas are compared, because several rectangles of the same size can tie; 3
                // is the decimal precision.
                Assert.Equal(LargestEmptyArea(occupied), found.width * found.height, 3);
            }
        }

        private static void Fill(bool[,] cells, Rect r)
        {
            // Marks each grid cell that r covers; the rectangles here have integer corners.
            for (int i = (int)r.xMin; i < r.xMax; i++) for (int j = (int)r.yMin; j < r.yMax; j++) cells[i, j] = true;
        }

        /// <summary>
        /// Brute force: for each starting cell (x0, y0), grow columns to the right while row y0 is
        /// free, and cap the height at the shortest free run seen so far. For example, runs of 3
        /// and then 2 give areas 1×3=3 and 2×2=4.
        /// </summary>
        private static int LargestEmptyArea(bool[,] cells)
        {
            int best = 0;
            for (int x0 = 0; x0 < 12; x0++) for (int y0 = 0; y0 < 12; y0++)
            {
                int maxY = 12;
                for (int x1 = x0; x1 < 12 && !cells[x1, y0]; x1++)
                {
                    int y1 = y0;
                    while (y1 < maxY && !cells[x1, y1]) y1++;
                    // Lowering maxY keeps every column from x0 to x1 free up to maxY, so the
                    // rectangle counted has no blocked cell.
                    maxY = y1;
                    best = Math.Max(best, (x1 - x0 + 1) * (maxY - y0));
                }
            }
            return best;
        }
    }
}
