/*
 * Runs a loop body over an int range or a collection and awaits Task.Yield now and then, so that
 * long loading work is split into slices instead of running in one block. A single stopwatch times
 * only the action calls. Once the time it has gathered reaches minLockup seconds, the method
 * yields, adds that slice to the total and resets. Both methods set the shared static IsLocked
 * flag for their whole run and clear it when they finish or an action throws. The returned value
 * is the summed action time in milliseconds, without any time spent while yielded.
 */
using Steamworks.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;

public static class LoadWatch
{
    public static bool IsLocked { get; private set; } = false;
    public static string LoadingDescription { set; get; } = "";

    public static async Task<long> For(float minLockup, int start, int end, Action<int> action)
    {
        // IsLocked is one flag for every call, so whichever call finishes first clears it.
        IsLocked = true;

        float lockupThreshold = minLockup;
        long loadingTime = 0;

        Stopwatch sw = new Stopwatch();

        for (int i = start; i < end; i++)
        {
            sw.Start();

            try
            {
                action(i);
            }
            catch (Exception e)
            {
                IsLocked = false;

                throw e;
            }

            sw.Stop();

            // Example: with minLockup 0.016 and 5 ms actions, it yields after the fourth action
            // (0.02 s), not the third (0.015 s).
            if (sw.ElapsedMilliseconds * 0.001f >= lockupThreshold)
            {
                await Task.Yield();
                loadingTime += sw.ElapsedMilliseconds;
                sw.Reset();
            }
        }


        loadingTime += sw.ElapsedMilliseconds;
        // This yield also runs for an empty range or collection, which then returns 0.
        await Task.Yield();


        IsLocked = false;

        return loadingTime;
    }
    public static async Task<long> ForEach<T>(float minLockup, IEnumerable<T> collection, Action<T> action)
    {
        IsLocked = true;

        float lockupThreshold = minLockup;
        long loadingTime = 0;

        Stopwatch sw = new Stopwatch();

        foreach (var element in collection)
        {
            sw.Start();

            try
            {
                action(element);
            }
            catch (Exception e)
            {
                IsLocked = false;

                throw e;
            }

            sw.Stop();


            if (sw.ElapsedMilliseconds * 0.001f >= lockupThreshold)
            {
                await Task.Yield();
                loadingTime += sw.ElapsedMilliseconds;
                sw.Reset();
            }
        }

        loadingTime += sw.ElapsedMilliseconds;
        await Task.Yield();


        IsLocked = false;

        return loadingTime;
    }
}
