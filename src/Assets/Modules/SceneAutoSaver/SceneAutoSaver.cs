/*
 * Turns a scene load followed by a save into the process exit code. A successful load triggers the
 * save, a failed load or a finished save quits with 0 for success or 1 for failure, and a quit
 * hook kills the process outside the editor if quitting starts before that.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SceneAutoSaver
{
    /// <summary>
    /// -1 until OnSaveComplete sets 0 or 1.
    /// </summary>
    public int ExitCode { get; private set; } = -1;
    private bool _exitCodeCorrectlySet;

    private readonly Action _saveSceneAction;

    public SceneAutoSaver(Action<Action<bool>> addOnSceneLoadedCallback, Action saveScene,
        Action<Action<bool>> addOnSaveCompleteCallback)
    {
        _ = addOnSceneLoadedCallback ?? throw new ArgumentNullException(nameof(addOnSceneLoadedCallback));
        // Checked before any registration, so a null saveScene leaves no callback wired.
        _saveSceneAction = saveScene ?? throw new ArgumentNullException(nameof(saveScene));
        addOnSceneLoadedCallback(OnSceneLoaded);
        // Optional; without it, only a failed load quits through OnSaveComplete.
        addOnSaveCompleteCallback?.Invoke(OnSaveComplete);
        Application.wantsToQuit += WantsToQuit;
    }

    private void OnSceneLoaded(bool success)
    {
        if (success)
        {
            _saveSceneAction();
            return;
        }
        OnSaveComplete(false);
    }

    private void OnSaveComplete(bool success)
    {
        var exitCode = success ? 0 : 1;
        // Set before Quit so that WantsToQuit lets this quit proceed.
        _exitCodeCorrectlySet = true;
        Application.Quit(exitCode);
        ExitCode = exitCode;
    }

    private bool WantsToQuit()
    {
        // Don't override the editor behavior
        if (!Application.isEditor && !_exitCodeCorrectlySet)
        {
            _exitCodeCorrectlySet = true;
            Process.GetCurrentProcess().Kill();
            return false;
        }
        return true;
    }


}
