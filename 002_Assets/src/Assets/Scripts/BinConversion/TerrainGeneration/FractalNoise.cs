using System;

namespace MELDEVEXEngine.Noise
{
    /// <summary>
    /// Sums of noise octaves: each octave lacunarity times the frequency and gain times the amplitude of the one before
    /// </summary>
    public static class FractalNoise
    {
        //Sum of |n|: soft rounded hills
        public static double Turbulence(Noise noise, double x, double y, int octaves, double lacunarity, double gain)
        {
            double sum = 0, amp = 1;
            for (int i = 0; i < octaves; i++, x *= lacunarity, y *= lacunarity, amp *= gain)
                sum += Math.Abs(noise.Evaluate(x, y)) * amp;
            return sum;
        }

        //Sum of 2|n| - 1: billowy shapes around zero
        public static double Billow(Noise noise, double x, double y, int octaves, double lacunarity, double gain)
        {
            double sum = 0, amp = 1;
            for (int i = 0; i < octaves; i++, x *= lacunarity, y *= lacunarity, amp *= gain)
                sum += (2 * Math.Abs(noise.Evaluate(x, y)) - 1) * amp;
            return sum;
        }

        //Sum of (1 - |n|)^2: sharp ridges
        public static double Ridge(Noise noise, double x, double y, int octaves, double lacunarity, double gain)
        {
            double sum = 0, amp = 1;
            for (int i = 0; i < octaves; i++, x *= lacunarity, y *= lacunarity, amp *= gain)
            {
                double n = 1 - Math.Abs(noise.Evaluate(x, y));
                sum += n * n * amp;
            }
            return sum;
        }

        //Jordan turbulence (after Giliam de Carpentier): squared octaves, the later ones warped and damped by the
        //derivatives summed so far. gain1 is the amplitude of the second octave, gain the falloff after it
        public static double Jordan(IDerivativeNoise noise, double x, double y, int octaves, double lacunarity, double gain1, double gain,
            double warp0, double warp, double damp0 = 1.0, double damp = 0.8, double dampScale = 1.0)
        {
            double n = noise.Evaluate(x, y, out double dx, out double dy);
            double sum = n * n;
            double warpX = warp0 * n * dx, warpY = warp0 * n * dy;
            double dampX = damp0 * n * dx, dampY = damp0 * n * dy;
            double amp = gain1, freq = lacunarity, dampedAmp = amp * gain;
            for (int i = 1; i < octaves; i++)
            {
                n = noise.Evaluate(x * freq + warpX, y * freq + warpY, out dx, out dy);
                sum += dampedAmp * n * n;
                warpX += warp * n * dx;
                warpY += warp * n * dy;
                dampX += damp * n * dx;
                dampY += damp * n * dy;
                freq *= lacunarity;
                amp *= gain;
                dampedAmp = amp * (1 - dampScale / (1 + dampX * dampX + dampY * dampY));
            }
            return sum;
        }
    }
}
