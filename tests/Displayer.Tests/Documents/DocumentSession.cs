using System.IO;
using System.Linq;
using Displayer.Tests.Display;
using LORREDOR.Displayer.Items;
using Player;
using UnityEngine;
using Zenject;

namespace Displayer.Tests.Documents
{
    /// <summary>
    /// Waits for a document to be fully loaded, and starts the display again on the same backend to load what was saved.
    /// </summary>
    internal static class DocumentSession
    {
        public static SceneManager Loaded(DisplaySession session)
        {
            DisplaySession.RunUntil(() => LORREDOR.UI.Interface.UIMainController.Instance.uiEnabled.Value
                && !SceneManager.GetInstance().IsLoadingAnyScene && !CommandManager.GetInstance().BlockCommandsAlteringScene);
            return SceneManager.GetInstance();
        }

        /// <summary>Saves through the scene manager and gives the source stored by the backend.</summary>
        public static string Save(DisplaySession session, string storedPath = "privates/guidelines/gl-3d-1/files/source")
        {
            bool? saved = null;
            SceneManager.GetInstance().AddOnGuidelineSavedCallback(done => saved = done);
            SceneManager.GetInstance().Save();
            DisplaySession.RunUntil(() => saved != null);
            Xunit.Assert.True(saved);
            return Stored(session, storedPath);
        }

        public static string Stored(DisplaySession session, string path) => File.ReadAllText(Path.Combine(session.Server.WorkFolder, path));

        public static void Store(DisplaySession session, string path, string content) => File.WriteAllText(Path.Combine(session.Server.WorkFolder, path), content);

        /// <summary>A new display (a new scene) on the session's backend, as the user opens the guideline again.</summary>
        public static SceneManager Reopen(DisplaySession session)
        {
            Restart(session);
            return Loaded(session);
        }

        public static void Restart(DisplaySession session)
        {
            LORREDOR.Displayer.Resources.LibEntry.Library.Clear(); // a new program starts with an empty library
            new Host().StartDisplay(session.SessionString, (contextObject, context) => context.Installers.Add(contextObject.AddComponent<DisplaySessionUpdateAnswer>()));
        }

        public static Item[] Items() => SceneManager.GetInstance().GetRootNode().GetComponentsInChildren<Item>().Where(i => i.m_id >= 0 && !i.IsDeleted).ToArray();
    }

    /// <summary>The test's answer to the update check, for a display started again.</summary>
    internal class DisplaySessionUpdateAnswer : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Rebind<IAppUpdateChecker>().FromInstance(new AppUpdateChecker(DisplaySession.CurrentVersionFile));
        }
    }
}
