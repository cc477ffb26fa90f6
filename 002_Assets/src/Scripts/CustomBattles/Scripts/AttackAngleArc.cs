/*
 * Builds child objects: a line arc over the allowed attack angles, a second arc over the remaining
 * angles unless the allowed range covers the full circle, and an icon at the allowed arc's
 * midpoint. Angles are degrees from local forward (+z) towards +x, drawn at a fixed radius of two
 * units.
 */
using UnityEngine;

// Editor marker of the angles a unit may attack in (allowed arc) and may not (forbitten arc).
public class AttackAngleArc : MonoBehaviour
{
    public Material material;
    public Sprite attackAngleArcIcon;
    public Color allowedColor;
    public Color forbittenColor;

    private const float radius = 2f;

    // angleRange: the allowed angles in degrees from the unit's forward direction (x: min, y: max).
    public void GenerateSelf(Vector2 angleRange)
    {
        void DrawArc(string name, float from, float to, Color color)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = false;
            lr.sharedMaterial = material;
            lr.widthMultiplier = 0.1f;
            lr.startColor = color;
            lr.endColor = color;
            // About one point per 5 degrees plus one, and at least 2, so a 90 degree arc gets 19
            // points.
            int steps = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(to - from) / 5f) + 1);
            lr.positionCount = steps;
            for (int i = 0; i < steps; i++)
            {
                // Sine gives x and cosine gives z, so 0 degrees lies on local +z and 90 degrees on
                // +x.
                float a = Mathf.Lerp(from, to, i / (steps - 1f)) * Mathf.Deg2Rad;
                lr.SetPosition(i, new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * radius);
            }
        }

        DrawArc("Allowed", angleRange.x, angleRange.y, allowedColor);
        // The forbidden arc runs from the allowed end round to the start plus 360; for (-45, 45)
        // it spans 45 to 315.
        if (angleRange.y - angleRange.x < 360f)
            DrawArc("Forbitten", angleRange.y, angleRange.x + 360f, forbittenColor);

        var icon = new GameObject("Icon");
        icon.transform.SetParent(transform, false);
        float mid = (angleRange.x + angleRange.y) * 0.5f * Mathf.Deg2Rad;
        icon.transform.localPosition = new Vector3(Mathf.Sin(mid), 0, Mathf.Cos(mid)) * radius;
        var sr = icon.AddComponent<SpriteRenderer>();
        sr.sharedMaterial = material;
        sr.sprite = attackAngleArcIcon;
        sr.color = allowedColor;
    }
}
