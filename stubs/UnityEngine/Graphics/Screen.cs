// Stand-in for the Unity engine (UnityEngine.Screen, Resolution, FullScreenMode, Cursor, CursorLockMode, QualitySettings, ShadowResolution,
// SystemInfo, RemoteSettings, GUIUtility): plain, a 1920x1080 screen with no graphics device; holds what is set.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static readonly Resolution display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static bool fullScreen { get { return mode != FullScreenMode.Windowed; } set { mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; } }
        public static Resolution currentResolution => display;
        public static Resolution[] resolutions => new[] { display };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width; Screen.height = height; mode = fullscreenMode;
        }

        /// <summary>
        /// preferredRefreshRate is ignored here, while Unity asks the display for that refresh
        /// rate.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;

        /// <summary>
        /// Empty here, so vSyncCount and the shadow settings keep their values; Unity switches to
        /// the quality level at index and applies its settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    // The machine's own processor and memory; no graphics device.
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        /// <summary>
        /// Fixed at 0 here, while Unity reports the processor frequency in MHz.
        /// </summary>
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static RenderingThreadingMode renderingThreadingMode => RenderingThreadingMode.Direct;
    }

    public static class RemoteSettings
    {
        public static void ForceUpdate() { }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Only a held string here, while Unity reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
