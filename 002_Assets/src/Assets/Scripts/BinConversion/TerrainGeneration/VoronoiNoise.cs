namespace MELDEVEXEngine.Noise
{
    /// <summary>
    /// 2D Voronoi (cellular) noise: distance to the nearest of the seeded feature points, one per unit cell
    /// </summary>
    public class VoronoiNoise : Noise
    {
        public VoronoiNoise(int seed) : base(seed)
        {
        }

        //-1 on a feature point, rising to 1 at a distance of one cell
        public override double Evaluate(double x, double y)
        {
            int cx = FastFloor(x), cy = FastFloor(y);
            double min = double.MaxValue;
            for (int i = cx - 1; i <= cx + 1; i++)
            {
                for (int j = cy - 1; j <= cy + 1; j++)
                {
                    double px = i + Hash(i, j) / 256.0 - x;
                    double py = j + Hash(j + 97, i + 31) / 256.0 - y;
                    double d = px * px + py * py;
                    if (d < min) min = d;
                }
            }
            return System.Math.Min(1.0, System.Math.Sqrt(min)) * 2 - 1;
        }
    }
}
