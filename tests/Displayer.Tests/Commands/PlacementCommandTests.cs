/*
 * Checks two placement commands with undo and redo. DropAtCommand moves an item onto another node
 * at a point, reparenting and orienting it. SetNextVariantCommand moves a node's visual
 * representation to another variant. The variant check is run on node 7 of the loaded scene and on
 * an item given two variants in code.
 */
using System.Collections.Generic;
using Displayer.Tests.SceneGraph;
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class PlacementCommandTests
    {
        [Fact]
        public void DropAtASurfaceIsUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item item = Add("item", Vector3.zero);
            Item wall = Add("wall", new Vector3(5, 0, 0));
            Node root = item.Parent;
            Manipulations.Select(item);

            // The item is dropped on wall at (5.5, 0, 0) with directions right and forward. After
            // the drop its up axis must equal world right and its right axis world forward. Undo
            // must restore the root parent, the origin and the upright orientation.
            DoUndoRedo<DropAtCommand>(() =>
            {
                Assert.Same(wall, item.Parent);
                // The rotation adds float error, so positions and axes are compared within 1e-4
                // instead of exactly.
                Assert.True((item.Transform.position - new Vector3(5.5f, 0, 0)).magnitude < 1e-4f);
                Assert.True((item.Transform.up - Vector3.right).magnitude < 1e-4f && (item.Transform.right - Vector3.forward).magnitude < 1e-4f);
            }, () =>
            {
                Assert.Same(root, item.Parent);
                Assert.Equal(Vector3.zero, item.Transform.position);
                Assert.Equal(Vector3.up, item.Transform.up);
            }, (Node)wall, new Vector3(5.5f, 0, 0), Vector3.right, Vector3.forward, (Node)item, DropSnapType.Default);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void NextVariantIsUndoneAndRedone()
        {
            using var session = OpenEditable();
            // The done check requires node 7's current variant id to change, so node 7 must offer
            // more than one variant.
            Node multiVariant = SceneManager.GetInstance().GetNode(7);
            string first = multiVariant.VisualRepresentation.CurrentVariant.Id;

            DoUndoRedo<SetNextVariantCommand>(() => Assert.NotEqual(first, multiVariant.VisualRepresentation.CurrentVariant.Id),
                                              () => Assert.Equal(first, multiVariant.VisualRepresentation.CurrentVariant.Id),
                                              new List<Node> { multiVariant });

            Item plain = Add("plain", new Vector3(3, 0, 0));
            // Gives the plain item two variants, "0" and "1", and sets its default with
            // ShapeType.LAID. The checks then expect next variant to move from "0" to "1", and
            // undo to return to "0".
            SceneGraphScene.Representation(plain, new List<IVariant> { SceneGraphScene.Variant("0", Vector3.one), SceneGraphScene.Variant("1", 2 * Vector3.one, false) })
                           .SetDefault(ShapeType.LAID);
            DoUndoRedo<SetNextVariantCommand>(() => Assert.Equal("1", plain.VisualRepresentation.CurrentVariant.Id),
                                              () => Assert.Equal("0", plain.VisualRepresentation.CurrentVariant.Id),
                                              new List<Node> { plain });
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
