using System;
using System.Linq;
using LORREDOR.UI.Interface;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Display
{
    /// <summary>
    /// The display program started by the Player's host as the web page starts it.
    /// </summary>
    [Collection("Engine")]
    public class DisplayStartTests
    {
        private static string[] Notifications()
        {
            return ((NotificationController)NotificationFactory.NotificationController).Notifications.Select(n => n.Text).ToArray();
        }

        [Fact]
        public void StartStopsAtTheUpdateCheckWhenTheVersionFileCannotBeHad()
        {
            // The start never enables the UI here, so the test does not wait for it. Five frames
            // give time for the notification.
            using var session = DisplaySession.Open(versionFile: null, waitForUI: false);
            session.Host.Do("frames 5");

            Assert.Contains(Notifications(), text => text.Contains("version file"));
            // A null SceneManager shows that no scene was ever made.
            Assert.Null(SceneManager.GetInstance());
        }

        [Fact]
        public void UpdateRequiredNowStopsTheStartWithItsDownloadNotification()
        {
            // The latest version is above the current one and the required date has passed, so the
            // update is required now.
            using var session = DisplaySession.Open(versionFile: "{\"latestVersion\":\"999.0.0\",\"updateRequiredDate\":\"2000-01-01\"}", waitForUI: false);
            session.Host.Do("frames 5");

            Assert.Contains(Notifications(), text => text.Contains("new version"));
            Assert.Null(SceneManager.GetInstance());
        }

        [Fact]
        public void WrongSessionStringIsRefusedWithItsNotification()
        {
            // A guideline id and an item id together are refused.
            using var session = DisplaySession.Open(elementParameter: "GuidelineId=gl-3d-1|_|ItemId=composite-1", waitForUI: false);
            session.Host.Do("frames 5");

            Assert.Contains(Notifications(), text => text.Contains("Incorrect application parameters"));
            Assert.Null(SceneManager.GetInstance());
        }

        [Fact]
        public void GuidelineIsOpenedReadWriteOrReadOnly()
        {
            using (var session = DisplaySession.Open())
            {
                Assert.True(SceneManager.GetInstance().LoadedItemFullCount > 0);
                Assert.True(GuidelineManager.GetInstance().ReadAndWriteAccess);
                Assert.Equal(AccessMode.READ_AND_WRITE, UIMainController.Instance.applicationRights.Value.accessMode);
                Assert.False(CommandManager.GetInstance().BlockCommandsAlteringScene);
            }
            // The read-only parameter must both take away write access and block scene-altering
            // commands.
            using (DisplaySession.Open(extraParameters: "|_|ReadOnly=true"))
            {
                Assert.False(GuidelineManager.GetInstance().ReadAndWriteAccess);
                Assert.True(CommandManager.GetInstance().BlockCommandsAlteringScene);
            }
        }

        [Fact]
        public void CompositeIsOpened()
        {
            using var session = DisplaySession.Open("ItemId=composite-1");

            Assert.True(SceneManager.GetInstance().LoadedItemFullCount > 0);
            // A composite opens outside the guideline context.
            Assert.False(UIMainController.Instance.applicationRights.Value.guidelineContext);
        }

        [Fact]
        public void EditMadeThroughTheHostsInputIsSaved()
        {
            using var session = DisplaySession.Open();
            string sourcePath = System.IO.Path.Combine(session.Server.WorkFolder, "privates/guidelines/gl-3d-1/files/source");
            string before = System.IO.File.ReadAllText(sourcePath);
            // An item directly under the root that is visible can be clicked and hidden.
            Item item = UnityEngine.Object.FindObjectsOfType<Item>().First(i => i.Parent == SceneManager.GetInstance().GetRootNode() && i.IsVisible);
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(item.HierarchyAABB.Center);

            session.Host.Do("key V");
            session.Host.Do($"mouse {screenPoint.x} {screenPoint.y} click");
            Assert.Contains(item, ManipulationsManager.GetInstance().SelectedNodes);
            session.Host.Do("key H");
            Assert.False(item.IsVisible);
            // Hiding an item counts as a change, and Save later clears that mark.
            Assert.True(GuidelineManager.GetInstance().HasChanged());

            UIMainController.Instance.TriggerAction(ActionName.Save);
            // Saving completes over later frames, so the test waits until nothing is left to save
            // before reading the file.
            DisplaySession.RunUntil(() => !GuidelineManager.GetInstance().HasChanged());
            Assert.NotEqual(before, System.IO.File.ReadAllText(sourcePath));
        }

        [Fact]
        public void ExcelExportIsWrittenWithItsFileName()
        {
            using var session = DisplaySession.Open();

            UIMainController.Instance.TriggerAction(ActionName.ExportXLSX);

            DisplaySession.RunUntil(() => System.IO.Directory.GetFiles(Application.persistentDataPath, "*.xlsx").Length > 0);
            Assert.Contains(Notifications(), text => text.Contains("export"));
        }

        [Fact]
        public void SessionExpiresWithItsNotification()
        {
            // The token expired a second before the start, so expiry is detected within 10 frames.
            using var session = DisplaySession.Open(tokenLifetime: TimeSpan.FromSeconds(-1), waitForUI: false);

            DisplaySession.RunUntil(() => GuidelineManager.GetInstance().IsSessionExpired, 10);
            Assert.Contains(Notifications(), text => text.Contains("expired"));
        }

        [Fact]
        public void AutoSaveModeSavesAndQuits()
        {
            // In auto-save mode, the display stores the source data and quits with exit code 0
            // without the UI.
            using var session = DisplaySession.Open(extraParameters: "|_|autoSaveSourceV5=true", waitForUI: false);

            DisplaySession.RunUntil(() => Application.HasQuit);
            Assert.Equal(0, Application.ExitCode);
            Assert.True(session.IsStored("privates/guidelines/gl-3d-1/files/source.guidelineData"));
        }
    }
}
