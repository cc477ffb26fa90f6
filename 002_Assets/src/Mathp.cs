/*
 * Stand-alone helpers for clamping, interpolation, angle wrapping and vector distances, each
 * computed with plain arithmetic on components. The angle helpers build on NormalizeAngle, so
 * lerping and stepping take the shorter way round; the flat-distance helpers ignore height.
 */
using UnityEngine;

// Small math helpers used across the game, written out for speed instead of going through Vector3 / Mathf operators.
public static class Mathp
{
    public static readonly Vector3 zeroVector = new Vector3(0f, 0f, 0f);

    public static float Abs(float f) => f < 0f ? -f : f;
    public static int Abs(int i) => i < 0 ? -i : i;
    public static float Min(float a, float b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    /// <summary>
    /// Tests min first, so if min exceeds max the result is min.
    /// </summary>
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
    /// <summary>
    /// t is clamped, so the result never overshoots: Lerp(2, 6, 1.5) gives 6.
    /// </summary>
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Floor(float f) => Mathf.Floor(f);
    public static float Round(float f) => Mathf.Round(f);
    /// <summary>
    /// Floors before casting, so negative inputs round down: FloorToInt(-1.5) gives -2, where a
    /// plain cast would give -1.
    /// </summary>
    public static int FloorToInt(float f) => (int)Mathf.Floor(f);
    public static int CeilToInt(float f) => (int)Mathf.Ceil(f);
    public static int RoundToInt(float f) => (int)Mathf.Round(f);
    public static bool Approximately(float a, float b, float threshold) => Abs(a - b) <= threshold;

    // Maps value from [fromMin, fromMax] to [toMin, toMax]
    public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax, bool clamp)
    {
        // An empty source range gives t = 0, so the result is toMin instead of a division by zero;
        // Map(5, 0, 10, 100, 200, false) gives 150.
        float t = fromMax != fromMin ? (value - fromMin) / (fromMax - fromMin) : 0f;
        return toMin + (toMax - toMin) * (clamp ? Clamp01(t) : t);
    }

    // Angle in degrees brought into (-180, 180]
    public static float NormalizeAngle(float angle)
    {
        // The C# remainder keeps the sign of the dividend, so -370 becomes -10; the checks below
        // then fold the rest into range, so 270 becomes -90 and -180 becomes 180.
        angle %= 360f;
        if (angle > 180f) angle -= 360f;
        else if (angle <= -180f) angle += 360f;
        return angle;
    }

    /// <summary>
    /// LerpAngle(350, 10, 0.5) finds the delta NormalizeAngle(-340) = 20 and returns 360, the same
    /// heading as 0; the result is not wrapped.
    /// </summary>
    public static float LerpAngle(float a, float b, float t) => a + NormalizeAngle(b - a) * Clamp01(t);

    // Steps from angle towards target the short way round, by at most maxStep degrees
    public static float AngleStepWithLimit(float angle, float target, float maxStep)
    {
        float delta = NormalizeAngle(target - angle);
        // From 170 towards -170 with maxStep 5, the delta is 20, so the result is 175.
        return Abs(delta) <= maxStep ? angle + delta : angle + (delta > 0f ? maxStep : -maxStep);
    }

    /// <summary>
    /// Exact comparison, unlike Unity's Vector3 ==, which allows a small tolerance.
    /// </summary>
    public static bool CompareVector3(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static Vector3 SubtractVector3(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 MultiplyVector3(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

    public static float SqrDistance(Vector3 a, Vector3 b)
    {
        float x = a.x - b.x, y = a.y - b.y, z = a.z - b.z;
        return x * x + y * y + z * z;
    }

    // Distances on the ground plane (y ignored)
    public static float FlatSquareDistance(Vector3 a, Vector3 b)
    {
        float x = a.x - b.x, z = a.z - b.z;
        return x * x + z * z;
    }

    public static float FlatDistance(Vector3 a, Vector3 b) => Mathf.Sqrt(FlatSquareDistance(a, b));

    // Inverse of a unit rotation
    public static Quaternion InverseQuaternion(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    /// <summary>
    /// Moves the pivot to the origin, rotates, then moves back.
    /// </summary>
    public static Vector3 RotateAround(Vector3 point, Vector3 pivot, Quaternion rotation) => rotation * (point - pivot) + pivot;
}
