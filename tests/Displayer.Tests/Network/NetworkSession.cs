/*
 * Prepares what each network test needs. It starts the backend server in-process and builds a
 * dependency container from the display installer's bindings. It then parses a session string that
 * carries a fresh token and the server URL, and registers the session info, the authentication key
 * and the common headers on the shared network. Tests call Start in a using block, Resolve
 * services, drive the frame loop with RunUntil until their callbacks fire, and read what the
 * server stored with StoredFile and IsStored. The engine loop is reset both on start and on
 * dispose, so work left by another test does not run.
 */
using System;
using System.IO;
using UnityEngine;
using Zenject;

namespace Displayer.Tests.Network
{
    /// <summary>
    /// The backend stand-in started in-process, and a container holding the display installer's bindings with the session
    /// bound as the display program binds it (session info, API url, authentication key, common headers).
    /// </summary>
    internal sealed class NetworkSession : IDisposable
    {
        public ApiServer.ApiServer Server { get; }
        public DiContainer Container { get; }
        public ISessionInfo SessionInfo { get; }
        public IAuthenticationKey Key { get; }

        /// <summary>
        /// The order matters: bindings must be installed before the factories are resolved, and the
        /// session info, the API URL and the key must be in place before the network headers are
        /// set.
        /// </summary>
        private NetworkSession(string elementParameter, DateTimeOffset tokenExpiration)
        {
            // Clears whatever an earlier test left queued in the engine loop before anything new
            // is scheduled.
            EngineLoop.Reset();
            Server = new ApiServer.ApiServer();
            Server.Start();

            var installer = new GameObject("Installer").AddComponent<DisplayInstaller>();
            Container = new DiContainer();
            // The installer gets its own dependencies from this container before InstallBindings
            // adds the display bindings to it.
            Container.Inject(installer);
            installer.InstallBindings();

            // The server signs a token for user-1 that expires at the given time; the refresher
            // tests vary that time.
            var token = ApiServer.ApiServer.CreateToken("user-1", tokenExpiration);
            // Pairs are separated by |_|; elementParameter supplies the guideline or item pair,
            // GuidelineId=gl-3d-1 by default, and apiUrl points at the in-process server.
            SessionInfo = Container.Resolve<SessionInfoFromStringFactory>().Create(
                "token=" + token + "|_|ClientBaseUrl=https://client.example.com|_|instanceName=demo|_|" + elementParameter +
                "|_|apiUrl=" + Server.Url + "|_|locale=en_US");
            Container.Bind<ISessionInfo>().FromInstance(SessionInfo);
            Container.Resolve<API>().Url = SessionInfo.ApiUrl;
            // The key is built from the startup key content parsed out of the session string, and
            // its Content is what the Authorization header sends.
            Key = Container.Resolve<AuthenticationKeyFactory>().Create(((SessionInfoDisplay)SessionInfo).StartupAuthKeyContent);
            Container.Bind<IAuthenticationKey>().FromInstance(Key);
            Container.Bind<IToken>().FromInstance(Key);
            // Both headers are common to every request the shared network sends; tests remove and
            // restore Authorization to force refused requests.
            Resolve<INetwork>().SetCommonHeaders("X-LORREDOR-INSTANCE", SessionInfo.InstanceName);
            Resolve<INetwork>().SetCommonHeaders("Authorization", "Bearer " + Key.Content);
        }

        public static NetworkSession Start(string elementParameter = "GuidelineId=gl-3d-1", TimeSpan? tokenLifetime = null)
        {
            // The token lifetime defaults to two hours; a negative lifetime gives a token that is
            // already expired at start.
            return new NetworkSession(elementParameter, DateTimeOffset.UtcNow + (tokenLifetime ?? TimeSpan.FromHours(2)));
        }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>Runs frames (responses are handed back in the frame loop) until done holds.</summary>
        public static void RunUntil(Func<bool> done)
        {
            // EngineLoop.RunUntil returns false when it reaches its limit of 5000 without done
            // holding, and this becomes a TimeoutException, so a missing answer fails the test
            // instead of hanging it.
            if (!EngineLoop.RunUntil(done, 5000))
            {
                throw new TimeoutException("The expected answer did not come");
            }
        }

        /// <summary>
        /// Paths are relative to the server's work folder; File.ReadAllText throws if the file was
        /// never stored, so use IsStored to poll.
        /// </summary>
        public string StoredFile(string path) => File.ReadAllText(Path.Combine(Server.WorkFolder, path));

        public bool IsStored(string path) => File.Exists(Path.Combine(Server.WorkFolder, path));

        public void Dispose()
        {
            // The server is stopped first, and then the loop is reset so callbacks still pending
            // from this session cannot run in the next test.
            Server.Stop();
            EngineLoop.Reset();
        }
    }
}
