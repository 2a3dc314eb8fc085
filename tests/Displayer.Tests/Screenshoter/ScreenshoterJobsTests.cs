/*
 * Runs screenshoter jobs from start to end through ScreenshoterRun, which writes a job file,
 * starts the host and waits for the application to quit. Each test then checks the exit code and
 * the image files written under the run's folder. The tests cover composite thumbnails, guideline
 * preview and fixture shots, a texture that cannot be decoded, invalid settings and a failed
 * log-in. The fixture tests put a directory first on PATH so that the `magick` found there is the
 * one the job calls, and they restore PATH in a finally block.
 */
using System;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// Builds the job's JSON settings for a 400×300 guideline document, where type is written
        /// into its Type field; the 400 width is the bound the trim test checks against.
        /// </summary>
        private static string GuidelineDocumentSettings(string type) => "\"GuidelineDocumentSettings\":{\"Item\":{\"Id\":\"gl-3d-1\",\"ImageSize\":\"400,300\","
            + "\"ImagePpi\":\"150\",\"Type\":\"" + type + "\",\"Orientation\":\"Front\"}}";

        /// <summary>The Telreno context shoots on a transparent background.</summary>
        [Theory]
        [InlineData(false, 255)]
        [InlineData(true, 0)]
        public void CompositeThumbnailsAreShotOneImagePerCameraSetting(bool telreno, int alpha)
        {
            using var run = new ScreenshoterRun();
            // The second camera setting's file name has an accented letter and no extension.
            int exitCode = run.Run("CompositeThumbnails", "\"ThumbnailSettings\":{\"Telreno\":" + (telreno ? "true" : "false") + ",\"Item\":{\"Id\":\"composite-1\",\"ImageSize\":\"320,240\",\"ImagePpi\":\"72\","
                + "\"CamSettings\":[{\"FileName\":\"thumbs/front.png\"},{\"FileName\":\"thumbs/côté\"}]}}");

            Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, exitCode);
            var image = new Texture2D(2, 2);
            // LoadImage resizes the 2×2 texture to the decoded file's size.
            image.LoadImage(File.ReadAllBytes(Path.Combine(run.Folder, "thumbs", "front.png")));
            Assert.Equal((320, 240), (image.width, image.height));
            // The first pixel's alpha is 255 when opaque and 0 when transparent, as each
            // InlineData row expects.
            Assert.Equal(alpha, image.GetPixels32()[0].a);
            // The file "côté" is written as "cote.png": the accent is removed and the extension
            // added.
            Assert.True(File.Exists(Path.Combine(run.Folder, "thumbs", "cote.png")));
        }

        [Fact]
        public void GuidelinePreviewIsShotFromTheAuthoringCamera()
        {
            using var run = new ScreenshoterRun();
            int exitCode = run.Run("GuidelineDocument", GuidelineDocumentSettings("Preview"));

            Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, exitCode);
            Assert.True(File.Exists(Path.Combine(run.Folder, "screenshots", "guidelinePreview.png")));
            // The job leaves the main camera at exactly (0, 8, -25).
            Assert.Equal(new Vector3(0, 8, -25), CameraController.Main.transform.position);
        }

        /// <summary>One image per fixture (the bay), then trimmed by ImageMagick's `magick` (the stand-in of stubs/magick on the PATH).</summary>
        [Fact]
        public void GuidelineFixturesAreShotOneImageEachAndTrimmed()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // The stub directory is put before the saved PATH so that its `magick` is found first.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.dataPath, "stubs", "magick") + Path.PathSeparator + path);
            using var run = new ScreenshoterRun();
            try
            {
                Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, run.Run("GuidelineDocument", GuidelineDocumentSettings("Fixtures")));
            }
            finally
            {
                // PATH is restored even when the assertion throws, so later tests never pick up
                // the stub.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            string image = Assert.Single(Directory.GetFiles(Path.Combine(run.Folder, "screenshots")));
            // The single file written is named after the bay.
            Assert.Equal("2-bayView.png", Path.GetFileName(image));
            var texture = new Texture2D(2, 2);
            // A width under the requested 400 shows that the trim ran before the job ended.
            Assert.True(texture.LoadImage(File.ReadAllBytes(image)) && texture.width < 400, "trimmed when the job ends");
        }

        [Fact]
        public void GuidelineFixturesJobFailsWhenTheTrimFails()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            using var run = new ScreenshoterRun();
            string tools = Directory.CreateDirectory(Path.Combine(run.Folder, "tools")).FullName;
            // A script that only exits with code 1 makes every trim fail.
            File.WriteAllText(Path.Combine(tools, "magick"), "#!/bin/sh\nexit 1\n");
            // File.SetUnixFileMode is not supported on Windows, so this test needs a Unix host to
            // mark the script executable.
            File.SetUnixFileMode(Path.Combine(tools, "magick"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + path);
            try
            {
                // The failed trim turns the whole job into EXIT_JOB_FAILED.
                Assert.Equal(ScreenshoterManager.EXIT_JOB_FAILED, run.Run("GuidelineDocument", GuidelineDocumentSettings("Fixtures")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>A served facing that is no image is replaced by the default texture, and the items are still shot.</summary>
        [Fact]
        public void FacingThatIsNoImageIsShotWithTheDefaultTexture()
        {
            using var run = new ScreenshoterRun();
            // Overwriting the served texture with text makes image decoding fail.
            File.WriteAllText(Path.Combine(run.Server.WorkFolder, "files", "textures", "texture-1.png"), "not an image");
            int exitCode = run.Run("CompositeThumbnails", "\"ThumbnailSettings\":{\"Item\":{\"Id\":\"composite-1\",\"ImageSize\":\"320,240\",\"ImagePpi\":\"72\","
                + "\"CamSettings\":[{\"FileName\":\"front.png\"}]}}");

            Assert.Equal(ScreenshoterManager.EXIT_SUCCESS, exitCode);
            // A file name with no folder is written at the root of the run's folder.
            Assert.True(File.Exists(Path.Combine(run.Folder, "front.png")));
        }

        /// <summary>
        /// The first four rows are: no camera settings, a zero width, an empty file name, and a
        /// size with a single number; each fails the job. A missing Item is refused earlier, as an
        /// invalid job.
        /// </summary>
        [Theory]
        [InlineData("\"ImageSize\":\"320,240\",\"CamSettings\":[]", ScreenshoterManager.EXIT_JOB_FAILED)]
        [InlineData("\"ImageSize\":\"0,240\",\"CamSettings\":[{\"FileName\":\"front.png\"}]", ScreenshoterManager.EXIT_JOB_FAILED)]
        [InlineData("\"ImageSize\":\"320,240\",\"CamSettings\":[{\"FileName\":\"\"}]", ScreenshoterManager.EXIT_JOB_FAILED)]
        [InlineData("\"ImageSize\":\"320\",\"CamSettings\":[{\"FileName\":\"front.png\"}]", ScreenshoterManager.EXIT_JOB_FAILED)]
        [InlineData(null, ScreenshoterManager.EXIT_INVALID_JOB)]
        public void InvalidJobIsRefusedWithItsResultCode(string item, int expectedCode)
        {
            using var run = new ScreenshoterRun();
            string settings = item == null ? "\"ThumbnailSettings\":{}" : "\"ThumbnailSettings\":{\"Item\":{\"Id\":\"composite-1\"," + item + "}}";

            Assert.Equal(expectedCode, run.Run("CompositeThumbnails", settings));
            // No PNG may be left anywhere under the folder.
            Assert.Empty(Directory.GetFiles(run.Folder, "*.png", SearchOption.AllDirectories));
            // A refusal must not be logged as a failure caused by an exception.
            Assert.DoesNotContain(run.Log, message => message.StartsWith("Screenshoter job failed") && message.Contains("Exception"));
        }

        [Fact]
        public void WrongPasswordFailsTheJobAtTheLogIn()
        {
            using var run = new ScreenshoterRun();
            // The third argument replaces the default password sent in the job file.
            int exitCode = run.Run("CompositeThumbnails", "\"ThumbnailSettings\":{\"Item\":{\"Id\":\"composite-1\",\"ImageSize\":\"320,240\",\"CamSettings\":[{\"FileName\":\"a.png\"}]}}", "wrong");

            Assert.Equal(ScreenshoterManager.EXIT_JOB_FAILED, exitCode);
            // No SceneManager exists, so the job stopped before any scene was loaded.
            Assert.Null(SceneManager.GetInstance());
        }
    }
}
