using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace AncientWarfare3.ShipMovement
{
    public class MovementGrid : MonoBehaviour
    {
        #region UnityEditorFelder

        [Header("Data")]
        public MovementGridData gridData;
        
        [Header("Settings")] 
        public Bounds calculationBounds;
        [Range(0.1f, 5f)]
        public float stepSize = 0.5f;
        public Bounds[] redZoneBounds;
        public Collider[] redZoneColliders;
        public LayerMask hitDetectionLayer;
        public Collider[] detectionCollider;
        public float neighbourDetectionHeight = 0.3f;
        public bool visualizeSettings;

        [Header("Debug")]
        public bool visualizeNodes;
        public int indexLimiter;
        [DrawIfTrue("visualizeNodes")]
        public bool drawNeighbours;
        [DrawIfTrue("visualizeNodes")]
        public bool drawCustomNeighbours;

        [Header("Editing")]
        public bool editMode;

        [Header("Runtime debugging")]
        public bool animatePathfinding;

        // für Debugging Zwecke
        private Node _currentNode;
        [HideInInspector]
        public int _continuePathfinding;

        private Vector3 currentPos;
        private Quaternion currentRot;

        private Matrix4x4 localToWorldMatrix;
        public Vector3 CurrentPos {
            get { return currentPos; }
        }
        public Matrix4x4 LocalToWorldMatrix {
            get { return localToWorldMatrix; }
        }

        private float halfStepSize;
        private Transform t;
        private Node[] nodes;
        
        // verbundene Grids
        public static List<(MovementGrid, MovementGrid)> connectedGrids = new List<(MovementGrid, MovementGrid)>();

        private List<Node> _openList = new List<Node>();
        private List<Node> _closedList = new List<Node>();
        private List<Node> _retracePath = new List<Node>();

        #endregion

        #region Initialisierung

        /// <summary>
        /// Wird im Editor aufgerufen, wenn ein Attribut sich in 
        /// diesem Script ändert.
        /// </summary>
        private void OnValidate()
        {
            // wird ausgeführt, wenn sich ein exposed Attribut in diesem
            // Script im Inspector ändert
            if (calculationBounds.center.x != 0 ||
                calculationBounds.center.z != 0)
            {
                Debug.LogWarning(
                    "calculationBounds.center.x and calculationBounds.center.z have to be 0 to work as expected!");
            }
        }
        
        /// <summary>
        /// Überprüft ob zwei Schiffe miteinander verbunden sind.
        /// </summary>
        /// <param name="a"> Grid von Schiff A. </param>
        /// <param name="b"> Grid von Schiff B. </param>
        /// <returns> Ein boolean der angibt ob die Schiffe verbunden sind. </returns>
        public static bool GridsConnected(MovementGrid a, MovementGrid b)
        {       
            for(int i = 0; i < connectedGrids.Count; i++)
            {
                if((connectedGrids[i].Item1 == a && connectedGrids[i].Item2 == b) || (connectedGrids[i].Item1 == b && connectedGrids[i].Item2 == a))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Entfernt Grid nach Schiffssegment-Zerstörung
        /// aus der Liste der verbundenen Schiffe.
        /// </summary>
        /// <param name="grid"> Grid das zerstört wurde. </param>
        public static void RemoveConnectedGrid(MovementGrid grid)
        {
            for(int i = connectedGrids.Count - 1; i >= 0; i--)
            {
                //Wenn eines der beiden Schiffe, welche Verbunden sind, zerstört wird, entferne sie aus der Liste
                if (connectedGrids[i].Item1 == grid || connectedGrids[i].Item2 == grid)
                {
                    connectedGrids.RemoveAt(i);           
                }
            }
        }
        
        private void Awake()
        {
            connectedGrids.Clear();
            
            // cache values that are used all the time
            t = gameObject.transform;
            
            halfStepSize = stepSize * 0.5f;
            
            // Daten in Instanziierung kopieren, um andere Grids nicht zu verändern
            gridData = Instantiate(gridData);
            nodes = gridData.Nodes.Clone() as Node[];
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].movementGrid = this;
            }
        }
        
        #endregion

        #region BenutzerdefinierteMethoden

        /// <summary>
        /// Eigene Scan methode zum neu berechnen der Nodes (Gittereinträge).
        /// Könnte vermutlich optimiert werden, um Preformance zu erhöhen.
        /// Neuberechnung von Nodes wird benötigt, wenn Änderungen am
        /// Schiffssetup gemacht werden.
        /// </summary>
        [ContextMenu("Scan")]
        private void Scan()
        {
            if (redZoneBounds == null)
                redZoneBounds = new Bounds[0];

            if (redZoneColliders == null)
                redZoneColliders = new Collider[0];
            
            List<bool> isDetectionLayerActive = new List<bool>();
            for (int i = 0; i < detectionCollider.Length; i++)
            {
                isDetectionLayerActive.Add(detectionCollider[i].gameObject.activeInHierarchy);
                detectionCollider[i].gameObject.SetActive(true);
            }
            
            // convert all redZoneColliders to a bound
            Bounds[] b_redZoneColliders = new Bounds[redZoneColliders.Length];
            for (int i = 0; i < b_redZoneColliders.Length; i++)
            {
                b_redZoneColliders[i] = redZoneColliders[i].bounds;
                Vector3 size = b_redZoneColliders[i].size;
                size += new Vector3(0.5f, 0.5f, 0.5f);
                b_redZoneColliders[i].size = size;
                // transform bound to local transform
                Vector3 center = b_redZoneColliders[i].center;
                center = gameObject.transform.InverseTransformPoint(center);
                b_redZoneColliders[i].center = center;
            }
            Bounds[] red_zone_bounds_all = redZoneBounds.Concat(b_redZoneColliders).ToArray();

            Vector3 centerPos = gameObject.transform.position;

            Vector3 min = calculationBounds.min; // minimum Punkt von angegebener Bounding Box im Local-space
            Vector3 max = calculationBounds.max; // maximum Punkt von angegebener Bounding Box im Local-space
            float rangeCheck = stepSize * 2.0f;
            float offsetCheck = stepSize * 0.5f; // um für Vergleich nicht immer lokale Variable zu berechnen, cache variable
            Vector3 neighbourPos = Vector3.zero;
            Node[] oldNodes = gridData.Nodes;
            var nodeList = new List<Node>();
            for (float y = min.y; y < max.y; y += stepSize)
            {
                for (float x = min.x; x < max.x; x += stepSize)
                {
                    for (float z = min.z; z < max.z; z += stepSize)
                    {
                        // Idee: Wenn Ray das Schiffsobjekt trifft, aktuelle Position als Valides Grid-Element hinzufügen.
                        if (Physics.Raycast(centerPos + new Vector3(x, y, z), Vector3.down, out RaycastHit hit, // mit colliderlayer arbeiten

                            // weitere Parameter für Raycast
                            rangeCheck,
                            hitDetectionLayer))
                        {
                            // local point of raycast check
                            neighbourPos = hit.point - centerPos;

                            if (Array.IndexOf(detectionCollider, hit.collider) != -1)
                            {
                                bool closeNodeExists = false;
                                // check for doubled nodes
                                for (int i = 0; i < nodeList.Count; i++)
                                {
                                    if (Mathp.Approximately(nodeList[i].x, neighbourPos.x, offsetCheck) &&
                                        Mathp.Approximately(nodeList[i].y, neighbourPos.y, offsetCheck) &&
                                        Mathp.Approximately(nodeList[i].z, neighbourPos.z, offsetCheck))
                                    {
                                        closeNodeExists = true;
                                        break;
                                    }
                                }
                                if(!closeNodeExists)
                                {
                                    bool willBeAdded = true;

                                    for (int i = 0; i < red_zone_bounds_all.Length; i++)
                                    {
                                        if (red_zone_bounds_all[i].Contains(
                                            new Vector3(hit.point.x - centerPos.x, hit.point.y - centerPos.y, hit.point.z - centerPos.z)))
                                        {
                                            willBeAdded = false;
                                        }
                                    }

                                    if (willBeAdded)
                                    {
                                        nodeList.Add(new Node(
                                            hit.point.x - centerPos.x, 
                                            hit.point.y - centerPos.y, 
                                            hit.point.z - centerPos.z,
                                            
                                            true, null));

                                        // check if wasFreeInTheLastScan
                                        if (oldNodes != null)
                                        {
                                            for (int i = 0; i < oldNodes.Length; i++)
                                            {
                                                if (oldNodes[i].x == nodeList[nodeList.Count - 1].x &&
                                                    oldNodes[i].y == nodeList[nodeList.Count - 1].y &&
                                                    oldNodes[i].z == nodeList[nodeList.Count - 1].z)
                                                {
                                                    nodeList[nodeList.Count - 1].isFree = oldNodes[i].isFree;
                                                }
                                            }
                                        }
                                    }
                                }
                            } // raycast passed test
                        } // didHit
                    } // z
                } // x
            } // y

            print($"Scanned {nodeList.Count} nodes!");

            CalculateNeighbours(ref nodeList, centerPos, false);

            gridData.Nodes = nodeList.ToArray();
            
            // wieder originale Collidereinstellung setzen
            for (int i = 0; i < detectionCollider.Length; i++)
            {
                detectionCollider[i].gameObject.SetActive(isDetectionLayerActive[i]);
            }
        } // Scan

        /// <summary>
        /// Methode um die Nachbarn nach berechnung eines neuen
        /// Gittersystems neu zu berechnen.
        /// </summary>
        [ContextMenu("Recalculate Neighbours")]
        private void RecalculateNeighbours()
        {
            var nodeList = gridData.Nodes?.ToList();
            if (nodeList != null)
            {
                CalculateNeighbours(ref nodeList, gameObject.transform.position, false);
                gridData.Nodes = nodeList.ToArray();
            }
        }

        /// <summary>
        /// Setzt Grid-Nachbarn zurrück und entfernt customNeighbours.
        /// </summary>
        [ContextMenu("Reset Custom Neighbours")]
        private void ResetCustomNeighbours()
        {
            var nodeList = gridData.Nodes?.ToList();
            CalculateNeighbours(ref nodeList, gameObject.transform.position, true);
            gridData.Nodes = nodeList.ToArray();
            gridData.CustomNeighbours.Clear();

        }
        
        /// <summary>
        /// Methode um letzte custom Nach barn änderungen rückgängig machen.
        /// </summary>
        [ContextMenu("Undo Last Custom Neighbour")]
        private void UndoLastCustomNeighbour()
        {
            if (gridData.CustomNeighbours != null && gridData.CustomNeighbours.Count > 0)
            {
                gridData.CustomNeighbours.RemoveAt(gridData.CustomNeighbours.Count - 1);
            }
        }

        /// <summary>
        /// Kern Methode der Grid-Berechnung. Heißt sie füllt die Nodes-Array
        /// mit Node-Elementen, die Nachbarn haben könnten und überprüft die 
        /// Nachbar-Nodes.
        /// </summary>
        /// <param name="nodes"> Ausgabe-Pointer. </param>
        /// <param name="currentPos"> Position vom Schiffsobjekt. </param>
        /// <param name="ignoreCustomNeighbours"> Standard bei false, überspringt die Einbeziehung
        /// von Custom Neighbours. </param>
        private void CalculateNeighbours(ref List<Node> nodes, Vector3 currentPos, bool ignoreCustomNeighbours = false)
        {
            int neigboursCount = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                var neighbourList = new List<int>();
                for (int j = 0; j < nodes.Count; j++)
                {
                    if (i != j &&
                        Vector3.Distance(nodes[i].Position, nodes[j].Position) <= stepSize * 1.75f)
                    {
                        Vector3 direction = nodes[j].Position - nodes[i].Position;
                        if (!Physics.Raycast(currentPos + nodes[i].Position + Vector3.up * neighbourDetectionHeight,
                            direction,
                            direction.magnitude))
                        {
                            // no hit -> is neighbour
                            neighbourList.Add(j);
                            neigboursCount++;
                        }
                    }
                }
                nodes[i].Neighbours = neighbourList.ToArray();
            }

            if (!ignoreCustomNeighbours && gridData.CustomNeighbours != null)
            {
                for (int i = 0; i < gridData.CustomNeighbours.Count; i++)
                {
                    nodes[gridData.CustomNeighbours[i].x].Neighbours =
                        nodes[gridData.CustomNeighbours[i].x].Neighbours.Concat(new[]
                            {gridData.CustomNeighbours[i].y}).ToArray();
                    nodes[gridData.CustomNeighbours[i].y].Neighbours =
                        nodes[gridData.CustomNeighbours[i].y].Neighbours.Concat(new[]
                            {gridData.CustomNeighbours[i].x}).ToArray();
                }
            }

            print($"Detected {neigboursCount} neighbours!");
        }

        #endregion
        
        #region DebugMethoden (Gizmoz, Update, ...)

        /// <summary>
        /// Gizmoz methode zur Darstellung von Nodes, customNodes, neitherzonen etc.
        /// </summary>
        private void OnDrawGizmos ()
        {
            Vector3 centerPoint = gameObject.transform.position;
            
            // Gzimozs für die settings
            if (visualizeSettings)
            {
                Gizmos.matrix = Matrix4x4.TRS(centerPoint, 
                    gameObject.transform.rotation, Vector3.one);
                Gizmos.DrawWireCube(calculationBounds.center, calculationBounds.size);
                Gizmos.color = Color.red;
                for (int index = 0; index < redZoneBounds.Length; ++index)
                {
                    Gizmos.DrawWireCube(redZoneBounds[index].center, redZoneBounds[index].size);
                }
                Gizmos.color = Color.white;
                Gizmos.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
            }
            
            // visualize nodes
            if (visualizeNodes || editMode)
            {
                if (gridData != null && gridData.Nodes != null) 
                {
                    Gizmos.matrix = Matrix4x4.TRS(centerPoint, gameObject.transform.rotation, Vector3.one);
                    Vector3 size = new Vector3(0.1f, 0.1f, 0.1f);
                    for (int i = 0; i < indexLimiter && i < gridData.Nodes.Length; i++)
                    {
                        Gizmos.color = gridData.Nodes[i].isFree ? Color.white : Color.red; // default Color
                        
                        if (i == indexLimiter - 1)
                        {
                            Gizmos.color = Color.blue;
                        }
                        
                        Gizmos.DrawWireCube(gridData.Nodes[i].Position, size);               
                    }
                    Gizmos.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
                }
            }
            
            // für nachbarn
            if (visualizeNodes && drawNeighbours)
            {
                Gizmos.matrix = Matrix4x4.TRS(centerPoint, gameObject.transform.rotation, Vector3.one);
                Gizmos.color = Color.blue;
                for (int i = 0; i < gridData.Nodes.Length; i++)
                {
                    for (int j = 0; j < gridData.Nodes[i].Neighbours.Length; j++)
                    {
                        Gizmos.DrawLine(gridData.Nodes[i].Position, gridData.Nodes[gridData.Nodes[i].Neighbours[j]].Position);
                    }
                }
                
                // custom neighbours
                if (drawCustomNeighbours && gridData.CustomNeighbours != null)
                {
                    Gizmos.color = Color.green;
                    for (int i = 0; i < gridData.CustomNeighbours.Count; i++)
                    {
                        Gizmos.DrawLine(gridData.Nodes[gridData.CustomNeighbours[i].x].Position, gridData.Nodes[gridData.CustomNeighbours[i].y].Position);
                    }
                }
                
                Gizmos.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
            }
            // end custom neighbours
        }

        /// <summary>
        /// UpdateMethode.
        /// </summary>
        void Update()
        {
            currentPos = t.position;
            currentRot = t.rotation;
            
            localToWorldMatrix = t.localToWorldMatrix;
            
        }

        #endregion

        #region Pathfinding + weitere Methoden

        /// <summary>
        /// Methode zum berechnen eines Pfades.
        /// </summary>
        /// <param name="start"> Start-Node </param>
        /// <param name="target"> Ziel-Node </param>
        /// <returns> Enthält alle Nodes zum Ziel. </returns>
        public List<Node> CalcPath(Node start, Node target)
        {
            Node startNode = start;
            Node targetNode = target;
            
            // teste ob targetNode überhaupt existiert/begehbar ist
            if (!targetNode.isFree)
            {
                return new List<Node>();
            }
            
            // Algorithmus jetzt in A* geändert, da durch die Nodes, die am 
            // nächsten sind der Pfad möglichst wenig im Boden enden sollte.
            var openList = new List<Node>();
            var closedList = new HashSet<Node>();
            
            openList.Add(startNode);

            while (openList.Count > 0)
            {
                // wird durch A* weniger Deterministisch, da das
                // erste Element abgearbeitet wird, falls f von zwei
                // Nodes gleich sind    
                Node currentNode = openList[0];
                for (int i = 1; i < openList.Count; i++)
                {
                    if (openList[i].f < currentNode.f || openList[i].f == currentNode.f)
                    {
                        if (openList[i].f < currentNode.f || openList[i].h < currentNode.h)
                        {
                            currentNode = openList[i];
                        }
                    }
                }

                openList.Remove(currentNode);
                closedList.Add(currentNode);
                
                // debugging
                #if UNITY_EDITOR
                _closedList = closedList.ToList();
                _openList = openList;
                _retracePath = null;
                #endif
                
                if (currentNode == targetNode)
                {
                    return RetracePath(currentNode, startNode);
                }
                
                // actual check for currentNode
                for (int i = 0; i < currentNode.Neighbours.Length; i++)
                {
                    // like opengl::vaos
                    if (!currentNode.movementGrid.nodes[currentNode.Neighbours[i]].isFree ||
                        closedList.Contains(currentNode.movementGrid.nodes[currentNode.Neighbours[i]]))
                    {
                        continue;
                    }
                    
                    float currentPathCost = currentNode.g + Node.GlobalDistance(currentNode, currentNode.movementGrid.nodes[currentNode.Neighbours[i]]);
                    if (currentPathCost < currentNode.movementGrid.nodes[currentNode.Neighbours[i]].g ||
                        !openList.Contains(currentNode.movementGrid.nodes[currentNode.Neighbours[i]]))
                    {
                        currentNode.movementGrid.nodes[currentNode.Neighbours[i]].g = currentPathCost;
                        currentNode.movementGrid.nodes[currentNode.Neighbours[i]].h = Node.GlobalDistance(currentNode.movementGrid.nodes[currentNode.Neighbours[i]], targetNode);
                        currentNode.movementGrid.nodes[currentNode.Neighbours[i]].parent = currentNode;

                        if (!openList.Contains(currentNode.movementGrid.nodes[currentNode.Neighbours[i]]))
                        {
                            openList.Add(currentNode.movementGrid.nodes[currentNode.Neighbours[i]]);
                        }
                    }
                }
                
                // check for intergrid-linked nodes
                if (currentNode.igl != null && 
                    (!currentNode.igl.targetNode.isFree || closedList.Contains(currentNode.igl.targetNode)))
                {
                    continue;
                }
                
                if (currentNode.igl != null)
                {
                    float currentPathCost = currentNode.g + Node.GlobalDistance(currentNode, currentNode.igl.targetNode);
                    if (currentPathCost < currentNode.igl.targetNode.g ||
                        !openList.Contains(currentNode.igl.targetNode))
                    {
                        currentNode.igl.targetNode.g = currentPathCost;
                        currentNode.igl.targetNode.h =
                            Node.GlobalDistance(currentNode.igl.targetNode, targetNode);
                        currentNode.igl.targetNode.parent = currentNode;

                        if (!openList.Contains(currentNode.igl.targetNode))
                        {
                            openList.Add(currentNode.igl.targetNode);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retrace methode zur zurrückverfolgung des möglichst kuzren Pfades.
        /// </summary>
        /// <param name="currentNode"> Ziel-Node. </param>
        /// <param name="startNode"> Start-Node. </param>
        /// <returns> List mit allen Nodes des berechneten Pfades. </returns>
        private List<Node> RetracePath(Node currentNode, Node startNode)
        {
            var path = new List<Node>();
            while (currentNode != startNode)
            {
                path.Add(currentNode);
                currentNode = currentNode.parent;
            }

            path.Reverse();

            // debugging
#if UNITY_EDITOR
            _retracePath = path;
#endif
            return path;
        }

        /// <summary>
        /// Methode zum Matchen einer Position auf einem Gitterpunkt.
        /// </summary>
        /// <param name="pos"> Gegebene Position. </param>
        /// <returns> Den nächstgelegenen Node dieses Gitters. </returns>
        public Node PlaceOnGrid(Vector3 pos)
        {
            pos = Mathp.RotateAround(pos, currentPos, Mathp.InverseQuaternion(currentRot));
            pos -= currentPos;
            
            int index = 0;
            float bestDistance = Mathf.Infinity;
            float otherDistance = 0;
            // bruteforce iterating
            float x, y, z;
            float rangeCheck = 3.0f;
            for (int i = 1; i < nodes.Length; i++)
            {
                x = nodes[i].x - pos.x;
                z = nodes[i].z - pos.z;
                y = pos.y - nodes[i].y;
                if (x < 0)
                {
                    x *= -1;
                }
                if (z < 0)
                {
                    z *= -1;
                }
                if (y < 0)
                {
                    y *= -1;
                }
                if (x < rangeCheck && z < rangeCheck && y < rangeCheck)
                {
                    otherDistance = x + z + y;
                    if (otherDistance < bestDistance)
                    {
                        bestDistance = otherDistance;
                        index = i;
                    }
                }
            }
            return nodes[index];
        }
        
        /// <summary>
        /// Methode zur erzeugung des Pfades um Hindernisse.
        /// </summary>
        /// <param name="pos"> Ziel-Position. </param>
        /// <param name="node"> Node, der als Einstieigspunkt des Pfades dient. </param>
        /// <returns> Float-Wert, um wie viel versetzt die position liegt. </returns>
        public float GetNodeOffset(Vector3 pos, Node node)
        {
            pos = Mathp.RotateAround(pos, currentPos, Mathp.InverseQuaternion(currentRot));
            pos -= currentPos;
            return Vector3.Distance(pos, node.Position);
        }

        /// <summary>
        /// Neue Methode mit der einzelne Nodes mit anderen Schiffen
        /// verbunden werden können.
        /// </summary>
        /// <param name="interGridLink"> Intergrid link object. </param>
        public void AddInterGridLink(InterGridLink interGridLink)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i] == interGridLink.originNode)
                {
                    nodes[i].igl = interGridLink;
                }
            }
        }
        
        /// <summary>
        /// Gizmos zur DebugVisualization des Pfädfindungs anvas. Spielt eine
        /// Animation ab mit allen Node-zuständen die der Pfadfindungs-Algo-
        /// rithmus annimmt. Open/Closed-List, Backpropagate-Pass.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (animatePathfinding)
            {
                // draw retrace path
                if (_retracePath != null)
                {
                    Gizmos.color = Color.green;
                    for (int i = 0; i < _retracePath.Count; i++)
                    {
                        Gizmos.DrawCube(_retracePath[i].movementGrid.localToWorldMatrix.MultiplyPoint(_retracePath[i].Position), Vector3.one * 0.1f);
                    }
                }
                else
                {
                    // draw open list
                    Gizmos.color = Color.green;
                    for (int i = 0; i < _openList.Count; i++)
                    {
                        Gizmos.DrawCube(_openList[i].movementGrid.localToWorldMatrix.MultiplyPoint(_openList[i].Position), Vector3.one * 0.1f);
                    }
                    
                    // draw closed list
                    Gizmos.color = Color.black;
                    for (int i = 0; i < _closedList.Count; i++)
                    {
                        Gizmos.DrawCube(_closedList[i].movementGrid.localToWorldMatrix.MultiplyPoint(_closedList[i].Position), Vector3.one * 0.1f);
                    }
                }
                
                
                // draw current selected node
                Gizmos.color = Color.red;
                if (_currentNode != null)
                {
                    Gizmos.DrawCube(_currentNode.movementGrid.localToWorldMatrix.MultiplyPoint(_currentNode.Position), Vector3.one * 0.1f);
                }
            }
        }
        #endregion
    }
}
