using System;

namespace MELDEVEXEngine.Noise
{
    /// <summary>
    /// Base of the seeded 2D noise functions: a permutation table shuffled from the seed
    /// </summary>
    public abstract class Noise
    {
        protected readonly int[] perm = new int[512];

        protected Noise(int seed)
        {
            int[] p = new int[256];
            for (int i = 0; i < 256; i++) p[i] = i;
            Random random = new Random(seed);
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i]; p[i] = p[j]; p[j] = t;
            }
            for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
        }

        //Pseudo random value 0..255 of a lattice point
        protected int Hash(int x, int y)
        {
            return perm[perm[x & 255] + (y & 255)];
        }

        protected static int FastFloor(double v)
        {
            int i = (int)v;
            return v < i ? i - 1 : i;
        }

        //Noise value at (x, y), in [-1, 1]
        public abstract double Evaluate(double x, double y);
    }
}
