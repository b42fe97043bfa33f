// Stand-in for Unity 4's Application: paths, flags, level loading through Engine.LevelLoaders,
// the log callback, and page calls recorded for host/. Written for this project.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        static string data, persistent;
        static LogCallback logCallback;

        public static readonly List<string> ExternalCalls = new List<string>();
        public static bool isEditor { get; set; }
        // False while host/ drives an edit-mode tool as the editor would.
        public static bool isPlaying { get; set; } = true;
        /// <summary>
        /// Always false here, unlike Unity, where it is true when the game runs in the web player.
        /// </summary>
        public static bool isWebPlayer { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Settable and fixed at its default here, unlike Unity, where it is read-only and reports
        /// the device's actual network state.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string dataPath
        {
            get
            {
                string set = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (set != null)
                {
                    return set;
                }
                if (data == null)
                {
                    for (string dir = AppContext.BaseDirectory; data == null && dir != null; dir = Path.GetDirectoryName(dir))
                    {
                        if (Directory.Exists(Path.Combine(dir, "src", "Resources")))
                        {
                            data = Path.Combine(dir, "src");
                        }
                    }
                }
                return data;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                if (persistent == null)
                {
                    persistent = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_PATH")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "rover-standin");
                    Directory.CreateDirectory(persistent);
                }
                return persistent;
            }
        }

        /// <summary>
        /// Always false here, unlike Unity, which returns true under a Pro license.
        /// </summary>
        public static bool HasProLicense() { return false; }

        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

        internal static void Report(string message, string stackTrace, LogType type)
        {
            logCallback?.Invoke(message, stackTrace, type);
        }

        /// <summary>
        /// The script is only recorded in ExternalCalls, not run; Unity evaluates it in the page
        /// hosting the web player.
        /// </summary>
        public static void ExternalEval(string script) { ExternalCalls.Add(script); }

        public static void LoadLevel(string name) { Engine.LoadLevel(name, false); }

        public static void LoadLevelAdditive(string name) { Engine.LoadLevel(name, true); }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.RunNextFrame(() =>
            {
                Engine.LoadLevel(name, true);
                op.isDone = true;
            });
            return op;
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit", null, false);
        }

        internal static void Clear()
        {
            ExternalCalls.Clear();
            logCallback = null;
            isEditor = false;
            isPlaying = true;
            targetFrameRate = -1;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }
}
