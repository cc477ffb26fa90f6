/*
 * Scatters prefabs, picked at random from an environment-object list, over a square heightmap
 * grid. Each try picks a random point and interpolates its height from planeVerts. It rejects the
 * point when it is on the wrong side of the water line or blocked; otherwise it instantiates,
 * rotates, scales and lifts the prefab. The public GenerateObjects runs the land pass. It then
 * either merges everything through CombineObjects, or gives each object a mesh collider when asked
 * and parents it to the terrain. The protected pass takes isUnderwater, so it can fill points
 * below the water line instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//Places randomly chosen environment objects on the terrain vertices' heights, then combines them into few meshes or parents them to the terrain
public class ObjectGenerator {
    protected TerrainSize terrainSize;
    /// <summary>
    /// The number of tries, not of objects: skipped tries produce nothing.
    /// </summary>
    protected int amount;
    protected bool detectObstacles;
    protected bool combine;
    protected bool addCollider;
    protected bool editorSetup;
    /// <summary>
    /// Skips renaming, tagging, layer setting, material overriding and collider adding.
    /// </summary>
    protected bool setParentOnly;
    protected Material overrideMaterial;
    protected string overrideName;
    protected string tag;
    //The terrain's vertices are one unit apart, the terrain is scaled by this
    protected int sizeScale = 3;

    /// <summary>
    /// Only stores settings; nothing is generated until GenerateObjects.
    /// </summary>
    public ObjectGenerator(TerrainSize terrainSize, int amount, TerrainHeightType height, bool detectObstacles, bool combine, bool addCollider, bool editorSetup, bool setParentOnly, Material overrideMaterial, string overrideName = null, string tag = "Untagged") {
        this.terrainSize = terrainSize;
        this.amount = amount;
        this.detectObstacles = detectObstacles;
        this.combine = combine;
        this.addCollider = addCollider;
        this.editorSetup = editorSetup;
        this.setParentOnly = setParentOnly;
        this.overrideMaterial = overrideMaterial;
        this.overrideName = overrideName;
        this.tag = tag;
    }

    public virtual void GenerateObjects(GameObject terrainPlane, ref List<Vector3> planeVerts, ref RandomEnvironmentData.EnvironmentObject[] objects, ref EnvironmentObstacle[] obstacles, ref FullEnvironmentObstacle[] fullObstacles, ref bool[,] nonTreeArea) {
        List<GameObject> generatedObjects;
        // Runs the land pass; underwater points are rejected.
        GenerateObjects(ref planeVerts, ref objects, ref obstacles, ref fullObstacles, ref nonTreeArea, out generatedObjects, false);
        if (combine) {
            GameObject[] combinedObjects = new GameObject[0];
            // Passing true for generateNavMesh puts the combined objects on the EnvironmentObjects
            // layer; the generated originals are destroyed inside.
            CombineObjects(ref generatedObjects, terrainPlane, true, ref combinedObjects);
            return;
        }
        foreach (GameObject g in generatedObjects) {
            // Adds a collider only when the root has none yet and carries a mesh.
            if (addCollider && !setParentOnly && g.GetComponent<Collider>() == null && g.GetComponent<MeshFilter>() != null) {
                g.AddComponent<MeshCollider>().sharedMesh = g.GetComponent<MeshFilter>().sharedMesh;
            }
            g.transform.SetParent(terrainPlane.transform);
        }
    }

    //Up to amount objects at random points of the terrain (under water or on land), away from obstacles and the non tree area
    protected void GenerateObjects(ref List<Vector3> planeVerts, ref RandomEnvironmentData.EnvironmentObject[] objects, ref EnvironmentObstacle[] obstacles, ref FullEnvironmentObstacle[] fullObstacles, ref bool[,] nonTreeArea, out List<GameObject> generatedObjects, bool isUnderwater) {
        generatedObjects = new List<GameObject>();
        // Vertices per row; planeVerts is read as index ix × n + iz, so it must hold n² heights in
        // that order.
        int n = (int)terrainSize + 1;
        // Keeps x and z below the size so ix + 1 stays on the grid. For size 256, ix ≤ 255 and ix
        // + 1 ≤ 256 = n − 1.
        float max = (int)terrainSize - 0.001f;
        for (int i = 0; i < amount; i++) {
            RandomEnvironmentData.EnvironmentObject o = objects[Random.Range(0, objects.Length)];
            float x = Random.Range(0f, max), z = Random.Range(0f, max);
            // A null prefab or a failed probability roll wastes the whole try. For example, with
            // probability 0.3 about 70% of picks of that object are dropped.
            if (o.prefab == null || o.useProbability && Random.value > o.probability) {
                continue;
            }

            //Height between the four vertices around the point, the cell's normal for the ground alignment
            int ix = (int)x, iz = (int)z;
            // Bilinear blend: at x = 2.25, z = 5.5 it mixes 0.25 along x in both rows, then 0.5
            // between the rows.
            float h00 = planeVerts[ix * n + iz].y, h10 = planeVerts[(ix + 1) * n + iz].y, h01 = planeVerts[ix * n + iz + 1].y, h11 = planeVerts[(ix + 1) * n + iz + 1].y;
            float y = Mathf.Lerp(Mathf.Lerp(h00, h10, x - ix), Mathf.Lerp(h01, h11, x - ix), z - iz);
            // Grid coordinates and height are both scaled by sizeScale into world units.
            Vector3 pos = new Vector3(x, y, z) * sizeScale;
            // A point counts as underwater at a world height of −0.2 or below; a mismatch with
            // isUnderwater drops it.
            if ((pos.y <= -0.2f) != isUnderwater || Blocked(pos, obstacles, fullObstacles, nonTreeArea)) {
                continue;
            }

            GameObject g = Object.Instantiate(o.prefab);
            Vector3 e = g.transform.eulerAngles;
            if (o.randomRotation) {
                // Only the flagged axes get a random angle; the others keep the prefab's angles.
                e = new Vector3(o.rXRot ? Random.value * 360f : e.x, o.rYRot ? Random.value * 360f : e.y, o.rZRot ? Random.value * 360f : e.z);
            }
            // Applied after randomising, so it overrides any random x angle.
            if (o.fixXNeg90Rot) {
                e.x = -90f;
            }
            Vector3 scale = g.transform.localScale;
            if (o.randomScale) {
                // Replaces the prefab's scale; a uniform scale below then multiplies the result,
                // so both can stack.
                scale = new Vector3(Random.Range(o.minScale.x, o.maxScale.x), Random.Range(o.minScale.y, o.maxScale.y), Random.Range(o.minScale.z, o.maxScale.z));
            }
            if (o.randomUniformScale) {
                scale *= Random.Range(o.minUniformScale, o.maxUniformScale);
            }
            // The own rotation is applied first, then the object is tilted so its up follows the
            // cell's slope. The slope is taken from the corner height and its two neighbours.
            g.transform.rotation = o.alignToGround ? Quaternion.FromToRotation(Vector3.up, new Vector3(h00 - h10, 1f, h00 - h01).normalized) * Quaternion.Euler(e) : Quaternion.Euler(e);
            g.transform.localScale = scale;
            g.transform.position = pos;
            // Only the first renderer found is used for bounds placement.
            Renderer bounds = g.GetComponentInChildren<Renderer>();
            if (o.placementType == RandomEnvironmentData.EnvironmentObject.PlacementType.BoundsPlacement && bounds != null) {
                //The lowest point of the object on the ground, not its origin
                g.transform.position += Vector3.up * (pos.y - bounds.bounds.min.y);
            }
            // Added after bounds placement, in world units.
            g.transform.position += Vector3.up * o.heightModifier;

            if (!setParentOnly) {
                // Keeps the prefab clone's name when no override is given.
                g.name = overrideName ?? g.name;
                g.tag = tag;
                if (editorSetup) {
                    g.layer = LayerMask.NameToLayer("EnvironmentObjects");
                }
                if (overrideMaterial != null) {
                    foreach (Renderer r in g.GetComponentsInChildren<Renderer>()) {
                        r.sharedMaterial = overrideMaterial;
                    }
                }
            }
            generatedObjects.Add(g);
        }
    }

    private bool Blocked(Vector3 pos, EnvironmentObstacle[] obstacles, FullEnvironmentObstacle[] fullObstacles, bool[,] nonTreeArea) {
        // The non tree area is indexed by world coordinates and blocks points whatever
        // detectObstacles says.
        if (nonTreeArea != null && (int)pos.x < nonTreeArea.GetLength(0) && (int)pos.z < nonTreeArea.GetLength(1) && nonTreeArea[(int)pos.x, (int)pos.z]) {
            return true;
        }
        if (!detectObstacles) {
            return false;
        }
        // Round obstacles compare Mathp.FlatSquareDistance against range squared. Full obstacles
        // test the point in their local space, so rotated and scaled boxes are respected.
        return obstacles != null && obstacles.Any(o => o != null && Mathp.FlatSquareDistance(pos, o.transform.position) < o.range * o.range)
            || fullObstacles != null && fullObstacles.Any(o => o != null && o.bounds.Contains(o.transform.worldToLocalMatrix.MultiplyPoint3x4(pos)));
    }

    //Hands the objects' meshes (their children's too) to DynamicMeshCombiner, one object per material and 60000 vertices (an empty one if
    //there is nothing), destroys the objects. For the navigation the combined objects are environment objects, which the land movement system avoids
    protected void CombineObjects(ref List<GameObject> objects, GameObject parent, bool generateNavMesh, ref GameObject[] combinedObjects) {
        List<GameObject> parts = new List<GameObject>();
        foreach (GameObject g in objects) {
            // Every child mesh with a renderer is collected; the material override is written onto
            // the source renderers before merging.
            foreach (MeshFilter f in g.GetComponentsInChildren<MeshFilter>()) {
                if (f.sharedMesh != null && f.GetComponent<MeshRenderer>() != null) {
                    if (overrideMaterial != null) {
                        f.GetComponent<MeshRenderer>().sharedMaterial = overrideMaterial;
                    }
                    parts.Add(f.gameObject);
                }
            }
        }
        combinedObjects = DynamicMeshCombiner.CombineObjectsComplex(parts.ToArray(), parent, true, false, false, false, false, false);
        foreach (GameObject g in objects) {
            // Unity destroys these at the end of the frame, so the originals still exist until
            // then.
            Object.Destroy(g);
        }
        // Guarantees at least one returned object, with an empty mesh and the override material.
        if (combinedObjects.Length == 0) {
            GameObject empty = new GameObject();
            empty.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            empty.AddComponent<MeshRenderer>().sharedMaterial = overrideMaterial;
            empty.transform.SetParent(parent == null ? null : parent.transform);
            combinedObjects = new GameObject[] { empty };
        }
        foreach (GameObject g in combinedObjects) {
            g.name = overrideName ?? "CombinedObject";
            g.tag = tag;
            if (generateNavMesh || editorSetup) {
                g.layer = LayerMask.NameToLayer("EnvironmentObjects");
            }
            if (addCollider) {
                // The collider uses the combined mesh.
                g.AddComponent<MeshCollider>().sharedMesh = g.GetComponent<MeshFilter>().sharedMesh;
            }
        }
    }
}
