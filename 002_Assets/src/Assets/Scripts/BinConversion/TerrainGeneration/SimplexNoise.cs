namespace MELDEVEXEngine.Noise
{
    /// <summary>
    /// 2D simplex noise (Perlin's improved gradient noise on a triangle grid) with analytic derivatives
    /// </summary>
    public class SimplexNoise : Noise, IDerivativeNoise
    {
        private static readonly double F2 = 0.5 * (System.Math.Sqrt(3.0) - 1.0);
        private static readonly double G2 = (3.0 - System.Math.Sqrt(3.0)) / 6.0;
        private static readonly double[] gradients = { 1, 1, -1, 1, 1, -1, -1, -1, 1, 0, -1, 0, 0, 1, 0, -1 };

        public SimplexNoise(int seed) : base(seed)
        {
        }

        public override double Evaluate(double x, double y)
        {
            return Evaluate(x, y, out _, out _);
        }

        public double Evaluate(double x, double y, out double dx, out double dy)
        {
            //Skew to find the simplex cell, then unskew to get the distances to its three corners
            double s = (x + y) * F2;
            int i = FastFloor(x + s), j = FastFloor(y + s);
            double t = (i + j) * G2;
            double x0 = x - (i - t), y0 = y - (j - t);
            int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;

            double value = 0;
            dx = dy = 0;
            Corner(x0, y0, i, j, ref value, ref dx, ref dy);
            Corner(x0 - i1 + G2, y0 - j1 + G2, i + i1, j + j1, ref value, ref dx, ref dy);
            Corner(x0 - 1 + 2 * G2, y0 - 1 + 2 * G2, i + 1, j + 1, ref value, ref dx, ref dy);

            //Scale to about [-1, 1]
            dx *= 70;
            dy *= 70;
            return value * 70;
        }

        private void Corner(double x, double y, int i, int j, ref double value, ref double dx, ref double dy)
        {
            double t = 0.5 - x * x - y * y;
            if (t <= 0) return;
            int g = (Hash(i, j) & 7) * 2;
            double gx = gradients[g], gy = gradients[g + 1];
            double dot = gx * x + gy * y;
            double t2 = t * t, t4 = t2 * t2;
            value += t4 * dot;
            //d/dx (t^4 * dot) = -8 x t^3 dot + t^4 gx
            dx += -8 * t2 * t * dot * x + t4 * gx;
            dy += -8 * t2 * t * dot * y + t4 * gy;
        }
    }
}
