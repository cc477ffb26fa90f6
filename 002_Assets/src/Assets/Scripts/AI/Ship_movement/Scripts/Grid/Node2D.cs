using UnityEngine;

namespace AncientWarfare3.ShipMovement
{
    /// <summary>
    /// A point of the sea grid of MovementGrid2D; x and y are the world x and z coordinates.
    /// </summary>
    public class Node2D
    {
        public float x;
        public float y;
        public bool isFree;
        public bool isCoast;
        public int staticPenalty;
        public int[] Neighbours;

        // search state
        public int g;
        public int h;
        public Node2D parent;
        /// <summary>
        /// Integer costs; g and h are set by the search, not by the constructor.
        /// </summary>
        public int f => g + h;

        public Node2D(float x, float y, bool isFree)
        {
            this.x = x;
            this.y = y;
            this.isFree = isFree;
        }

        // on the water surface
        public Vector3 GlobalPosition => new Vector3(x, 0f, y);

        /// <summary>
        /// Path cost between two nodes: ten per metre.
        /// </summary>
        public static int Distance(Node2D a, Node2D b)
        {
            float dx = a.x - b.x, dy = a.y - b.y;
            // Rounded to whole cost units: nodes 3 m and 4 m apart on x and y are 5 m apart, cost
            // 50.
            return Mathf.RoundToInt(Mathf.Sqrt(dx * dx + dy * dy) * 10f);
        }
    }
}
