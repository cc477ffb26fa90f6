/*
 * Stores a path as the full node list plus a shorter list of waypoints, each pointing into that
 * list by index. AddWaypoint appends the simplified points. FillPath then inserts evenly spaced
 * waypoints, marked isFill, wherever consecutive indices skip nodes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class LandMovementPath
{
    [SerializeField, Readonly] private List<LandMovementSystemNode> realNodes;
    [SerializeField, Readonly] private List<Waypoint> wayPoints;

    public int Count => wayPoints.Count;
    public List<Waypoint> Waypoints => wayPoints;
    public List<LandMovementSystemNode> RealNodes => realNodes;

    public LandMovementPath(List<LandMovementSystemNode> realNodes)
    {
        this.realNodes = realNodes;
        wayPoints = new List<Waypoint>();
    }

    public void AddWaypoint(Vector3 pos, int index)
    {
        Waypoint waypoint;
        waypoint.worldPos = pos;
        waypoint.index = index;
        waypoint.isFill = false;
        wayPoints.Add(waypoint);
    }

    public Vector3 this[int index]
    {
        get => wayPoints[index].worldPos;
    }

    public LandMovementSystemNode NodeFromWPIndex(int index)
    {
        return realNodes[wayPoints[index].index];
    }

    public void FillPath()
    {
        for (int i = 0; i < wayPoints.Count - 1; i++)
        {
            // e.g. indices 2 and 5 leave a gap of 2, so points at 1/3 and 2/3 of the way are
            // inserted, and i steps past them so they are not examined again.
            int iDiff = wayPoints[i + 1].index - wayPoints[i].index - 1;

            if (iDiff > 0)
            {
                int index = i;
                var diff = wayPoints[index + 1].worldPos - wayPoints[index].worldPos;
                for (int f = 0; f < iDiff; f++)
                {
                    wayPoints.Insert(index + 1 + f, new Waypoint(wayPoints[index].worldPos + diff * ((f + 1) / (float)(iDiff + 1f)), index + 1 + f));
                    i++;
                }
            }
        }
    }

    public void Clear()
    {
        realNodes.Clear();
        wayPoints.Clear();
    }

    [Serializable]
    public struct Waypoint
    {
        public Vector3 worldPos;
        public int index;
        public bool isFill;

        public Waypoint(Vector3 worldPos, int index)
        {
            this.worldPos = worldPos;
            this.index = index;
            this.isFill = true;
        }
    }
}
