// Stand-in for the Unity engine (UnityEngine.Profiling.Profiler): plain, measures nothing.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Always 0 here, where Unity reports the bytes in use.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => 0;
        public static long GetTotalReservedMemoryLong() => 0;
    }
}
