/*
 * Checks the transform commands with undo and redo: align, distribute, rotate, up-axis mapping,
 * scale, put-to-scale and push-pull. The last test drags a face with the scale tool. Items are
 * unit cubes from SceneItems.Add, so their extents follow from position and AssetLocalScale. Near
 * compares vectors within a tolerance.
 */
using System.Collections.Generic;
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class TransformCommandTests
    {
        /// <summary>
        /// Passes when the difference is under 1e-4 in length, and puts both vectors in the failure
        /// message.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);

        [Fact]
        public void AlignSidesAndCentersAndDistributeSpacingAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Item b = Add("b", new Vector3(1, 1, 0));
            Item c = Add("c", new Vector3(7, 0, 0));
            // Scale 2 makes b span x 0 to 2, while a spans -0.5 to 0.5 and c spans 6.5 to 7.5.
            b.AssetLocalScale = new Vector3(2, 2, 2);
            Manipulations.Select(a);
            Manipulations.AddToSelection(b);
            Manipulations.AddToSelection(c);

            // Aligning left sides moves b's left edge to -0.5, the leftmost edge, so its centre
            // goes from x 1 to 0.5.
            DoUndoRedo<AlignCommand>(() => Near(new Vector3(0.5f, 1, 0), b.Transform.position), () => Near(new Vector3(1, 1, 0), b.Transform.position),
                                     AlignMode.ALIGN_SIDES, "left");
            History.Undo();
            DoUndoRedo<AlignCommand>(() => Near(new Vector3(3.5f, .75f, 0), b.GetCenter()), () => Near(new Vector3(1, 1, 0), b.Transform.position),
                                     AlignMode.ALIGN_CENTERS, "front");
            History.Undo();
            // The free space between a and c is 6.5 - 0.5 - 2 = 4, split into two gaps of 2. That
            // puts b's left edge at 2.5 and its x at 3.5.
            DoUndoRedo<DistributeSpaceCommand>(() => Assert.Equal(3.5f, b.Transform.position.x, 4), () => Assert.Equal(1f, b.Transform.position.x, 4), "left");
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void RotateRotateAxisScaleAndPutToScaleAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Item b = Add("b", new Vector3(2, 0, 0));
            Manipulations.Select(a);

            // A 90 degree turn about a at the origin takes b from (2, 0, 0) to (0, 0, -2) in
            // Unity's left-handed frame.
            DoUndoRedo<RotateCommand>(() => Near(new Vector3(0, 0, -2), b.Transform.position), () => Near(new Vector3(2, 0, 0), b.Transform.position),
                                      90f, (Node)a, new List<Node> { a, b });
            var loaded = (Item)SceneManager.GetInstance().GetNode(8);
            Manipulations.Select(loaded);
            // Node 8 must start with UpAxisMapping.Up and end with Backward after the command.
            DoUndoRedo<RotateAxisCommand>(() => Assert.Equal(UpAxisMapping.Backward, loaded.Model.UpAxisMapping),
                                          () => Assert.Equal(UpAxisMapping.Up, loaded.Model.UpAxisMapping));
            Manipulations.Select(a);
            DoUndoRedo<ScaleCommand>(() => Near(new Vector3(2, 1, 1), a.AssetLocalScale), () => Near(Vector3.one, a.AssetLocalScale), new Vector3(2, 1, 1));
            // Put-to-scale with 1.5 multiplies the scale (2, 1, 1) that the previous command set,
            // giving (3, 1.5, 1.5).
            DoUndoRedo<PutToScaleCommand>(() => Near(new Vector3(3, 1.5f, 1.5f), a.AssetLocalScale), () => Near(new Vector3(2, 1, 1), a.AssetLocalScale),
                                          (Node)a, 1.5f);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void PushPullOfAnItemWithNoVisiblePickableIsUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            // The cube's pickable is turned off, so the push-pull must work for an item with no
            // active pickable.
            a.AssetTransform.GetComponent<Pickable>().IsActive = false;

            DoUndoRedo<PushPullCommand>(() => Near(new Vector3(0, .5f, 0), a.Transform.position), () => Near(Vector3.zero, a.Transform.position),
                                        a.Reference, new Vector3(0, .5f, 0), Vector3.zero, new Vector3(1, 2, 1));
            // The scale (1, 2, 1) set by the push-pull is still in place after the final Redo.
            Near(new Vector3(1, 2, 1), a.AssetLocalScale);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ScaleToolDragPullsAFaceOfTheItemUndoably()
        {
            using var session = OpenEditable();
            Item item = UI.UIActionsTests.ItemWithId(8);
            Vector3 bottom = item.GetAnchor(), extents = item.GetExtents();
            Vector3 top = Camera.main.WorldToScreenPoint(item.GetCenter() + extents.y * Vector3.up);

            // The T key selects the scale tool. The drag starts on the projected top face and
            // moves up 40 pixels.
            session.Host.Do("key T");
            session.Host.Do($"mouse {top.x} {top.y} down");
            session.Host.Do($"mouse {top.x} {top.y + 40}");
            session.Host.Do($"mouse {top.x} {top.y + 40} up");
            // The drag must grow the y extent by more than 0.1, while Near on the anchor requires
            // the anchor to stay put. Undo must restore the extents.
            Assert.True(item.GetExtents().y > extents.y + 0.1f, item.GetExtents().ToString());
            Near(bottom, item.GetAnchor());
            History.Undo();
            Near(extents, item.GetExtents());
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
