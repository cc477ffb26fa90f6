using UnityEngine;

// 3D helpers for ballistic shots, angles around an axis and curves.
public static class Math3D
{
    // Start velocity that carries a body from start to target in time seconds under Physics.gravity
    public static Vector3 TrajectoryVelocity(Vector3 start, Vector3 target, float time)
    {
        if (time < 0.01f) time = 0.01f;
        return (target - start) / time - Physics.gravity * (0.5f * time);
    }

    // Direction (and its elevation in degrees) to shoot at speed so the shot falls onto target; false if out of reach
    public static bool GetTrajectoryDirection(Vector3 start, float speed, Vector3 target, float gravity, out float angle, out Vector3 direction)
    {
        Vector3 flat = new Vector3(target.x - start.x, 0f, target.z - start.z);
        float d = flat.magnitude, h = target.y - start.y, v2 = speed * speed;
        float disc = v2 * v2 - gravity * (gravity * d * d + 2f * h * v2);
        angle = 0f;
        direction = Vector3.zero;
        if (disc < 0f || speed <= 0f) return false;
        float rad = d > 0.0001f ? Mathf.Atan((v2 - Mathf.Sqrt(disc)) / (gravity * d)) : (h >= 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f);
        angle = rad * Mathf.Rad2Deg;
        direction = (d > 0.0001f ? flat / d : Vector3.zero) * Mathf.Cos(rad) + Vector3.up * Mathf.Sin(rad);
        return true;
    }

    // Signed angle in degrees from one direction to another, seen around axis
    public static float SignedAngleAroundAxis(Vector3 from, Vector3 to, Vector3 axis)
    {
        axis = axis.normalized;
        from -= axis * Vector3.Dot(from, axis);
        to -= axis * Vector3.Dot(to, axis);
        return Mathf.Atan2(Vector3.Dot(axis, Vector3.Cross(from, to)), Vector3.Dot(from, to)) * Mathf.Rad2Deg;
    }

    // Bezier curve through the first and last point, shaped by the others; smoothness points per input point
    public static Vector3[] SmoothCurve(Vector3[] points, float smoothness)
    {
        if (points == null || points.Length < 3) return points;
        int count = points.Length * Mathf.Max(1, Mathf.RoundToInt(smoothness));
        Vector3[] curve = new Vector3[count];
        Vector3[] work = new Vector3[points.Length];
        for (int c = 0; c < count; c++)
        {
            float t = (float)c / (count - 1);
            points.CopyTo(work, 0);
            for (int j = work.Length - 1; j > 0; j--)
                for (int i = 0; i < j; i++)
                    work[i] = work[i] * (1f - t) + work[i + 1] * t;
            curve[c] = work[0];
        }
        return curve;
    }
}
