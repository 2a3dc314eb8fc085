/*
 * A loading notification that ends an export: on success it saves the returned bytes in the
 * persistent data folder or opens the returned URL, then shows a short "done" notification; on
 * failure it shows an error notification. It closes itself in both cases.
 */
using System.IO;
using CommonEnums;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// A notification shown while an export runs; hands the exported file over when it ends.
    /// </summary>
    public class NotificationManagerLoading : NotificationManager
    {
        public void OnExportEnd(bool success, string url, string fileName, byte[] data, ExportType exportType)
        {
            if (success)
            {
                if (data != null && !string.IsNullOrEmpty(fileName))
                {
                    // Path.GetFileName keeps only the last component of the given name, so the
                    // file is written directly inside the persistent data folder.
                    string path = Path.Combine(Application.persistentDataPath, Path.GetFileName(fileName));
                    File.WriteAllBytes(path, data);
                    Logger.Log(exportType + " export written to : " + path + "\n");
                }
                else
                {
                    // With no bytes or no file name, the export is taken to be reachable at the
                    // URL, which is opened instead.
                    Application.OpenURL(url);
                }
                // The follow-up notification closes itself after 4 seconds; the failure one after
                // 6.
                NotificationFactory.NotificationController.DisplayNotification(
                    new NotificationDataBasic(NotificationLevel.Info, "guideline.3d.notification.exportDone", 4f), NotificationSkin.Download);
            }
            else
            {
                NotificationFactory.NotificationController.DisplayNotification(
                    new NotificationDataBasic(NotificationLevel.Error, "guideline.3d.notification.exportFailed", 6f), NotificationSkin.Basic);
            }
            // Closing after the follow-up is shown means the loading notification never outlives
            // the result.
            Close();
        }
    }
}
