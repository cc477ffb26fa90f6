namespace MELDEVEXEngine.Noise
{
    /// <summary>
    /// A noise that also gives its partial derivatives (used for domain warping)
    /// </summary>
    public interface IDerivativeNoise
    {
        double Evaluate(double x, double y, out double dx, out double dy);
    }
}
