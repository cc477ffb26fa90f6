/*
 * Wraps one shared System.Random in static helpers. Seed replaces it, so later calls repeat the
 * same sequence for that seed, and RandomSeed replaces it with a time-seeded one.
 */
using UnityEngine;

public static class RandomExtension 
{
    private static System.Random r = new System.Random();

    //Seed the random number generator to get the same results for the seed
    public static void Seed(int seed)
    {
        r = new System.Random(seed);
    }

    //Reset
    public static void RandomSeed()
    {
        r = new System.Random();
    }

    public static T GetEnum<T>()
    {
        System.Array values = System.Enum.GetValues(typeof(T));
        return (T)values.GetValue(r.Next(0, values.Length));
    }

    public static bool GetBool()
    {
        return (float)r.NextDouble() >= 0.5f;
    }

    public static bool GetBool(float probability)
    {
        // Draws from [0, 101), so probability is on a percent scale: 50 returns true for about 50
        // of 101 draws.
        float value = NextFloat(0, 101);
        return value < probability;
    }

    public static float NextFloat(float min, float max)
    {
        return (float)r.NextDouble() * (max - min) + min;
    }
}
