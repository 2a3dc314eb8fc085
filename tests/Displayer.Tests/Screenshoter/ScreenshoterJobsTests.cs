using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Screenshoter
{
    /// <summary>
    /// The screenshoter's jobs run through the Player's host on the backend stand-in's items and guidelines.
    /// </summary>
    [Collection("Engine")]
    public class ScreenshoterJobsTests
    {
        private static string GuidelineDocumentSettings(string type) => "\"GuidelineDocumentSettings\":{\"Item\":{\"Id\":\"gl-3d-1\",\"ImageSize\":\"400,300\","
            + "\"ImagePpi\":\"150\",\"Type\":\"" + type + "\",\"Orientation\":\"Front\"}}";

        [Fact]
        public void CompositeThumbnailsAreShotOneImagePerCameraSetting()
        {
            using var run = new ScreenshoterRun();
            int exitCode = run.Run("CompositeThumbnails", "\"ThumbnailSettings\":{\"Item\":{\"Id\":\"composite-1\",\"ImageSize\":\"320,240\",\"ImagePpi\":\"72\","
                + "\"CamSettings\":[{\"FileName\":\"thumbs/front.png\"},{\"FileName\":\"thumbs/côté\"}]}}");

            Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, exitCode);
            var image = new Texture2D(2, 2);
            image.LoadImage(File.ReadAllBytes(Path.Combine(run.Folder, "thumbs", "front.png")));
            Assert.Equal((320, 240), (image.width, image.height));
            Assert.True(File.Exists(Path.Combine(run.Folder, "thumbs", "cote.png")));
        }

        [Fact]
        public void GuidelinePreviewIsShotFromTheAuthoringCamera()
        {
            using var run = new ScreenshoterRun();
            int exitCode = run.Run("GuidelineDocument", GuidelineDocumentSettings("Preview"));

            Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, exitCode);
            Assert.True(File.Exists(Path.Combine(run.Folder, "screenshots", "guidelinePreview.png")));
            Assert.Equal(new Vector3(0, 8, -25), CameraController.Main.transform.position);
        }

        /// <summary>One image per fixture (the bay), then trimmed by ImageMagick's `magick` (the stand-in of stubs/magick on the PATH).</summary>
        [Fact]
        public void GuidelineFixturesAreShotOneImageEachAndTrimmed()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.dataPath, "stubs", "magick") + Path.PathSeparator + path);
            using var run = new ScreenshoterRun();
            try
            {
                Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, run.Run("GuidelineDocument", GuidelineDocumentSettings("Fixtures")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            string image = Assert.Single(Directory.GetFiles(Path.Combine(run.Folder, "screenshots")));
            Assert.Equal("2-bayView.png", Path.GetFileName(image));
            var texture = new Texture2D(2, 2);
            bool Trimmed()
            {
                try
                {
                    return texture.LoadImage(File.ReadAllBytes(image)) && texture.width < 400;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            Assert.True(SpinWait.SpinUntil(Trimmed, 10000));
        }

        /// <summary>A served facing that is no image is replaced by the default texture, and the items are still shot.</summary>
        [Fact]
        public void FacingThatIsNoImageIsShotWithTheDefaultTexture()
        {
            using var run = new ScreenshoterRun();
            File.WriteAllText(Path.Combine(run.Server.WorkFolder, "files", "textures", "texture-1.png"), "not an image");
            int exitCode = run.Run("CompositeThumbnails", "\"ThumbnailSettings\":{\"Item\":{\"Id\":\"composite-1\",\"ImageSize\":\"320,240\",\"ImagePpi\":\"72\","
                + "\"CamSettings\":[{\"FileName\":\"front.png\"}]}}");

            Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, exitCode);
            Assert.True(File.Exists(Path.Combine(run.Folder, "front.png")));
        }

        [Theory]
        [InlineData("\"ImageSize\":\"320,240\",\"CamSettings\":[]", ScreenshoterManager.EXIT_JOB_FAILED)]
        [InlineData("\"ImageSize\":\"0,240\",\"CamSettings\":[{\"FileName\":\"front.png\"}]", ScreenshoterManager.EXIT_JOB_FAILED)]
        [InlineData(null, ScreenshoterManager.EXIT_INVALID_JOB)]
        public void InvalidJobIsRefusedWithItsResultCode(string item, int expectedCode)
        {
            using var run = new ScreenshoterRun();
            string settings = item == null ? "\"ThumbnailSettings\":{}" : "\"ThumbnailSettings\":{\"Item\":{\"Id\":\"composite-1\"," + item + "}}";

            Assert.Equal(expectedCode, run.Run("CompositeThumbnails", settings));
            Assert.Empty(Directory.GetFiles(run.Folder, "*.png", SearchOption.AllDirectories));
        }

        [Fact]
        public void WrongPasswordFailsTheJobAtTheLogIn()
        {
            using var run = new ScreenshoterRun();
            int exitCode = run.Run("CompositeThumbnails", "\"ThumbnailSettings\":{\"Item\":{\"Id\":\"composite-1\",\"ImageSize\":\"320,240\",\"CamSettings\":[{\"FileName\":\"a.png\"}]}}", "wrong");

            Assert.Equal(ScreenshoterManager.EXIT_JOB_FAILED, exitCode);
            Assert.Null(SceneManager.GetInstance());
        }
    }
}
