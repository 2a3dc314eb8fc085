/*
 * Checks the commands that change scene structure and state through undo and redo. Covered are
 * delete with or without children, clone of the selection, group and ungroup, hide and unhide, and
 * lock and unlock. Each test builds its items with SceneItems.Add and selects them through the
 * manipulations manager before issuing the command.
 */
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class SceneEditCommandTests
    {
        [Fact]
        public void DeleteWithAndWithoutChildrenIsUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item parent = Add("parent", Vector3.zero);
            Item child = Add("child", Vector3.up, parent);

            Manipulations.Select(parent);
            // With true, deleting the parent also marks the child deleted.
            DoUndoRedo<DeleteCommand>(() => Assert.True(parent.IsDeleted && child.IsDeleted),
                                      () => Assert.False(parent.IsDeleted || child.IsDeleted), true);
            // This Undo restores the parent, so the second delete starts from the same tree.
            History.Undo();

            Manipulations.Select(parent);
            // With false, only the parent is deleted and the child moves up to the parent's former
            // parent. Undo must put the child back under parent.
            DoUndoRedo<DeleteCommand>(() => Assert.True(parent.IsDeleted && !child.IsDeleted && child.Parent == parent.Parent),
                                      () => Assert.True(!parent.IsDeleted && child.Parent == parent), false);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void CloneSelectionIsUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item item = Add("item", Vector3.zero);
            Manipulations.Select(item);

            Assert.True(Manipulations.CloneSelection());
            Node clone = Manipulations.SelectedNodes[0];
            // The clone must be a distinct Item with a new id, placed under the same parent as the
            // original.
            Assert.True(clone != item && clone is Item && clone.m_id != item.m_id && clone.Parent == item.Parent);
            History.Undo();
            Assert.True(clone.IsDeleted);
            // Undoing the clone gives the selection back to the original item, and Redo selects
            // the clone again.
            Assert.Equal(new Node[] { item }, Manipulations.SelectedNodes);
            History.Redo();
            Assert.False(clone.IsDeleted);
            Assert.Equal(new[] { clone }, Manipulations.SelectedNodes);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void GroupAndUngroupAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Item b = Add("b", Vector3.right * 2);
            Manipulations.Select(a);
            Manipulations.AddToSelection(b);

            // Both items are selected before grouping. The group then makes selecting b alone
            // select both, in the order a, b.
            DoUndoRedo<GroupCommand>(() => Assert.True(a.IsInGroup && b.IsInGroup), () => Assert.False(a.IsInGroup || b.IsInGroup));
            Manipulations.Select(b);
            Assert.Equal(new Node[] { a, b }, Manipulations.SelectedNodes);

            // Ungroup acts on that two-item selection.
            DoUndoRedo<UngroupCommand>(() => Assert.False(a.IsInGroup || b.IsInGroup), () => Assert.True(a.IsInGroup && b.IsInGroup));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void HideSelectionHideOthersAndUnhideAllAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Item b = Add("b", Vector3.right * 2);

            Manipulations.Select(a);
            DoUndoRedo<HideSelectionCommand>(() => Assert.False(a.IsVisible), () => Assert.True(a.IsVisible));
            DoUndoRedo<UnhideAllCommand>(() => Assert.True(a.IsVisible), () => Assert.False(a.IsVisible));

            Manipulations.Select(a);
            // The undone check of HideOthers only requires b to be visible again, since a was
            // never hidden.
            DoUndoRedo<HideOthersCommand>(() => Assert.True(a.IsVisible && !b.IsVisible), () => Assert.True(b.IsVisible));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LockAndUnlockAllAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Manipulations.Select(a);

            DoUndoRedo<LockCommand>(() => Assert.True(a.Model.IsLocked), () => Assert.False(a.Model.IsLocked));
            // Locking also empties the selection, so UnlockAllCommand is issued with nothing
            // selected.
            Assert.Empty(Manipulations.SelectedNodes);
            DoUndoRedo<UnlockAllCommand>(() => Assert.False(a.Model.IsLocked), () => Assert.True(a.Model.IsLocked));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
