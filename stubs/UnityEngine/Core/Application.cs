// Stand-in for the Unity engine (UnityEngine.Application, RuntimePlatform): real paths, log events and Quit for the loop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string persistent = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        internal static bool quitRequested;
        internal static int mainThread;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        // Settable so the host (and tests) choose the folder; Unity derives it from the company and product.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(persistent); return persistent; }
            set { persistent = value; }
        }

        public static string dataPath => AppContext.BaseDirectory;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// Always true here; Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        /// <summary>
        /// Fixed here; Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        // Stops the player loop after the current frame.
        public static void Quit() => quitRequested = true;

        /// <summary>
        /// Only logs the address; Unity opens it in the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                if (mainThread == 0 || mainThread == Environment.CurrentManagedThreadId) logMessageReceived?.Invoke(condition, stackTrace, type);
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e) { Console.WriteLine("[Exception] " + e); }
        }

        internal static void Clear()
        {
            quitRequested = false;
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
        }
    }
}
