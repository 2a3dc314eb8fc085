// Stand-in for UnityEngine.Debug (Unity engine): messages go to the console (errors to standard error) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>A development build; a player build is not one unless the host says so.</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => Write(LogType.Log, message, null);

        public static void Log(object message, Object context) => Write(LogType.Log, message, context);

        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);

        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception, null);

        private static void Write(LogType type, object message, Object context)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string stackTrace = message is Exception ex ? ex.StackTrace ?? string.Empty : string.Empty;
            string line = type == LogType.Log ? text : type + ": " + text;
            if (type == LogType.Log || type == LogType.Warning)
            {
                Console.Out.WriteLine(line);
            }
            else
            {
                Console.Error.WriteLine(stackTrace.Length > 0 ? line + "\n" + stackTrace : line);
            }
            // Only errors without an exception get a trace built here, skipping two frames; logs
            // and warnings pass an empty one, whereas Unity by default traces them too.
            Application.Log(text, stackTrace.Length > 0 || type != LogType.Error ? stackTrace : new System.Diagnostics.StackTrace(2).ToString(), type);
        }
    }
}
