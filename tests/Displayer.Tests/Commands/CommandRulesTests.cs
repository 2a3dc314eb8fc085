/*
 * Checks rules that the command history applies to every command, not to one kind. Scene-altering
 * commands are refused while BlockCommandsAlteringScene is set. A new command discards the redo
 * branch. IsSceneAltered is raised by commands that change the scene and cleared by a save.
 */
using Displayer.Tests.Display;
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class CommandRulesTests
    {
        [Fact]
        public void CommandsAlteringTheSceneAreRefusedWhileBlocked()
        {
            using var session = OpenEditable();
            Item item = Add("item", Vector3.zero);
            Assert.True(History.SetCommand<SelectCommand>(item));
            Assert.True(History.SetCommand<HideSelectionCommand>());

            // Once the block is set, the Undo of the hide leaves the item hidden and
            // UnhideAllCommand returns false. SelectCommand is still accepted, so selecting does
            // not count as altering the scene.
            History.BlockCommandsAlteringScene = true;
            History.Undo();
            Assert.False(item.IsVisible);
            Assert.False(History.SetCommand<UnhideAllCommand>());
            Assert.False(item.IsVisible);
            Assert.True(History.SetCommand<SelectCommand>(Node.Nothing));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ANewCommandDiscardsTheRedoBranch()
        {
            using var session = OpenEditable();
            Item item = Add("item", Vector3.zero);
            Manipulations.Select(item);
            Assert.True(Manipulations.CloneSelection());
            Node clone = Manipulations.SelectedNodes[0];
            History.Undo();

            // A command issued after an Undo empties the redo stack. After one engine step the
            // undone clone compares equal to null, Unity's test for a destroyed object, and Redo
            // then repeats the hide instead.
            Assert.True(History.SetCommand<HideSelectionCommand>());
            Assert.Empty(History.GetRedoStack());
            EngineLoop.Step();
            Assert.True(clone == null);
            History.Redo();
            Assert.False(item.IsVisible);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void SceneIsAlteredByCommandsUntilSaved()
        {
            using var session = OpenEditable();
            Item item = Add("item", Vector3.zero);
            Assert.False(History.IsSceneAltered);
            // Selecting leaves the scene unaltered, while locking marks it altered.
            Assert.True(History.SetCommand<SelectCommand>(item));
            Assert.False(History.IsSceneAltered);

            Assert.True(History.SetCommand<LockCommand>());
            Assert.True(History.IsSceneAltered);
            SceneManager.GetInstance().Save();
            // The save completes over later frames, so frames are pumped until the altered flag
            // clears. Undoing after the save then marks the scene as altered again.
            DisplaySession.RunUntil(() => !History.IsSceneAltered);
            History.Undo();
            Assert.True(History.IsSceneAltered);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
