/*
 * Static wrapper over the engine's Debug console with info, warning and error levels. Overloads
 * taking a DebugMask prefix the message with the mask name in brackets, and LogCritical sends an
 * error prefixed with [CRITICAL].
 */
using UnityEngine;

/// <summary>
/// The application's one logger: every message goes to the engine's console, tagged by its debug mask.
/// </summary>
public static class Logger
{
    /// <summary>
    /// Categories used only as a text prefix; nothing here filters messages by mask.
    /// </summary>
    public enum DebugMask
    {
        REQUEST,
        DisplayerInit,
        DATA_LOADING,
        ModelProvider,
        AssetManager,
        Network,
        Resource,
        Items,
        ItemParent,
        Dragging,
        Misc,
        Managers
    }

    public static void Log(string message, Object context = null)
    {
        Debug.Log(message, context);
    }

    public static void Log(string message, DebugMask mask)
    {
        Log(message, null, mask);
    }

    public static void Log(string message, Object context, DebugMask mask)
    {
        // For example, Log("ready", DebugMask.Network) prints "[Network] ready".
        Debug.Log("[" + mask + "] " + message, context);
    }

    public static void LogWarning(string message, Object context = null)
    {
        Debug.LogWarning(message, context);
    }

    public static void LogWarning(string message, DebugMask mask)
    {
        LogWarning(message, null, mask);
    }

    public static void LogWarning(string message, Object context, DebugMask mask)
    {
        Debug.LogWarning("[" + mask + "] " + message, context);
    }

    public static void LogError(string message, Object context = null)
    {
        Debug.LogError(message, context);
    }

    public static void LogError(string message, DebugMask mask)
    {
        // This overload takes no context, so the console entry is not linked to an object.
        Debug.LogError("[" + mask + "] " + message);
    }

    public static void LogCritical(string message)
    {
        Debug.LogError("[CRITICAL] " + message);
    }
}
