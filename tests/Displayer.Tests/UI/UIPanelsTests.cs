/*
 * Integration tests that drive a loaded session through the UI manager's library handlers, the
 * save-before-quit popup, export notifications, input-mode stacking and key-combo parsing. Most
 * tests open a session with OpenLoaded, act through singleton managers and advance frames with
 * session.Host.Do. They then check the type of the last command on the undo stack, the active
 * input mode, notifications or Application.OpenedUrls. The "Engine" collection keeps xUnit from
 * running them in parallel with other tests in that collection.
 */
using System.Linq;
using Displayer.Tests.Display;
using LORREDOR.CustomInput;
using LORREDOR.UI.Interface;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using static Displayer.Tests.UI.UIActionsTests;

namespace Displayer.Tests.UI
{
    /// <summary>
    /// The library handlers, popups, notifications and input modes of the user interface.
    /// </summary>
    [Collection("Engine")]
    public class UIPanelsTests
    {
        /// <summary>
        /// Builds a JSON object holding only id and type, such as {"id":"item-2","type":"product"},
        /// and deserializes it into T. The values are concatenated without escaping, so they must
        /// not contain quotes.
        /// </summary>
        private static T Element<T>(string id, string type) => JsonConvert.DeserializeObject<T>("{\"id\":\"" + id + "\",\"type\":\"" + type + "\"}");

        /// <summary>
        /// Names the type of the newest undo-stack command. LINQ Last throws if the stack is empty.
        /// </summary>
        private static string LastCommand() => CommandManager.GetInstance().GetUndoStack().Last().GetType().Name;

        /// <summary>
        /// Projects the node's world position to screen pixels so a mouse click can land on it; the
        /// Vector2 conversion drops depth.
        /// </summary>
        private static Vector2 ScreenPointOf(Node node) => Camera.main.WorldToScreenPoint(node.transform.position);

        [Fact]
        public void LibraryHandlersCreateImportAndReplaceItemsAndOpenTheItemSheet()
        {
            using var session = OpenLoaded();
            var uiManager = GuidelineUIManager.GetInstance();
            // Computed once and reused as the drop point for every later click.
            Vector2 shelf = ScreenPointOf(ItemWithId(6));

            uiManager.LibraryItemHandler(Element<CatalogItem>("item-2", "product"));
            // Escape during placement must return to the default mode with snap-collider picking
            // switched off.
            session.Host.Do("key Escape");
            Assert.Equal("default", InputController.Main.GetActiveInputModeName());
            Assert.False(ManipulationsManager.GetInstance().EnableSnapColliderPicking);

            uiManager.LibraryItemHandler(Element<CatalogItem>("item-2", "product"));
            // Two frames pass before the click is sent.
            session.Host.Do("frames 2");
            session.Host.Do("mouse " + shelf.x + " " + shelf.y + " click");
            Assert.Equal("CreateItemCommand", LastCommand());
            Assert.Equal("default", InputController.Main.GetActiveInputModeName());
            // After creation, the placement dummy must be detached from any parent.
            Assert.Null(GameObject.Find("item_creator_dummy").transform.parent);

            System.Collections.Generic.List<IGuideline> guidelines = null;
            // The folder query answers through a callback, so RunUntil pumps until the list
            // arrives.
            ServicesManager.GetInstance().GetUserGuidelinesInFolder("personal-1", (list, _) => guidelines = list);
            DisplaySession.RunUntil(() => guidelines != null);
            // Each guideline is dropped on the same shelf point; 2D and 3D guidelines record
            // different import commands.
            foreach (var (id, command) in new[] { ("gl-2d-1", "Import2dGuidelineCommand"), ("gl-3d-1", "Import3dGuidelineCommand") })
            {
                uiManager.LibraryGuidelineHandler(guidelines.Single(guideline => guideline.Id == id));
                session.Host.Do("frames 2");
                session.Host.Do("mouse " + shelf.x + " " + shelf.y + " click");
                Assert.Equal(command, LastCommand());
            }

            // Replacement acts on the selection, and its command is on the undo stack right after
            // the call, with no frames advanced.
            Select(ItemWithId(8));
            uiManager.ReplaceItemHandler(Element<CatalogItem>("item-1", "product"));
            Assert.Equal("ReplaceCommand", LastCommand());

            string clientBaseUrl = session.Server.Url + "/client";
            uiManager.GetItemInfoHandler("MAS-002");
            Fire(session, "OpenGuidelineDoc");
            Object.FindObjectOfType<PopupWindow>().Ok();
            // Waits for both pages, the catalog entry and the guideline document, then checks
            // their order.
            DisplaySession.RunUntil(() => Application.OpenedUrls.Count == 2);
            Assert.Equal(new[] { clientBaseUrl + "/catalog/MAS-002", clientBaseUrl + "/guidelines/gl-3d-1/document" }, Application.OpenedUrls);
        }

        [Theory]
        [InlineData("Ok")]
        [InlineData("Alt")]
        [InlineData("Cancel")]
        public void SaveBeforeQuitPopupIsAnswered(string answer)
        {
            using var session = OpenLoaded();
            Select(ItemWithId(7));
            // Pressing H with item 7 selected is expected to leave unsaved changes, so quitting
            // raises the three-button prompt.
            session.Host.Do("key H");

            Application.Quit();
            session.Host.Do("frames 1");
            var popup = Object.FindObjectOfType<PopupWindow>();
            Assert.Equal(PopupContext.Mode.OkCancelAlt, popup.Context.mode);
            // Calls the popup method named by the theory data through reflection.
            typeof(PopupWindow).GetMethod(answer).Invoke(popup, null);
            // The shorter limit for Cancel bounds a wait that should end without quitting.
            EngineLoop.RunUntil(() => Application.HasQuit, answer == "Cancel" ? 600 : 5000);

            // Ok quits and clears the changes, Alt quits and keeps them, and Cancel neither quits
            // nor saves.
            Assert.Equal(answer != "Cancel", Application.HasQuit);
            Assert.Equal(answer != "Ok", GuidelineManager.GetInstance().HasChanged());
        }

        [Fact]
        public void ExportNotificationsAreShownThenClosed()
        {
            using var session = OpenLoaded();
            // Cast to the concrete controller to read its Notifications list.
            var notifications = (NotificationController)NotificationFactory.NotificationController;

            UIMainController.Instance.TriggerAction(ActionName.ExportXLSX);
            Assert.IsType<NotificationManagerLoading>(notifications.Notifications.Last());
            DisplaySession.RunUntil(() => notifications.Notifications.Any(n => n.Skin == NotificationSkin.Download), 600);
            // Once the download notification appears, the loading one must already be gone.
            Assert.DoesNotContain(notifications.Notifications, n => n is NotificationManagerLoading);

            // After 400 frames every notification must have closed by itself.
            session.Host.Do("frames 400");
            Assert.Empty(notifications.Notifications);
        }

        [Fact]
        public void PngExportPopupSendsTheJobAndOpensItsFile()
        {
            using var session = OpenLoaded();
            var notifications = (NotificationController)NotificationFactory.NotificationController;

            Fire(session, "ExportPNG");
            var popup = Object.FindObjectOfType<PopupWindow>();
            Assert.Equal(PopupSkin.PNGExport, popup.Skin);
            popup.Ok();
            DisplaySession.RunUntil(() => notifications.Notifications.Any(n => n.Skin == NotificationSkin.Download));
            // Single asserts that exactly one URL was opened.
            Assert.StartsWith(session.Server.Url + "/files/exports/job-", Application.OpenedUrls.Single());
        }

        [Fact]
        public void InputModesArePushedAndPopped()
        {
            new Player.Host();
            var controller = new GameObject("InputController").AddComponent<InputController>();
            var listener = new InputEventListener(controller, "cameraNav");

            // Pushing saves the current mode, so the pop below restores "default".
            controller.PushActiveInputMode();
            controller.SetActiveInputMode("cameraNav");
            Assert.True(controller.IsInputModeActive("cameraNav"));
            EngineLoop.Step();
            Input.SetKey(KeyCode.P, true);
            Assert.True(listener.GetInputEvent("panCameraMode"));
            Input.SetKey(KeyCode.P, false);

            controller.PopActiveInputMode();
            Assert.Equal("default", controller.GetActiveInputModeName());
            // Resets the engine loop so later tests in the collection start clean.
            EngineLoop.Reset();
        }

        [Fact]
        public void KeyComboChainsAreParsedAndInvalidOnesRefused()
        {
            // Combos are comma-separated and keys within a combo are joined by '+'. ToString
            // reproduces the input text.
            KeyComboChain chain = KeyComboChain.Parse("LeftControl+K, LeftControl+C");
            Assert.Equal("LeftControl+K, LeftControl+C", chain.ToString());
            Assert.Equal(new[] { KeyCode.LeftControl, KeyCode.K }, chain.keyCombos[0].keys);

            // An unknown key name, an empty key after '+' and bare digits each parse to null
            // instead of throwing.
            Assert.Null(KeyComboChain.Parse("LeftControl+Nope"));
            Assert.Null(KeyComboChain.Parse("LeftControl+"));
            Assert.Null(KeyComboChain.Parse("42"));
        }
    }
}
