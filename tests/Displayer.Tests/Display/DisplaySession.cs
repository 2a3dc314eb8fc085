using System;
using Player;
using UnityEngine;
using Zenject;

namespace Displayer.Tests.Display
{
    /// <summary>
    /// The display program started by the Player's host against the backend stand-in, as the web page starts it;
    /// the test hands the update checker its answer, behind the check.
    /// </summary>
    internal sealed class DisplaySession : IDisposable
    {
        /// <summary>
        /// This is the default answer to the update check. With it, the start goes on and the UI
        /// comes up.
        /// </summary>
        public const string CurrentVersionFile = "{\"latestVersion\":\"0.0.0\"}";

        public ApiServer.ApiServer Server { get; }
        public Host Host { get; }
        public DiContainer Container => Host.Context.Container;

        private DisplaySession(string elementParameter, string versionFile, string extraParameters, TimeSpan tokenLifetime, string user)
        {
            Host = new Host();
            Server = new ApiServer.ApiServer();
            // The server starts first because its URL goes into the session string.
            Server.Start();
            // The token expires at now + lifetime, so a negative lifetime gives a token that has
            // already expired.
            string token = ApiServer.ApiServer.CreateToken(user, DateTimeOffset.UtcNow + tokenLifetime);
            // Parameters are joined by "|_|". Any extra parameters must start with that separator
            // themselves.
            SessionString = "token=" + token + "|_|ClientBaseUrl=" + Server.Url + "/client|_|instanceName=demo|_|" + elementParameter
                + "|_|apiUrl=" + Server.Url + "|_|locale=en_US" + extraParameters;
            Host.StartDisplay(SessionString, (contextObject, context) =>
            {
                // With a null version file, the test's answer is not installed and the start stops
                // at the update check.
                if (versionFile != null)
                {
                    var answer = contextObject.AddComponent<UpdateAnswerInstaller>();
                    answer.VersionFile = versionFile;
                    context.Installers.Add(answer);
                }
            });
        }

        public string SessionString { get; }

        /// <summary>
        /// Starts the display on a guideline or a composite and runs frames until its UI is enabled.
        /// </summary>
        public static DisplaySession Open(string elementParameter = "GuidelineId=gl-3d-1", string extraParameters = "",
            TimeSpan? tokenLifetime = null, string user = "user-1", string versionFile = CurrentVersionFile, bool waitForUI = true)
        {
            // The token lasts two hours unless a lifetime is given.
            var session = new DisplaySession(elementParameter, versionFile, extraParameters, tokenLifetime ?? TimeSpan.FromHours(2), user);
            if (waitForUI)
            {
                // Opening waits for both the enabled UI and the end of all scene loading.
                RunUntil(() => LORREDOR.UI.Interface.UIMainController.Instance.uiEnabled.Value && !SceneManager.GetInstance().IsLoadingAnyScene);
            }
            return session;
        }

        public T Resolve<T>() => Container.Resolve<T>();

        public bool IsStored(string path) => System.IO.File.Exists(System.IO.Path.Combine(Server.WorkFolder, path));

        /// <summary>
        /// After maxFrames frames this throws a TimeoutException that lists the exceptions the
        /// engine loop collected.
        /// </summary>
        public static void RunUntil(Func<bool> done, int maxFrames = 3000)
        {
            if (!EngineLoop.RunUntil(done, maxFrames))
            {
                throw new TimeoutException("The display did not get there; exceptions: " + string.Join("\n", EngineLoop.Exceptions));
            }
        }

        public void Dispose()
        {
            Server.Stop();
            // Resetting the engine and clearing the library give the next test no leftover
            // singletons or cached entries.
            EngineLoop.Reset();
            LORREDOR.Displayer.Resources.LibEntry.Library.Clear();
        }

        /// <summary>
        /// The test's own answer to the update check.
        /// </summary>
        private class UpdateAnswerInstaller : MonoInstaller
        {
            public string VersionFile;

            public override void InstallBindings()
            {
                // Rebind replaces whatever IAppUpdateChecker binding the display made.
                Container.Rebind<IAppUpdateChecker>().FromInstance(new AppUpdateChecker(VersionFile));
            }
        }
    }
}
