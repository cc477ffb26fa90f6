// Stand-in for the Unity engine (UnityEngine.Time): real, a fixed frame step of 1/60 s scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static float dt;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static float levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime => EngineLoop.inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => time - levelLoadTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            // Unlike Unity, this step is never capped at Time.maximumDeltaTime (a third of a
            // second by default), and a negative timeScale counts as 0.
            dt = step * (timeScale < 0f ? 0f : timeScale);
            time += dt;
        }

        internal static void Clear()
        {
            time = dt = unscaledTime = unscaledDeltaTime = fixedTime = levelLoadTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
