using System.Collections.Generic;
using System;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace AncientWarfare3.ShipMovement
{
    /// <summary>
    /// Diese Klasse hält alle Daten des Schiffsgrids she centralized.
    /// Sie läuft weitester nicht abhängig von den GridObjects(MovementGrid-Komponent).
    /// </summary>
    public class MovementGrid2D : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Holds only the grid from the most recent GenerateGrid call.
        /// </summary>
        private static MovementGrid2D instance;
        // Die Auflösung des Sichtfeldes in einem Raster von 0-x.
        private const float resolution = 2.5f;
        /// <summary>
        /// Row stride of the nodes array.
        /// </summary>
        private int size;
        // die Größe der Cellen im Raster.
        private float scale;
        // Länge von nodes Array. Optimierung zu Pathfindung.
        private int nodeLength;
        // Sichtfeld.
        private Node2D[] nodes;
        
        // Die Public felder können aufgrund der senderverhalten der Operationen nur gelesen
        // und nicht geschriben werden auf anderen Threads! (reads sind Thread-safe)
        public static MovementGrid2D Instance {
            get { return instance; }
        }

        public Node2D[] Nodes {
            get { return nodes; }
        }
        private Thread thread;
        private bool stopThread;
        /// <summary>
        /// Seconds of work for the last finished job, excluding sleep.
        /// </summary>
        private float threadTime;
        public float ThreadTime {
            get { return threadTime; }
        }
        
        // Minimale Iterationen pro Sekunde
        private const int minIterationsPerSeconds = 20;

        #endregion
        
        #region Struct
        /// <summary>
        /// Pfad-Findungs-Job der auf einem Seperaten Thread im Hintergrund auf einen 
        /// Prozessor berechnet wird.
        /// </summary>
        public struct MovementGrid2DJob {
            /// <summary>
            /// A default job has a null ship, which DoWork treats as no job.
            /// </summary>
            public Ship ship;
            public Vector3 start;
            public Vector3 target;

            /// <summary>
            /// 3-Parameter Konstruktor.
            /// </summary>
            /// <param name="ship"> Schiff des Jobs. </param>
            /// <param name="start"> Start Koordinate ud </param>
            /// <param name="target"> Ziel Koordinate. </param>
            public MovementGrid2DJob(Ship ship, Vector3 start, Vector3 target)
            {
                this.ship = ship;
                this.start = start;
                this.target = target;
            }
        }
        #endregion
        // Job Liste
        private List<MovementGrid2DJob> jobList = new List<MovementGrid2DJob>();
        // Thread-safe Job Lock objekt.
        private object jobListLock = new object();

        #region UnityMethoden
        
        /// <summary>
        /// Konstruktor. Stoppt den Thread der vorherigen Instanz.
        /// </summary>
        public MovementGrid2D()
        {
            if (instance != null)
            {
                // The previous worker checks this flag once per loop pass, so it finishes its
                // current pass before exiting.
                instance.stopThread = true;
            }
        }
        
        /// <summary>
        /// Stoppt den Worker-Thread.
        /// </summary>
        private void OnDestroy()
        {
            // The worker checks this flag and exits after its current pass.
            stopThread = true;
        }
        #endregion

        #region Methoden
        public static void GenerateGrid(ref TerrainHeightmap heightmap) {
            if (instance != null) {
                // Destroying the old object triggers its OnDestroy, which stops its worker thread.
                Destroy(instance.gameObject);
            }

            GameObject gObj = new GameObject("MovementGrid2D");
            instance = gObj.AddComponent<MovementGrid2D>();

            int size = heightmap.Size + 1;
            int x_len = heightmap.shipNodes.GetLength(0);
            int y_len = heightmap.shipNodes.GetLength(1);
            Node2D[] nodes = new Node2D[x_len * y_len];
            List<int> neighbourList = new List<int>();
            for (int x = 0; x < x_len; x++) {
                for (int y = 0; y < y_len; y++) {
                    if (heightmap.shipNodes[x, y] == null) {
                        continue;
                    }
                    if (x + 1 < x_len) {
                        if (heightmap.shipNodes[x + 1, y] != null) {
                            neighbourList.Add((x + 1) * size + (y));
                        }
                    }
                    if (x - 1 >= 0) {
                        if (heightmap.shipNodes[x - 1, y] != null) {
                            neighbourList.Add((x - 1) * size + (y));
                        }
                    }
                    if (y + 1 < y_len) {
                        if (heightmap.shipNodes[x, y + 1] != null) {
                            neighbourList.Add(x * size + (y + 1));
                        }
                    }
                    if (y - 1 >= 0) {
                        if (heightmap.shipNodes[x, y - 1] != null) {
                            neighbourList.Add(x * size + (y - 1));
                        }
                    }
                    if (x + 1 < x_len && y + 1 < y_len) {
                        if (heightmap.shipNodes[x + 1, y + 1] != null) {
                            neighbourList.Add((x + 1) * size + (y + 1));
                        }
                    }
                    if (x - 1 >= 0 && y + 1 < y_len) {
                        if (heightmap.shipNodes[x - 1, y + 1] != null) {
                            neighbourList.Add((x - 1) * size + (y + 1));
                        }
                    }
                    if (x + 1 < x_len && y - 1 >= 0) {
                        if (heightmap.shipNodes[x + 1, y - 1] != null) {
                            neighbourList.Add((x + 1) * size + (y - 1));
                        }
                    }
                    if (x - 1 >= 0 && y - 1 >= 0) {
                        if (heightmap.shipNodes[x - 1, y - 1] != null) {
                            neighbourList.Add((x - 1) * size + (y - 1));
                        }
                    }
                    // Cells are stored at x * size + y, the same layout the neighbour indices
                    // above use; with size 5, cell (2,3) lands at 13. The heightmap's own Node2D
                    // objects are stored, so Neighbours set here are also seen through
                    // heightmap.shipNodes.
                    nodes[x * size + y] = heightmap.shipNodes[x, y];
                    nodes[x * size + y].Neighbours = neighbourList.ToArray();
                    neighbourList.Clear();
                }
            }

            instance.nodes = nodes;
            instance.size = size;
            instance.scale = 3;
            instance.nodeLength = nodes.Length;
            instance.thread = new Thread(instance.DoWork);
            // A background thread does not keep the process running once the game exits.
            instance.thread.IsBackground = true;
            instance.thread.Name = "MovementGrid2D_Instance_WorkerThread";
            instance.thread.Start();
        }
        
        /// <summary>
        /// Pathfinding Plattform.
        /// </summary>
        /// <param name="start"> Start position </param>
        /// <param name="target"> Ziel position </param>
        /// <param name="requestedObject"> Object das requestet. </param>
        /// <returns> Die List an Vektoren des Pfades. </returns>
        public List<Vector3> CalcPath(Vector3 start, Vector3 target, Ship requestedObject) {
            Node2D startNode = NodeFromPos(start);
            Node2D targetNode = NodeFromPos(target);

            // A missing start or target cell, or a blocked target, gives an empty list. An empty
            // open list with no route gives null.
            if (startNode == null || targetNode == null || !targetNode.isFree) {
                return new List<Vector3>();
            }

            var openList = new List<Node2D>();
            var closedList = new HashSet<Node2D>();

            openList.Add(startNode);
            // Solange open-list nicht leer ist.
            while (openList.Count > 0) {
                Node2D currentNode = openList[0];
                for (int i = 1; i < openList.Count; i++) {
                    if (openList[i].f < currentNode.f || openList[i].f == currentNode.f) {
                        // Picks the lowest f. On equal f, the node with the smaller h wins, and on
                        // a full tie the earlier node in the list stays.
                        if (openList[i].f < currentNode.f || openList[i].h < currentNode.h) {
                            currentNode = openList[i];
                        }
                    }
                }
                // unter-prozess des A* algorithmus. 
                openList.Remove(currentNode);
                closedList.Add(currentNode);
                
                // Falls targetNode erweicht zurückgebe pfad von ziel -> start
                if (currentNode == targetNode) {
                    return RetracePath(currentNode, startNode);
                }

                // teste für alle adjacent nodes.
                for (int i = 0; i < currentNode.Neighbours.Length; i++) {
                    // falls noch is offen list dann weiter
                    if (!nodes[currentNode.Neighbours[i]].isFree || closedList.Contains(nodes[currentNode.Neighbours[i]])) {
                        continue;
                    }

                    // Cost is the step distance plus the node's static penalty, plus 50 when the
                    // node is inside another ship's rotation radius. Occupied water is still
                    // passable, only dearer.
                    int weight = currentNode.g + Node2D.Distance(currentNode, nodes[currentNode.Neighbours[i]]) + nodes[currentNode.Neighbours[i]].staticPenalty + GetPenaltyAtPoint(nodes[currentNode.Neighbours[i]].x, nodes[currentNode.Neighbours[i]].y, requestedObject);
                    if (weight < nodes[currentNode.Neighbours[i]].g || !openList.Contains(nodes[currentNode.Neighbours[i]])) {
                        nodes[currentNode.Neighbours[i]].g = weight;
                        nodes[currentNode.Neighbours[i]].h = Node2D.Distance(nodes[currentNode.Neighbours[i]], targetNode);
                        nodes[currentNode.Neighbours[i]].parent = currentNode;

                        if (!openList.Contains(nodes[currentNode.Neighbours[i]])) {
                            openList.Add(nodes[currentNode.Neighbours[i]]);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Zurrückverfolgung der Pfades von Ende->anfang.
        /// </summary>
        /// <param name="currentNode"> Aktuelle Node. </param>
        /// <param name="startNode"> Start-Node.</param>
        /// <returns> Die Route der vergangenen Nodes. </returns>
        private List<Vector3> RetracePath(Node2D currentNode, Node2D startNode) {
            List<Vector3> path = new List<Vector3>();
            // The start node is left out and the target comes last. If start equals target, the
            // path is empty.
            while (currentNode != startNode) {
                path.Add(currentNode.GlobalPosition);
                currentNode = currentNode.parent;
            }

            path.Reverse();

            return path;
        }

        /// <summary>
        /// Methode um die Pfadfindungs-Penalty zu berechnen.
        /// penalty > costs to alternative paths > returnPenalty > isCoast
        /// </summary>
        /// <param name="x"> x-Koordinate des Dpaer Node. </param>
        /// <param name="z"> y-Koordinate des Dapr Node. I obwohl z-Koordinate. </param>
        /// <param name="requestedObject"> Unser Schiffsobjekt. </param>
        /// <returns> Die Penalty des Punktes. </returns>
        private int GetPenaltyAtPoint(float x, float z, Ship requestedObject) {
            for (int i = Ship.AllShips.Count - 1; i >= 0; i--) {
                if (Ship.AllShips[i] != null && Ship.AllShips[i] != requestedObject) {
                    // Strict less-than: a point exactly on the radius is not penalised. A ship at
                    // x 10, z 10 with radius 5 leaves the point (13, 14) at cost 0.
                    if (Convert.ToSingle(Math.Sqrt(Math.Pow(Ship.AllShips[i].CurrentPos.x - x, 2) + Math.Pow(Ship.AllShips[i].CurrentPos.z - z, 2))) < Ship.AllShips[i].rotationRadius) {
                        return 50;
                    }
                }
            }
            
            return 0;
        }

        /// <summary>
        /// Vektor -> Raster umrechnungsfunktion.
        /// </summary>
        /// <param name="pos"> Position im 3D-Raum </param>
        /// <returns> Node im Raster? </returns>
        private Node2D NodeFromPos(Vector3 pos) {
            // Rounds world x and z to the nearest cell, then applies the x * size + z layout. With
            // scale 3, pos (7, 0, 4.4) gives 2 * size + 1. Indices outside the array give null.
            int index = Mathp.RoundToInt(pos.x / scale) * size + Mathp.RoundToInt(pos.z / scale);
            if (index < 0 || index >= nodeLength)
            {
                return null;
            }
            return nodes[index];
        }

        /// <summary>
        /// Methode um Node der nahe zur Küste ist dieses Objekts zu finden.
        /// </summary>
        /// <param name="pos"> Position des Objekts </param>
        /// <param name="ownShip"> Own ship </param>
        /// <param name="otherShips"> Liste der anderen schiffe </param>
        /// <returns> node zurück </returns>
        public Node2D GetCoastNode(Vector3 pos, Ship ownShip, List<Ship> otherShips) {
            float bestDistance = float.PositiveInfinity;
            int index = -1;
            for (int i = 0; i < nodes.Length; i++) {
                // Cells without a heightmap node stay null in the array.
                if (nodes[i] == null) {
                    continue;
                }
                if (nodes[i].isCoast) {
                    bool blocked = false;
                    for (int j = 0; j < otherShips.Count; j++) {
                        if (otherShips[j].HasCoastTarget) {
                            // Skips coast nodes closer to another ship's coast target than the two
                            // rotation radii added together, so two ships do not choose
                            // overlapping landing spots.
                            if (Vector3.Distance(otherShips[j].CoastTargetNode.GlobalPosition, nodes[i].GlobalPosition) < otherShips[j].rotationRadius + ownShip.rotationRadius) {
                                blocked = true;
                                break;
                            }
                        }
                    }
                    if (blocked) {
                        continue;
                    }
                    float distance = Vector3.Distance(nodes[i].GlobalPosition, pos);
                    if (distance < bestDistance) {
                        index = i;
                        bestDistance = distance;
                    }
                }
            }
            if (index != -1) {
                return nodes[index];
            }
            // Null when no free coast node exists.
            return null;
        }

        /// <summary>
        /// Methode um einen Job zur Thread bearbeitung hinzufügen.
        /// </summary>
        /// <param name="job"> Job </param>
        public void AddJob(MovementGrid2DJob job) {
            lock (jobListLock) {
                var found = false;
                    
                for (int i = 0; i < jobList.Count; i++) {
                    // Each ship has at most one pending job. A newer request replaces the old one
                    // in its queue slot, so only the latest target is computed.
                    if (jobList[i].ship == job.ship) {
                        jobList[i] = job;
                        found = true;
                    }
                }

                if (!found) {
                    jobList.Add(job);
                }
            }
        }

        /// <summary>
        /// Thread-Subroutine zur Berechnung.
        /// </summary>
        private void DoWork() {
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            MovementGrid2DJob workingJob = new MovementGrid2DJob();
            int minElapsedMiliseconds = 50; // for safety use 50ms as basis
            
            while (!stopThread) {
                try {
                    watch.Start();

                    // The lock is needed because AddJob writes the same list from other threads.
                    lock (jobListLock) { // lock to safely remove the first element
                        if (jobList.Count != 0) {
                            // execute pathfinding and remove job from list
                            workingJob = jobList[0];
                            jobList.RemoveAt(0);
                        }
                    }

                    // falls kein gültiges object => nächste iteration
                    if (workingJob.ship == null)
                    {
                        watch.Reset();
                        Thread.Sleep(minElapsedMiliseconds);
                        continue;
                    }

                    // calculate path
                    workingJob.ship.UpdatePath(CalcPath(workingJob.start, workingJob.target, workingJob.ship));
                    // Clearing the job gives it a null ship, so the next pass sleeps unless a new
                    // job was taken and does not rerun this one.
                    workingJob = new MovementGrid2DJob();
                    
                    // The watch stops before the sleep, so threadTime holds only the work time, in
                    // seconds.
                    watch.Stop();
                    int elapsedMilliseconds = (int) watch.ElapsedMilliseconds;
                    // Every pass with a job takes at least 50 ms, so at most about 20 paths are
                    // computed per second.
                    if (elapsedMilliseconds < minElapsedMiliseconds) {
                        Thread.Sleep(minElapsedMiliseconds - elapsedMilliseconds); // wait min amount
                    }
                    threadTime = watch.ElapsedMilliseconds / 1000f;
                    watch.Reset();
                } catch (Exception e) {
                    Debug.LogError("MovementGrid2D Worker Thread crashed!");
                    Debug.LogError("[MovementGrid2D] " + e.Message + "\n" + e.StackTrace);
                    // Leaving the loop ends the worker thread, and no queued jobs run after that
                    // until GenerateGrid starts a new thread.
                    break; // just in case but should not happen
                }
            }
        }
        #endregion
    }
}
