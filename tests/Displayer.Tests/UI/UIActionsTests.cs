/*
 * Drives the scene edition mode of a loaded display session through the same entry points a user
 * has: host key lines, toolbar actions and toggles, and the edit-mode radio button. After each
 * input, a test reads the state that results, such as the type of the last command on
 * CommandManager's undo stack, a manager's flag, the main camera's direction or the manipulation
 * mode. Helpers open the session, find items by id and build selections. The tests rely on items 7
 * and 8 being present in the loaded display.
 */
using System;
using System.Linq;
using Displayer.Tests.Display;
using LORREDOR.UI.Interface;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.UI
{
    /// <summary>
    /// The toolbar actions and shortcuts that the scene edition mode binds, fired as the user does.
    /// </summary>
    [Collection("Engine")]
    public class UIActionsTests
    {
        /// <summary>
        /// Waits until scene-altering commands are no longer blocked, so that inputs fired
        /// afterwards are not turned away while loading.
        /// </summary>
        internal static DisplaySession OpenLoaded()
        {
            var session = DisplaySession.Open();
            DisplaySession.RunUntil(() => !CommandManager.GetInstance().BlockCommandsAlteringScene);
            return session;
        }

        /// <summary>
        /// First throws when no item has the id.
        /// </summary>
        internal static Item ItemWithId(int id) => UnityEngine.Object.FindObjectsOfType<Item>().First(item => item.m_id == id);

        internal static void Select(params Node[] nodes)
        {
            // The first node replaces the selection and the rest are added to it; an empty array
            // throws here.
            ManipulationsManager.GetInstance().Select(nodes[0]);
            foreach (Node node in nodes.Skip(1))
            {
                ManipulationsManager.GetInstance().AddToSelection(node);
            }
        }

        /// <summary>A host line ("key H") or an action fired as its button does.</summary>
        internal static void Fire(DisplaySession session, string input)
        {
            if (input.StartsWith("key "))
            {
                // Key lines go to the host unchanged, and the host handles their frames.
                session.Host.Do(input);
            }
            else if (input.StartsWith("toggle "))
            {
                // Substring(7) removes "toggle ", so "toggle ShowGrid" gives ShowGrid.
                UIMainController.Instance.TriggerToggle(Enum.Parse<ToggleName>(input.Substring(7)));
                // One frame lets the toggle or action take effect before state is read.
                session.Host.Do("frames 1");
            }
            else
            {
                // TriggerAction must return true, and a failure names the input.
                Assert.True(UIMainController.Instance.TriggerAction(Enum.Parse<ActionName>(input)), input);
                session.Host.Do("frames 1");
            }
        }

        /// <summary>
        /// The type name of the newest command; Last throws when the undo stack is empty.
        /// </summary>
        private static string LastCommand() => CommandManager.GetInstance().GetUndoStack().Last().GetType().Name;

        [Fact]
        public void EditActionsAndShortcutsReachTheirCommands()
        {
            using var session = OpenLoaded();
            (string input, int[] selection, string command)[] table =
            {
                ("key LeftControl+G", new[] { 7, 8 }, "GroupCommand"),
                ("UnGroup", null, "UngroupCommand"),
                ("key H", new[] { 7 }, "HideSelectionCommand"),
                ("UnhideAll", null, "UnhideAllCommand"),
                ("key LeftShift+H", new[] { 7 }, "HideOthersCommand"),
                ("key LeftAlt+H", null, "UnhideAllCommand"),
                ("HideSelected", new[] { 8 }, "HideSelectionCommand"),
                ("HideUnselected", new[] { 7 }, "HideOthersCommand"),
                ("key L", new[] { 7 }, "LockCommand"),
                ("key LeftAlt+L", null, "UnlockAllCommand"),
                ("Freeze", new[] { 8 }, "LockCommand"),
                ("UnfreezeAll", null, "UnlockAllCommand"),
                ("Group", new[] { 7, 8 }, "GroupCommand"),
                ("key LeftControl+U", null, "UngroupCommand"),
                ("key LeftControl+R", new[] { 7 }, "RotateAxisCommand"),
                ("RotateAxis", new[] { 7 }, "RotateAxisCommand"),
                ("key LeftShift+Alpha8", new[] { 7 }, "StarifySelectionCommand"),
                ("key Tab", new[] { 7 }, "SetNextVariantCommand"),
                ("Delete", new[] { 8 }, "DeleteCommand"),
            };
            // Rows run in order and build on one another; for example, "UnGroup" undoes the group
            // that the row before it made.
            foreach (var (input, selection, command) in table)
            {
                // A null selection keeps whatever the previous row left selected.
                if (selection != null)
                {
                    Select(selection.Select(ItemWithId).ToArray());
                }
                Fire(session, input);
                // Commands are compared by type name, so the message can show the one that was
                // actually run.
                Assert.True(command == LastCommand(), input + " gave " + LastCommand());
            }

            int done = CommandManager.GetInstance().GetUndoStack().Count;
            Fire(session, "Undo");
            // Undo removes one entry; the last row deleted item 8, so item 8 comes back.
            Assert.Equal(done - 1, CommandManager.GetInstance().GetUndoStack().Count);
            Assert.False(ItemWithId(8).IsDeleted);
            Fire(session, "Redo");
            // Redo puts the delete back on top of the stack.
            Assert.Equal("DeleteCommand", LastCommand());
            Assert.Empty(EngineLoop.Exceptions);
        }
    
        [Fact]
        public void TogglesSwitchTheirManagers()
        {
            using var session = OpenLoaded();
            (string input, Func<bool> state)[] table =
            {
                ("key G", () => GraphicsManager.GetInstance().ShowGrid),
                ("toggle ShowGrid", () => GraphicsManager.GetInstance().ShowGrid),
                ("key B", () => GraphicsManager.GetInstance().ShowBackground),
                ("key LeftShift+U", () => HUDRuler.ShowRulers),
                ("toggle ShowRulers", () => HUDRuler.ShowRulers),
                ("key LeftShift+N", () => HUDNoteV2Manager.Instance.ShowNotes),
                ("toggle ShowAnnotations", () => HUDNoteV2Manager.Instance.ShowNotes),
                ("key X", () => SnapManager.GetInstance().IsSnapEnabled),
                ("toggle Snap", () => SnapManager.GetInstance().IsSnapEnabled),
                ("key C", () => UIMainController.Instance.GetToggleState(ToggleName.ShowCamera)),
            };
            // Each row only has to flip its state, whatever the start, so rows for the same flag
            // in a row simply switch it back.
            foreach (var (input, state) in table)
            {
                bool before = state();
                Fire(session, input);
                Assert.True(before != state(), input);
            }
            // Starify acts on the selection, so an item is selected first.
            Select(ItemWithId(7));
            Fire(session, "toggle Starify");
            Assert.Equal("StarifySelectionCommand", LastCommand());
        }

        [Fact]
        public void ViewPresetsTurnTheCamera()
        {
            using var session = OpenLoaded();
            (string input, Vector3 forward)[] table =
            {
                ("key Keypad5+Keypad8", Vector3.down),
                ("key Keypad5", Vector3.forward),
                ("key Keypad5+Keypad2", Vector3.back),
                ("key Keypad5+Keypad4", Vector3.right),
                ("key Keypad5+Keypad6", Vector3.left),
                ("ViewTop", Vector3.down),
                ("ViewFront", Vector3.forward),
                ("ViewBack", Vector3.back),
                ("ViewLeft", Vector3.right),
                ("ViewRight", Vector3.left),
            };
            foreach (var (input, forward) in table)
            {
                // Keypad5+Keypad8 and ViewTop give a view from above, so the camera looks down.
                Fire(session, input);
                // 120 frames give the camera time to finish turning before it is measured.
                session.Host.Do("frames 120");
                Vector3 actual = CameraController.Main.transform.forward;
                // A dot product above 0.9 allows about 25 degrees off the expected axis.
                Assert.True(Vector3.Dot(actual, forward) > 0.9f, input + " looks along " + actual);
            }
            Fire(session, "key Keypad0");
            session.Host.Do("frames 120");
            // The resulting view looks downward, with a y below -0.1.
            Assert.True(CameraController.Main.transform.forward.y < -0.1f);
        }

        [Fact]
        public void ManipulationToolsAndCameraModesAreSelectedByKeysAndButtons()
        {
            using var session = OpenLoaded();
            (string input, ManipMode mode)[] tools =
            {
                ("key M", ManipMode.Move), ("key R", ManipMode.Rotate), ("key T", ManipMode.PushPull),
                ("key LeftShift+A", ManipMode.Align), ("key LeftShift+S", ManipMode.Spacing), ("key V", ManipMode.Select),
                ("Rotate", ManipMode.Rotate), ("AddRuler", ManipMode.Ruler), ("AddAnnotation", ManipMode.Note), ("SelectTool", ManipMode.Select),
            };
            foreach (var (input, mode) in tools)
            {
                FireEditMode(session, input);
                Assert.True(mode == ManipulationsManager.GetInstance().ManipMode, input);
            }

            // The cast throws if the main camera is not a GuidelineCameraController.
            var camera = (GuidelineCameraController)CameraController.Main;
            (string input, Func<bool> enabled)[] cameraModes =
            {
                ("key P", () => camera.PanCameraEnabled), ("key O", () => camera.OrbitCameraEnabled),
                ("key Z", () => camera.ZoomCameraEnabled), ("key LeftShift+W", () => camera.WalkCameraEnabled),
                ("Pan", () => camera.PanCameraEnabled), ("Orbit", () => camera.OrbitCameraEnabled),
                ("Zoom", () => camera.ZoomCameraEnabled), ("Walk", () => camera.WalkCameraEnabled),
            };
            foreach (var (input, enabled) in cameraModes)
            {
                FireEditMode(session, input);
                Assert.True(enabled(), input);
            }
        }

        /// <summary>A host line or a radio button of the toolbar.</summary>
        private static void FireEditMode(DisplaySession session, string input)
        {
            if (input.StartsWith("key "))
            {
                session.Host.Do(input);
                return;
            }
            // SetValueAndForceEvents raises the change events even when the mode already has that
            // value.
            UIMainController.Instance.editMode.SetValueAndForceEvents(Enum.Parse<EditMode>(input));
            session.Host.Do("frames 1");
        }

        [Fact]
        public void BuildCompositeSaveAndSnapshotReachTheBackendAndDisk()
        {
            using var session = OpenLoaded();
            Select(ItemWithId(7), ItemWithId(8));
            // With items 7 and 8 selected, the shortcut must end in a catalog URL being opened;
            // the test waits up to 300 for it.
            Fire(session, "key LeftControl+B");
            DisplaySession.RunUntil(() => Application.OpenedUrls.Any(), 300);
            Assert.Contains("/catalog/", Application.OpenedUrls.Last());

            Fire(session, "key H");
            // Hiding an item marks the guideline as changed, so the save below has something to
            // write.
            Assert.True(GuidelineManager.GetInstance().HasChanged());
            Fire(session, "Save");
            // The save has reached the backend once the guideline no longer reports changes.
            DisplaySession.RunUntil(() => !GuidelineManager.GetInstance().HasChanged(), 600);

            Fire(session, "key F12");
            // F12 writes a snapshot file, and its path is then checked on disk.
            Assert.True(System.IO.File.Exists(DUISnapShot.Instance.LastSnapShotPath));
        }

        [Fact]
        public void BreakCompositeShortcutMakesItsPartsTopLevelItemsUntilUndone()
        {
            using var session = OpenLoaded();
            var root = SceneManager.GetInstance().GetRootNode();
            // The composite is created directly through CommandManager, and the test waits until
            // the command is done.
            var create = new LORREDOR.Displayer.Commands.CreateItemCommand("composite-2", false, null, Vector3.zero, Quaternion.identity, root, DropSnapType.Default, false);
            Assert.True(CommandManager.GetInstance().Do(create));
            DisplaySession.RunUntil(() => create.IsDone());
            var composite = UnityEngine.Object.FindObjectOfType<Composite3dItem>();
            Item[] parts = composite.Children.OfType<Item>().ToArray();
            Assert.Equal(2, parts.Length);

            Select(composite);
            Fire(session, "key LeftControl+LeftShift+B");
            Assert.Equal("BreakCompositeCommand", LastCommand());
            Assert.True(composite.IsDeleted);
            // After the break, each part sits under the root and is no longer an assembled part.
            Assert.All(parts, part => Assert.True(part.Parent == root && !part.Model.IsAssembledItemPart));

            Fire(session, "Undo");
            Assert.False(composite.IsDeleted);
            // Undo deletes nothing new: it restores the composite and puts every part back under
            // it as an assembled part.
            Assert.All(parts, part => Assert.True(part.Parent == composite && part.Model.IsAssembledItemPart));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
