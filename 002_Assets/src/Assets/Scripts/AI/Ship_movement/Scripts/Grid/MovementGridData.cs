/*
 * Stores a grid's node array and extra neighbour pairs as a ScriptableObject asset, which
 * MovementGrid copies on Awake and overwrites when scanning or recalculating neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AncientWarfare3.ShipMovement
{
    public class MovementGridData : ScriptableObject
    {
        #region Field & Properties

        [SerializeField]
        private Node[] nodes;
        /// <summary>
        /// Each entry pairs two indices into nodes; neighbour calculation links x and y in both
        /// directions.
        /// </summary>
        [SerializeField]
        private List<Vector2Int> customNeighbours;

        public Node[] Nodes {
            get { return nodes; }
            set { nodes = value; }
        }
        public List<Vector2Int> CustomNeighbours {
            get { return customNeighbours; }
            set { customNeighbours = value; }
        }
        #endregion
    }
}
