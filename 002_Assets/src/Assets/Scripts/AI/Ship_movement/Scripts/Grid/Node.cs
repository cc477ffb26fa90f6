/*
 * Holds one point of a ship's movement grid: local coordinates, free flag and neighbour indices,
 * which serialize, plus grid links and search fields, which don't. GlobalDistance maps both nodes
 * through their own grid's local-to-world matrix, so nodes of different grids compare in world
 * space.
 */
using System;
using UnityEngine;

namespace AncientWarfare3.ShipMovement
{
    /// <summary>
    /// A point of a ship's MovementGrid, in the ship's local space.
    /// </summary>
    [Serializable]
    public class Node
    {
        public float x;
        public float y;
        public float z;
        public bool isFree;
        public int[] Neighbours;

        [NonSerialized] public MovementGrid movementGrid;
        [NonSerialized] public InterGridLink igl;

        // search state
        [NonSerialized] public float g;
        [NonSerialized] public float h;
        [NonSerialized] public Node parent;
        /// <summary>
        /// Computed on each read, so f always matches the current g and h.
        /// </summary>
        public float f => g + h;

        [NonSerialized] private bool hasFastPosition;
        [NonSerialized] private Vector3 fastPosition;

        public Node(float x, float y, float z, bool isFree, int[] neighbours)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.isFree = isFree;
            Neighbours = neighbours;
        }

        public Vector3 Position => new Vector3(x, y, z);

        // the local position, made once
        public Vector3 FastPosition
        {
            get
            {
                // The cache is never cleared, so x, y or z changed after the first read leave
                // FastPosition unchanged.
                if (!hasFastPosition)
                {
                    fastPosition = Position;
                    hasFastPosition = true;
                }
                return fastPosition;
            }
        }

        /// <summary>
        /// World distance between two nodes, also of different grids.
        /// </summary>
        public static float GlobalDistance(Node a, Node b)
        {
            // Both nodes need movementGrid set; being NonSerialized, deserialization does not
            // restore it.
            return Vector3.Distance(a.movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(a.FastPosition),
                b.movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(b.FastPosition));
        }
    }
}
