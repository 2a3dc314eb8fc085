// Stand-in for UnityEngine.Application (Unity engine): paths and platform given by the host, quitting, URLs opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_DataPath;
        private static string s_PersistentDataPath;
        private static int? s_PendingQuit;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Called for each message written through Debug.</summary>
        public static event LogCallback logMessageReceived;

        public static event Func<bool> wantsToQuit;

        /// <summary>The repository root: set by the host, else the nearest parent of the working directory holding Displayer.sln.</summary>
        public static string dataPath
        {
            get => s_DataPath ??= FindRepositoryRoot();
            set => s_DataPath = value;
        }

        /// <summary>A folder the host gives, else a temporary folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "Displayer-" + Environment.ProcessId);
                    Directory.CreateDirectory(s_PersistentDataPath);
                }
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }

        public static RuntimePlatform platform { get; set; } = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static bool isPlaying => true;

        public static bool isEditor { get; set; }

        public static string productName { get; set; } = "Displayer";

        public static string unityVersion => "2021.3.0f1";

        /// <summary>The build's version: the host program's assembly version.</summary>
        public static string version => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "0.0.0";

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>URLs the program asked to open, in order (nothing is opened; each is written to the log).</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>Whether the application has quit (Quit accepted by every wantsToQuit handler).</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>The exit code given to Quit.</summary>
        public static int ExitCode { get; private set; }

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit() => Quit(0);

        /// <summary>Quits at the end of the frame (at once between frames), unless a wantsToQuit handler refuses.</summary>
        public static void Quit(int exitCode)
        {
            s_PendingQuit = exitCode;
            if (!EngineLoop.InFrame)
            {
                ProcessQuit();
            }
        }

        internal static void ProcessQuit()
        {
            if (s_PendingQuit == null || HasQuit)
            {
                return;
            }
            int exitCode = s_PendingQuit.Value;
            s_PendingQuit = null;
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            EngineLoop.CallAll("OnApplicationQuit");
            ExitCode = exitCode;
            HasQuit = true;
        }

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void Reset()
        {
            s_PendingQuit = null;
            HasQuit = false;
            targetFrameRate = -1;
            ExitCode = 0;
            wantsToQuit = null;
            logMessageReceived = null;
            OpenedUrls.Clear();
        }

        private static string FindRepositoryRoot()
        {
            for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Displayer.sln")))
                {
                    return dir.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
