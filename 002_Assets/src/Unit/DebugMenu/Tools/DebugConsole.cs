/*
 * Times a named section with one shared Stopwatch. Because enabled is false, StopAndPrint stops
 * the watch but logs nothing.
 */
using UnityEngine;
using System.Diagnostics;


public static class DebugSW
{
    static Stopwatch sw = new Stopwatch();
    static string name = "Elapsed";
    static readonly bool enabled = false;

    public static void Start(string name = "Elapsed")
    {
        DebugSW.name = name;
        sw.Restart();
    }

    public static void StopAndPrint()
    {
        sw.Stop();
        if (enabled)
            UnityEngine.Debug.Log(name + " = " + sw.ElapsedMilliseconds);
    }
}
