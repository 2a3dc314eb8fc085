using System;
using System.Collections.Generic;
using System.IO;
using Player;
using UnityEngine;

namespace Displayer.Tests.Screenshoter
{
    /// <summary>
    /// A screenshoter job run by the Player's host against the backend stand-in, as `Player screenshoter job.json` runs it.
    /// </summary>
    internal sealed class ScreenshoterRun : IDisposable
    {
        public ApiServer.ApiServer Server { get; } = new ApiServer.ApiServer();
        /// <summary>
        /// Each run gets its own temporary folder, and Dispose deletes it with everything in it.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "screenshoter-" + Guid.NewGuid().ToString("N"));
        public List<string> Log { get; } = new List<string>();

        public ScreenshoterRun()
        {
            Server.Start();
            Directory.CreateDirectory(Folder);
        }

        /// <summary>Writes the job file (the job's own part, in JSON, after the connection fields) and runs it until the program quits; the exit code.</summary>
        public int Run(string type, string settings, string password = "demo-password")
        {
            string jobFile = Path.Combine(Folder, "job.json");
            // The connection fields come first; `settings` must be one or more JSON members
            // without braces, placed after "Type".
            File.WriteAllText(jobFile, "{\"ApiVersion\":\"1\",\"ApiUrl\":\"" + Server.Url + "\",\"InstanceName\":\"demo\",\"ClientBaseUrl\":\"" + Server.Url
                + "/client\",\"UserEmail\":\"jane.doe@example.com\",\"Pwd\":\"" + password + "\",\"Type\":\"" + type + "\"," + settings + "}");
            var host = new Host();
            // Every log message is collected so that tests can check what the job logged.
            Application.logMessageReceived += (message, stack, type) => Log.Add(message);
            host.StartScreenshoter(jobFile);
            // The wait is bounded: if the job never quits, the test fails with the exceptions the
            // engine recorded instead of hanging.
            if (!EngineLoop.RunUntil(() => Application.HasQuit, 3000))
            {
                throw new TimeoutException("The job did not end; exceptions: " + string.Join("\n", EngineLoop.Exceptions));
            }
            return Application.ExitCode;
        }

        public void Dispose()
        {
            // The server is stopped and the engine reset before the folder is deleted, so nothing
            // still writes into it.
            Server.Stop();
            EngineLoop.Reset();
            Directory.Delete(Folder, true);
        }
    }
}
