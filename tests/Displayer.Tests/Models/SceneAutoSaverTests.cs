/*
 * Drives SceneAutoSaver through the callbacks it registers. It saves once the scene reports
 * loaded, then quits with exit code 0 after the save succeeds.
 */
using System;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class SceneAutoSaverTests
    {
        [Fact]
        public void SavesOnceTheSceneHasLoadedThenQuits()
        {
            EngineLoop.Reset();
            Action<bool> onLoaded = null;
            Action<bool> onSaved = null;
            int saves = 0;

            // The constructor only registers the load and save callbacks, so nothing is saved
            // until load reports true.
            var saver = new SceneAutoSaver(cb => onLoaded = cb, () => saves++, cb => onSaved = cb);
            Assert.Equal(0, saves);
            onLoaded(true);
            Assert.Equal(1, saves);
            onSaved(true);

            Assert.True(Application.HasQuit);
            Assert.Equal(0, Application.ExitCode);
            Assert.Equal(0, saver.ExitCode);
            // A second reset keeps the quit state from carrying into later tests.
            EngineLoop.Reset();
        }
    }
}
