/*
 * Offers a static Print entry that takes a message and a time value.
 */
using UnityEngine;

public static class PerformanceOutput
{
    public static void Print(string message, float time)
    {
    }
}
