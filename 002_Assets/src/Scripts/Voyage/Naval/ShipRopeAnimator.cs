/*
 * Animates a rope as a six-point line along a quadratic Bezier curve. The curve runs from startPos
 * to targetPos, bending toward a control point 7.5 units above the midpoint. Each Update adds
 * deltaTime / duration to t, so the rope reaches its target after duration seconds of calls.
 * Progress exposes t, which is not clamped at 1.
 */
using UnityEngine;

public class ShipRopeAnimator
{
    private LineRenderer lr;
    private float duration = 0f, t = 0f;

    private Vector3 startPos, targetPos;

    public float Progress { get { return this.t; } }

    public ShipRopeAnimator(LineRenderer lr, float duration)
    {
        this.lr = lr;
        this.duration = duration;
    }

    public void Update(Vector3 startPos, Vector3 targetPos)
    {
        this.t += Time.deltaTime / duration;
        this.lr.positionCount = 6;

        this.lr.SetPosition(0, startPos);
        // The points sample the curve at 0.2, 0.4, 0.5, 0.8 and 1 times t, so the whole rope grows
        // toward the target. With a duration of 2 and 1 second elapsed, t is 0.5 and the last
        // point is at the apex, 3.75 above the midpoint.
        this.lr.SetPosition(1, GetQuadraticCoordinates(startPos, targetPos, startPos + ((targetPos - startPos) * 0.5f) + (Vector3.up * 7.5f), t * 0.2f));
        this.lr.SetPosition(2, GetQuadraticCoordinates(startPos, targetPos, startPos + ((targetPos - startPos) * 0.5f) + (Vector3.up * 7.5f), t * 0.4f));
        this.lr.SetPosition(3, GetQuadraticCoordinates(startPos, targetPos, startPos + ((targetPos - startPos) * 0.5f) + (Vector3.up * 7.5f), t * 0.5f));
        this.lr.SetPosition(4, GetQuadraticCoordinates(startPos, targetPos, startPos + ((targetPos - startPos) * 0.5f) + (Vector3.up * 7.5f), t * 0.8f));
        this.lr.SetPosition(5, GetQuadraticCoordinates(startPos, targetPos, startPos + ((targetPos - startPos) * 0.5f) + (Vector3.up * 7.5f), t));
    }

    private Vector3 GetQuadraticCoordinates(Vector3 p0, Vector3 p1, Vector3 c0, float t)
    {
        // The quadratic Bezier formula returns p0 at t = 0 and p1 at t = 1.
        return (Mathf.Pow(1 - t, 2) * p0) + (2 * t * (1 - t) * c0) + (Mathf.Pow(t, 2) * p1);
    }
}
