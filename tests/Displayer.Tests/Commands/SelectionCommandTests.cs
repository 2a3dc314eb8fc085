/*
 * Checks selection commands with undo and redo, then drives mouse and key input through the
 * session host. Covered are moving an item by drag, alt-dragging while scene changes are blocked,
 * and clicking on a hidden item. Items are located on screen by projecting the centre of their
 * hierarchy bounds.
 */
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;
using static Displayer.Tests.UI.UIActionsTests;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class SelectionCommandTests
    {
        [Fact]
        public void SelectAndAddToSelectionAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Item b = Add("b", Vector3.right * 2);

            // Undoing the first selection must leave nothing selected, and undoing AddToSelection
            // must leave only a.
            DoUndoRedo<SelectCommand>(() => Assert.Equal(new Node[] { a }, Manipulations.SelectedNodes),
                                      () => Assert.Empty(Manipulations.SelectedNodes), a);
            DoUndoRedo<AddToSelectionCommand>(() => Assert.Equal(new Node[] { a, b }, Manipulations.SelectedNodes),
                                              () => Assert.Equal(new Node[] { a }, Manipulations.SelectedNodes), b);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Projects the centre of the node's hierarchy bounds, children included, to screen
        /// coordinates.
        /// </summary>
        private static Vector3 ScreenPointOf(Node node) => Camera.main.WorldToScreenPoint(node.HierarchyAABB.Center);

        [Fact]
        public void ItemMovedWithTheMouseIsDroppedWhereReleasedAndStaysInTheTree()
        {
            using var session = OpenEditable();
            Item item = ItemWithId(8);
            Node shelf = item.Parent;
            Vector3 p = ScreenPointOf(item);

            // The M key is pressed, then a click selects the item before the drag starts.
            session.Host.Do("key M");
            session.Host.Do($"mouse {p.x} {p.y} click");
            session.Host.Do($"mouse {p.x} {p.y} down");
            session.Host.Do($"mouse {p.x + 10} {p.y}");
            session.Host.Do($"mouse {p.x + 60} {p.y}");
            // One frame is run before the release so the last move is processed while the button
            // is still down.
            session.Host.Do("frames 1");
            session.Host.Do($"mouse {p.x + 60} {p.y} up");
            Assert.Same(shelf, item.Parent);
            Assert.Contains(item, shelf.Children);
            // Precision 0 means the projected x must round to the release x, p.x + 60, while the
            // item stays a child of its shelf.
            Assert.Equal(p.x + 60, Camera.main.WorldToScreenPoint(item.Transform.position).x, 0);
        }

        [Fact]
        public void AltDragThatCannotCloneIsNotRetriedEveryFrame()
        {
            using var session = OpenEditable();
            Item item = ItemWithId(8);
            Node shelf = item.Parent;
            int childCount = shelf.Children.Count;
            Vector3 p = ScreenPointOf(item);

            session.Host.Do("key M");
            session.Host.Do($"mouse {p.x} {p.y} click");
            // The block is set so that any clone the Alt drag tries to make is refused.
            History.BlockCommandsAlteringScene = true;
            Input.SetKey(KeyCode.LeftAlt, true);
            session.Host.Do($"mouse {p.x} {p.y} down");
            session.Host.Do($"mouse {p.x + 10} {p.y}");
            session.Host.Do($"mouse {p.x + 30} {p.y}");
            session.Host.Do($"mouse {p.x + 60} {p.y}");
            session.Host.Do($"mouse {p.x + 60} {p.y} up");
            Input.SetKey(KeyCode.LeftAlt, false);
            // Several moves happen during the drag, yet the shelf may gain at most one child, so a
            // refused clone must not be retried on each move.
            Assert.InRange(shelf.Children.Count, childCount, childCount + 1);
        }

        [Fact]
        public void HiddenItemIsNotPickedByTheMouse()
        {
            using var session = OpenEditable();
            Item item = ItemWithId(7);
            Vector3 p = ScreenPointOf(item);

            // The first click selects the item and H hides it. A second click on the same spot
            // must not select it again.
            session.Host.Do($"mouse {p.x} {p.y} click");
            session.Host.Do("key H");
            session.Host.Do($"mouse {p.x} {p.y} click");
            Assert.False(item.IsVisible);
            Assert.DoesNotContain(item, Manipulations.SelectedNodes);
        }
    }
}
