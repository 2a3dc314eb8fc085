/*
 * Writes a backup of a guideline's source while a non-Gregorian culture is current. A second
 * GuidelineBackup then loads the newest backup over an older file already on disk, reports a save
 * time within the last minute and deletes the backup. The folder must end up empty.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Displayer.Tests.Network;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class GuidelineBackupTests
    {
        [Fact]
        public void BacksUpSourceLoadsNewestBackupAndDeletesIt()
        {
            using var session = NetworkSession.Start();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("models-backup").FullName;
            // Backups for the demo instance are kept in backup/demo under the persistent data
            // path.
            var folder = Path.Combine(Application.persistentDataPath, "backup", "demo");
            Directory.CreateDirectory(folder);
            // A stale backup of the same guideline, with a much older timestamp in its file name.
            File.WriteAllText(Path.Combine(folder, "gl-3d-1_00-01-01-00-00-00.sceneBak"), "<scene>old</scene>");
            var guideline = new Guideline();
            guideline.Populate(session.Resolve<INetwork>().SendRequest(session.Server.Url + "/privates/guidelines/gl-3d-1", MethodType.GET).Text);

            var backup = session.Container.InstantiateComponent<GuidelineBackup>(new GameObject("GuidelineBackup"));
            // The source provider supplies the text that Save writes.
            backup.Setup("gl-3d-1", () => "<scene>new</scene>");
            Thread.Sleep(1100); // a backup is written only in another second than the setup's
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH"); // a system calendar other than the Gregorian one
            try
            {
                Assert.True(backup.Save());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            var restarted = session.Container.InstantiateComponent<GuidelineBackup>(new GameObject("GuidelineBackup"));
            // Load must choose the backup just saved over the older file, as the source and time
            // checks below confirm.
            Assert.True(restarted.Load(guideline));
            Assert.Equal("<scene>new</scene>", restarted.GetSource());
            Assert.True((System.DateTime.UtcNow - restarted.GetUtcTime()).TotalMinutes < 1);
            // Deleting leaves the folder empty, so the older file does not remain either.
            Assert.True(restarted.DeleteBackupFile());
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
