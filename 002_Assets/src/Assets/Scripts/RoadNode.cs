/*
 * Marks a point on a road, keeping its road and point indices and showing them counted from 1 in a
 * text label.
 */
using TMPro;
using UnityEngine;

public class RoadNode : MonoBehaviour
{
    public int roadIndex;
    public int pointIndex;

    public TextMeshPro text;

    public void SetRoadPointIndex(int roadIndex, int pointIndex)
    {
        this.roadIndex = roadIndex;
        this.pointIndex = pointIndex;

        text.SetText($"Road {roadIndex + 1} - {pointIndex + 1}");
    }
}
