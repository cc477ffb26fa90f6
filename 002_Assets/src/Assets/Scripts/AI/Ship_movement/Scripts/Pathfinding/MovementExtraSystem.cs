using UnityEngine;

namespace AncientWarfare3.ShipMovement
{
    /// <summary>
    /// Task-Struct die an eine Thread queue weitergegeben werden kann, um die Aufgaben
    /// in Reihenfolge abarbeiten zu könen und in eigene Threads.
    /// </summary>
    public struct NavigationTask {
        /// <summary>
        /// The struct is copied whenever it is passed or queued, so changing a copy leaves the
        /// queued task unchanged.
        /// </summary>
        public int id;
        public MovementAgent agent;
        public Node startNode;
        public Node targetNode;

        /// <summary>
        /// 4-Paramater Konstruktor.
        /// </summary>
        /// <param name="id"> ID. </param>
        /// <param name="agent"> Agent. </param>
        /// <param name="startNode"> Start node </param>
        /// <param name="targetNode"> Ziel node</param>
        public NavigationTask(int id, MovementAgent agent, Node startNode, Node targetNode) {
            // A struct constructor must assign every field before returning.
            this.id = id;
            this.agent = agent;
            this.startNode = startNode;
            this.targetNode = targetNode;
        }
    }
}
