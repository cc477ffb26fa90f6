/*
 * Static registry of ScalableImage instances; Update forwards one _Update call to each registered
 * image, in the order they were added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ScalableImageManager
{
    private static List<ScalableImage> si = new List<ScalableImage>();

    public static void Add(ScalableImage s)
    {
        si.Add(s);
    }

    public static void Remove(ScalableImage s)
    {
        si.Remove(s);
    }

    public static void Update()
    {
        // The count is read once, so images added during the pass wait for the next Update.
        int amount = si.Count;

        for (int i = 0; i < amount; i++)
        {
            si[i]._Update();
        }
    }
}
