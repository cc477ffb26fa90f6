/*
 * Draws a circle of a given radius with a LineRenderer and leaves a small gap at the top, where a
 * sprite icon sits. Init must run once before SetRange, because it creates the LineRenderer and
 * the icon child that SetRange configures.
 */
using UnityEngine;

public class RangeCircle : MonoBehaviour {

    public Material material;

    private LineRenderer lr;
    public float width = 0.02f;

    public Color color;
    private Transform iconTransform;
    public Sprite icon;
    private float range;
    private int spacing = 5;
    
    private int steps = 360;

    private bool init;
    // Use this for initialization
    public void Init ()
    {
        if (init)
        {
            return;
        }
        init = true;

        // Turning -90° about X lays the local XY plane flat, so the circle drawn in XY lies on the
        // ground.
        transform.rotation = Quaternion.Euler(-90, 0, 0);

        lr = gameObject.AddComponent<LineRenderer>();

        var iconGameObject = new GameObject("Icon");
        iconGameObject.transform.SetParent(transform);
        iconTransform = iconGameObject.transform;

        var iconSpriteRenderer = iconGameObject.AddComponent<SpriteRenderer>();
        iconSpriteRenderer.sharedMaterial = material;
        iconSpriteRenderer.sprite = icon;
        iconSpriteRenderer.color = color;
    }

    public void SetRange(float range)
    {
        this.range = range;

        spacing = 6;
        if (range < 5)
            spacing = 8;

        lr.positionCount = steps - spacing;
        lr.useWorldSpace = false;

        lr.alignment = LineAlignment.TransformZ;
        lr.sharedMaterial = material;
        lr.widthMultiplier = width;
        lr.startColor = color;
        lr.endColor = color;

        // Starts half the gap past 90°. Example: spacing 6 starts at 93.5°, and 354 points 1°
        // apart end at 86.5°, leaving a 7° gap centered on local +Y, where the icon is placed.
        float angle = 90 + (spacing + 1) * 0.5f / steps * 360.0f;

        for (int i = 0; i < steps - spacing; i++)
        {
            lr.SetPosition(i, new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0) * range);
            angle += 360.0f / steps;
        }

        iconTransform.localRotation = Quaternion.identity;
        iconTransform.localPosition = new Vector3(0, range, 0);
        // InverseLerp clamps to 0..1: range 14 gives 16 / 32 = 0.5, and a range of 30 or more
        // gives full size.
        iconTransform.localScale = Vector3.one * Mathf.InverseLerp(-2, 30, range);
    }
}
