/*
 * Places grass through the inherited ObjectGenerator placement, then merges the placed objects
 * into one or a few meshes per cell of an 8 by 8 grid over the terrain. GenerateObjects passes the
 * placed objects to BatchGrass, which sorts them into cells by x and z. BatchGrass merges each
 * cell with CombineGrass, or with the inherited CombineObjects when colliders are wanted, and
 * records one FoliageChunk per cell at the cell's centre. Merging destroys the source objects. On
 * large terrains the chunks go to a FoliageManager on the terrain plane, which is created on first
 * use and extended on later calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class GrassGenerator : ObjectGenerator {
    /// <summary>
    /// Passed to the base placement call. Nothing in this class sets it, so it stays false unless a
    /// subclass sets it.
    /// </summary>
    protected bool isUnderwater;

    public GrassGenerator(TerrainSize terrainSize, int amount, TerrainHeightType height, bool detectObstacles, bool addCollider, Material overrideMaterial) : base(terrainSize, amount, height, detectObstacles, false, addCollider, false, false, overrideMaterial) {
    }

    public override void GenerateObjects(GameObject terrainPlane, ref List<Vector3> planeVerts, ref RandomEnvironmentData.EnvironmentObject[] objects, ref EnvironmentObstacle[] obstacles, ref FullEnvironmentObstacle[] fullObstacles, ref bool[,] nonTreeArea) {
        List<GameObject> generatedObjects;
        // The base call fills generatedObjects with the placed grass. BatchGrass then destroys
        // those objects and replaces them with merged meshes, so they must not be used after this
        // line.
        base.GenerateObjects(ref planeVerts, ref objects, ref obstacles, ref fullObstacles, ref nonTreeArea, out generatedObjects, isUnderwater);
        BatchGrass(generatedObjects.ToArray(), terrainPlane);
    }

    /// <summary>
    /// Sorts the grass into grid cells by world x and z and merges each cell's objects into
    /// combined meshes parented to terrainPlane. It then wraps the renderer of each cell's first
    /// combined object in a FoliageChunk.
    /// </summary>
    private void BatchGrass(GameObject[] objects, GameObject terrainPlane) {
        combine = true;

        int chunkSubdivisions = terrainSize == TerrainSize.Large ? 8 : 8;
        // chunkSize is the terrain extent in world units and chunkModifier is the width of one
        // cell; for example, a chunkSize of 512 gives cells 64 wide.
        int chunkSize = (int)terrainSize * sizeScale;
        int chunkModifier = chunkSize / chunkSubdivisions;

        FoliageChunk[] foliageChunks = new FoliageChunk[chunkSubdivisions*chunkSubdivisions];

        //1.) divide grass objects into chunks
        List<GameObject>[] objectsInChunks = new List<GameObject>[chunkSubdivisions * chunkSubdivisions];
        //init
        for (int i = 0; i < foliageChunks.Length; i++) {
            foliageChunks[i] = new FoliageChunk();
            objectsInChunks[i] = new List<GameObject>();
        }

        //distribute objects into chunks
        for (int i = 0; i < objects.Length; i++) {
            //chunk x and z
            int x = Mathp.FloorToInt(objects[i].transform.position.x / chunkSize * chunkSubdivisions);
            // The cell column is the position divided by the cell width: x = 130 with chunkSize
            // 512 gives 130 / 512 * 8 = 2.03, so column 2. Column 2 and row 5 give the flat index
            // 2 * 8 + 5 = 21. Positions must lie within 0..chunkSize for the index to stay within
            // 0..63.
            int z = Mathp.FloorToInt(objects[i].transform.position.z / chunkSize * chunkSubdivisions);
            //chunk index
            int chunk = x*chunkSubdivisions + z;
            //add object to chunk
            objectsInChunks[chunk].Add(objects[i]);
        }

        //2.) Combine meshes into one big mesh per chunk
        for (int i = 0; i < objectsInChunks.Length; i++) {
            List<GameObject> objectsForChunk = objectsInChunks[i];
            GameObject[] combinedObjects = new GameObject[0];
            // Without colliders the meshes are merged here. With colliders, the inherited
            // CombineObjects fills combinedObjects instead. CombineGrass returns at least one
            // object even for an empty cell, because its first set exists before any object is
            // added.
            if(!addCollider){
                combinedObjects = CombineGrass(ref objectsForChunk, terrainPlane);
            }
            else{
                CombineObjects(ref objectsForChunk, terrainPlane, true, ref combinedObjects);
            }

            Vector3 chunkPos = new Vector3(0, 0, 0);
            // Recovers the cell's column and row from the flat index by inverting x * 8 + z: for i
            // = 21, integer division gives x = 2, and |2 * 8 - 21| gives z = 5.
            chunkPos.x = i / chunkSubdivisions;
            chunkPos.z = Mathp.Abs((int)chunkPos.x * chunkSubdivisions - i);
            chunkPos.x *= chunkModifier;
            chunkPos.z *= chunkModifier;
            chunkPos.x += chunkModifier / 2.0f;
            // Scaling by the cell width and adding half of it moves the point to the cell centre;
            // with cells 64 wide, cell (2, 5) centres at (160, 352). Only the first combined
            // object's renderer is stored in the chunk.
            chunkPos.z += chunkModifier / 2.0f;

            //save chunk to array
            foliageChunks[i] = new FoliageChunk(chunkPos, combinedObjects[0] == null ? null : combinedObjects[0].GetComponent<Renderer>(), true, true);
        }

        // Only large terrains get a FoliageManager. The first batch on a plane adds and
        // initializes one; later batches on the same plane pass their chunks to AddChunks instead
        // of calling Init again.
        if (terrainSize == TerrainSize.Large) {
            //attach script for frustum culling
            FoliageManager foliageManager = terrainPlane.GetComponent<FoliageManager>();
            if (foliageManager == null) {
                foliageManager = terrainPlane.AddComponent<FoliageManager>();
                foliageManager.Init(200, Camera.main.transform, foliageChunks);
            }
            else {
                foliageManager.AddChunks(foliageChunks);
            }
        }
    }

    /// <summary>
    /// Splits objects into vertex-capped sets the same way CombineGrass does, but feeds each
    /// object's position, rotation and world-space lossyScale to MeshData.AddData. It builds each
    /// mesh with ToMesh and returns the objects through combinedObjects rather than as a return
    /// value.
    /// </summary>
    private void CombineAndBakeObjectPos(ref List<GameObject> objects, GameObject parent, ref GameObject[] combinedObjects) {
        List<MeshData> meshDataBuffer = new List<MeshData>();
        int vertices = 0;
        int vertexCount = 0;
        int combinedObj = 0;

        Mesh mesh = null;
        Material[] materials = null;

        // The first object's shared materials are used for every combined mesh, so the list is
        // expected to share one material set. An empty list leaves materials null, giving
        // renderers with no materials unless overrideMaterial is set.
        materials = objects == null || objects.Count == 0 ? null : objects[0].GetComponent<Renderer>().sharedMaterials;
        meshDataBuffer.Add(new MeshData());
        //create meshdata object which holds the combined mesh data - separate into more objects after 65000 vertices
        for (int i = 0; i < objects.Count; i++) {
            //get mesh and vertex count
            mesh = objects[i].GetComponent<MeshFilter>().sharedMesh;
            vertexCount = mesh.vertexCount;

            //filled maximum vertice count with current combine set
            if (vertices + vertexCount > 65000) {
                //add another MeshData object to combine meshes in
                meshDataBuffer.Add(new MeshData());

                // Uses the same 65000-vertex cap as CombineGrass: a new MeshData starts, and the
                // count restarts with this mesh.
                ++combinedObj;
                vertices = 0;
            }
            //count vertices
            vertices += vertexCount;

            //add object data
            meshDataBuffer[combinedObj].AddData(objects[i].transform.position, objects[i].transform.rotation, objects[i].transform.lossyScale, mesh, true);

            //finally delete original object
            GameObject.Destroy(objects[i]);
        }

        int environmentLayer = LayerMask.NameToLayer("EnvironmentObjects");

        MeshRenderer meshRenderer = null;
        List<GameObject> newCombinedObjects = new List<GameObject>();

        //create the objects and combine
        for (int i = 0; i < meshDataBuffer.Count; i++) {
            //create unity object and meshrenderer
            GameObject currentCombinedObject = new GameObject("CombinedGrassObject");
            currentCombinedObject.tag = tag;
            if (GameManager.IsCustomBattleEditor) {
                currentCombinedObject.layer = environmentLayer;
            }

            //create combined mesh
            MeshFilter currentCombinedFilter = currentCombinedObject.AddComponent<MeshFilter>();
            meshRenderer = currentCombinedObject.AddComponent<MeshRenderer>();
            currentCombinedFilter.sharedMesh = meshDataBuffer[i].ToMesh();
            meshRenderer.sharedMaterials = overrideMaterial != null ? new Material[] { overrideMaterial } : materials == null ? new Material[] { } : materials;

            //set parent
            currentCombinedObject.transform.SetParent(parent == null ? null : parent.transform);

            //append newly created object to array
            newCombinedObjects.Add(currentCombinedObject);
        }

        // Produces one object per MeshData, so even an empty input list yields one combined
        // object.
        combinedObjects = newCombinedObjects.ToArray();
    }

    /// <summary>
    /// Merges objects into as few meshes as the vertex cap allows and destroys the originals. It
    /// returns the new objects, each parented to parent.
    /// </summary>
    private GameObject[] CombineGrass(ref List<GameObject> objects, GameObject parent) {
        List<List<CombineInstance>> combineInstances = new List<List<CombineInstance>>();
        combineInstances.Add(new List<CombineInstance>());
        int vertices = 0;
        int vertexCount = 0;
        int combinedObj = 0;

        Material[] materials = null;
        // The first object's materials stand for the whole list. An empty list leaves materials
        // null, and the renderer then gets an empty material array.
        materials = objects == null || objects.Count == 0 ? null : objects[0].GetComponent<Renderer>().sharedMaterials;

        //create combineinstances, prepare for further combining
        for (int i = 0; i < objects.Count; i++) {
            //initialize combine struct
            CombineInstance combine = new CombineInstance();
            combine.mesh = objects[i].GetComponent<MeshFilter>().sharedMesh;
            // The matrix is built before the object is destroyed below, and Destroy is deferred to
            // the end of the frame anyway. The matrix puts each tuft's vertices into world
            // coordinates.
            combine.transform = Matrix4x4.TRS(objects[i].transform.position, objects[i].transform.rotation, objects[i].transform.localScale);

            //get vertice count
            vertexCount = combine.mesh.vertexCount;

            //filled maximum vertice count with current combine set
            if (vertices + vertexCount > 65000) {
                //start new set of objects to combine
                combineInstances.Add(new List<CombineInstance>());

                // Reached when adding this mesh would pass 65000 vertices, which keeps each
                // combined mesh under the 65535-vertex limit of 16-bit index buffers. With
                // 300-vertex tufts, 216 fit (64800 vertices), and the 217th opens a new set.
                ++combinedObj;
                vertices = 0;
            }
            //count vertices
            vertices += vertexCount;

            //add to combineinstances
            combineInstances[combinedObj].Add(combine);

            //finally delete original object
            GameObject.Destroy(objects[i]);
        }

        // One GameObject per vertex-capped set; for example, 100000 vertices of grass yield two
        // objects.
        GameObject[] combinedObjects = new GameObject[combineInstances.Count];

        int environmentLayer = LayerMask.NameToLayer("EnvironmentObjects");

        MeshFilter currentCombinedFilter = null;
        //create the objects and combine
        for (int i = 0; i < combineInstances.Count; i++) {
            //create unity object and meshrenderer
            combinedObjects[i] = new GameObject("CombinedGrassObject");
            combinedObjects[i].tag = tag;
            // Combined objects go on the EnvironmentObjects layer only in the custom battle
            // editor; otherwise they keep a new GameObject's default layer.
            if (GameManager.IsCustomBattleEditor) {
                combinedObjects[i].layer = environmentLayer;
            }

            //create combined mesh
            currentCombinedFilter = combinedObjects[i].AddComponent<MeshFilter>();
            MeshRenderer currentRenderer = combinedObjects[i].AddComponent<MeshRenderer>();
            currentCombinedFilter.sharedMesh = new Mesh();
            // CombineMeshes applies each instance's world matrix, so the merged vertices sit at
            // the grass's world positions while the combined object itself stays at the origin.
            currentCombinedFilter.sharedMesh.CombineMeshes(combineInstances[i].ToArray());
            // overrideMaterial takes precedence. Otherwise the first source object's materials are
            // used, or an empty array for an empty list.
            currentRenderer.sharedMaterials = overrideMaterial != null ? new Material[] { overrideMaterial } : materials == null ? new Material[] { } : materials;

            // SetParent keeps world position, rotation and scale by default, so the merged grass
            // stays where it was placed even under a moved terrain plane.
            combinedObjects[i].transform.SetParent(parent == null ? null : parent.transform);
        }


        return combinedObjects;
    }
}
