/*
 * Builds a standalone GameObject whose LineRenderer draws a closed, single-colour circle in its
 * local XZ plane. All circles share one lazily created Sprites/Default material. Callers own the
 * returned object and place or parent it themselves.
 */
using UnityEngine;

public class CircleRenderer
{
    private static Material spriteDefaultMaterial;
    private static bool init = false;
    private static void INIT()
    {
        if (init)
        {
            return;
        }
        // The material is made once and reused through sharedMaterial, so circles don't each
        // create their own.
        init = true;
        spriteDefaultMaterial = new Material(Shader.Find("Sprites/Default"));
    }

    public static GameObject GetCircleObject(float radius, int resolution, float thickness, Color color)
    {
        INIT();
        GameObject o = new GameObject("Circle");
        var lineRenderer = o.AddComponent<LineRenderer>();
        lineRenderer.startWidth = thickness;
        lineRenderer.endWidth = thickness;
        lineRenderer.sharedMaterial = spriteDefaultMaterial;
        lineRenderer.useWorldSpace = false;
        lineRenderer.loop = true;
        lineRenderer.alignment = LineAlignment.View;
        var gradient = new Gradient();
        gradient.colorKeys = new GradientColorKey[]
        {
            new GradientColorKey(color, 0f),
            new GradientColorKey(color, 1f),
        };
        lineRenderer.colorGradient = gradient;

        // The points are spaced at equal angles, and loop joins the last point to the first. For
        // example, resolution 4 places points at 0, 90, 180 and 270 degrees: (r,0,0), (0,0,r),
        // (-r,0,0) and (0,0,-r).
        lineRenderer.positionCount = resolution;
        float angle = 360f / resolution;
        float currentAngle = 0;
        for (int i = 0; i < resolution; i++)
        {
            lineRenderer.SetPosition(i, new Vector3(radius * Mathf.Cos(currentAngle * Mathf.Deg2Rad),
                                                            0,
                                                            radius * Mathf.Sin(currentAngle * Mathf.Deg2Rad)));
            currentAngle += angle;
        }

        return o;
    }
}
