/*
 * Checks the log senders against the backend's log stores. Action logs enqueued in several batches
 * all reach the guideline's action-log file, and a batch that fails while unauthenticated is sent
 * again once later batches can go through. Tech logs go out both synchronously and asynchronously,
 * and a full display run forwards the errors it logs as tech logs. Stored logs are read back as
 * JSON arrays from the server's work folder.
 */
using System.Collections.Generic;
using System.Linq;
using Displayer.Tests.Display;
using Displayer.Tests.Documents;
using LogModules.LogSender;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class LogSenderTests
    {
        /// <summary>
        /// The file name carries the default session's guideline id, gl-3d-1.
        /// </summary>
        private const string ActionLogsFile = "privates/logs/display3d/actionlogs/guideline/gl-3d-1.json";

        /// <summary>
        /// Counts the entries of a stored JSON array, or returns 0 while the file does not exist
        /// yet, so it can be polled before the first upload.
        /// </summary>
        private static int StoredCount(NetworkSession session, string path) => session.IsStored(path) ? JArray.Parse(session.StoredFile(path)).Count : 0;

        [Fact]
        public void UploadsActionLogsInBatchesOnePerFrame()
        {
            using var session = NetworkSession.Start();
            var sender = session.Resolve<ILogSender<IActionLog>>();
            var logs = session.Resolve<ActionLogFactory>();

            sender.Enqueue(new List<IActionLog> { logs.Create("open"), logs.Create("move") });
            sender.Enqueue(new List<IActionLog> { logs.Create("save") });
            NetworkSession.RunUntil(() => StoredCount(session, ActionLogsFile) == 3);

            // Index 1 is move, because the entries keep enqueue order: open, move, then save.
            Assert.Equal("move", JArray.Parse(session.StoredFile(ActionLogsFile))[1]["action"].ToString());
        }

        [Fact]
        public void RetriesAFailedSend()
        {
            using var session = NetworkSession.Start();
            var network = session.Resolve<INetwork>();
            var sender = session.Resolve<ILogSender<IActionLog>>();
            var logs = session.Resolve<ActionLogFactory>();
            // With no bearer header the first send is refused.
            network.SetCommonHeaders("Authorization", null);

            sender.Enqueue(new List<IActionLog> { logs.Create("open") });
            // Runs the loop with no stop condition up to a limit of 100, giving the failed send
            // time to happen; nothing is stored.
            EngineLoop.RunUntil(null, 100);
            Assert.Equal(0, StoredCount(session, ActionLogsFile));

            network.SetCommonHeaders("Authorization", "Bearer " + session.Key.Content);
            sender.Enqueue(new List<IActionLog> { logs.Create("save") });
            // A count of 2 means the refused open log was sent again together with save once the
            // header was back.
            NetworkSession.RunUntil(() => StoredCount(session, ActionLogsFile) == 2);
        }

        [Fact]
        public void SendsTechLogs()
        {
            using var session = NetworkSession.Start();
            var sender = session.Resolve<ILogSender<ITechLog>>();
            var techLogs = session.Resolve<TechLogFactory>();
            var log = session.Resolve<LogFactory>();
            var batch = new List<ITechLog> { techLogs.Create(log.Create(LogLevel.ERROR, "Texture missing", "at Item.Load")) };

            // Send reports its outcome directly and SendAsync through a callback; the same
            // one-entry batch is sent both ways, so the file ends with two entries.
            Assert.True(sender.Send(batch));
            bool? sent = null;
            sender.SendAsync(batch, done => sent = done);
            NetworkSession.RunUntil(() => sent != null);

            Assert.True(sent);
            Assert.Equal(2, StoredCount(session, "privates/logs/display3d/techlogs/gl-3d-1.json"));
        }

        /// <summary>The errors that a display run logs reach the backend as tech logs, with their level, message and stack.</summary>
        [Fact]
        public void DisplayRunSendsItsLoggedErrorsAsTechLogs()
        {
            // Opens a full display session instead of a NetworkSession; its logged errors are read
            // from the same tech-log path as in SendsTechLogs.
            using var session = DisplaySession.Open();
            const string techLogsFile = "privates/logs/display3d/techlogs/gl-3d-1.json";
            // The wait ends once this critical message appears in the stored file; the test then
            // expects the error logged earlier while loading to be there as well.
            Logger.LogCritical("Scene lost");
            DisplaySession.RunUntil(() => session.IsStored(techLogsFile) && DocumentSession.Stored(session, techLogsFile).Contains("Scene lost"));

            var logs = JArray.Parse(DocumentSession.Stored(session, techLogsFile));
            var loadError = logs.First(l => l["message"].ToString().Contains("Model3D could not be created"));
            // The load error is stored with level 3 and its message starts with the app version in
            // parentheses; the last stored entry has level 2.
            Assert.Equal(3, (int)loadError["level"]);
            Assert.StartsWith("(" + AppVersion.Instance + ")", loadError["message"].ToString());
            Assert.Contains("Logger.LogError", loadError["stackTrace"].ToString());
            Assert.Equal(2, (int)logs.Last()["level"]);
        }
    }
}
