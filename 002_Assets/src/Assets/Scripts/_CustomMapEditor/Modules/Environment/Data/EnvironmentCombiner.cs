/*
 * Merges environment objects into fewer large meshes, so objects sharing a material can draw as
 * one mesh. CombineEnvironment finds every EnvironmentObject and sorts each non-tree object inside
 * the terrain area into a square grid of 100-unit chunks. Within each chunk it groups objects by
 * shared material and by whether they have a collider. Each group is merged into new GameObjects,
 * split at 65535 vertices, and the grouped source objects are destroyed. The caller gets the new
 * objects; with no environment objects or no CustomTerrain, an empty list is returned and nothing
 * changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EnvironmentCombiner
{
    private const float chunkSize = 100;

    // Combine all environment objects into bigger batches.
    // Returns the combined objects.
    private const int combineThreshold = 0;
    public static List<GameObject> CombineEnvironment()
    {
        EnvironmentObject[] envObjects = UnityEngine.Object.FindObjectsOfType<EnvironmentObject>();
        if (envObjects == null || envObjects.Length == 0 || CustomTerrain.Instance == null)
        {
            return new List<GameObject>();
        }

        List<GameObject> combinedObjects = new List<GameObject>();


        // Create the chunks
        float size = ((int)CustomTerrain.Instance.size) * 3;
        // The covered area is three times the terrain's size value. For example, a size of 100
        // gives 300 units and count = ceil(300 / 100) = 3, so a 3 by 3 grid.
        int count = Mathf.CeilToInt(size / (int)chunkSize);
        Chunk[,] chunks = new Chunk[count, count];
        for (int x = 0; x < count; x++)
        {
            for (int z = 0; z < count; z++)
            {
                chunks[x, z] = new Chunk(x * chunkSize, z * chunkSize, chunkSize);
            }
        }

        // Put environment objects in chunks
        for (int i = 0, len = envObjects.Length; i < len; i++)
        {
            // Trees stay as separate objects and are not destroyed here.
            if (envObjects[i].type == EnvironmentDatabase.ED_Object.EnvironmentObjectType.Tree) // Don't combine trees
            {
                continue;
            }

            Vector3 pos = envObjects[i].transform.position;
            // The cell index is the position's fraction of the area times count; with size 300 and
            // count 3, x = 150 gives (int)1.5 = 1. Indices outside 0..count-1 are skipped, and
            // those objects stay as they are.
            int x = (int)(pos.x / size * count);
            int z = (int)(pos.z / size * count);
            if (x >= 0 && z >= 0 && x < count && z < count)
            {
                chunks[x, z].Add(envObjects[i]);
            }
        }

        // Combine
        for (int x = 0; x < count; x++)
        {
            for (int z = 0; z < count; z++)
            {
                chunks[x, z].Combine(ref combinedObjects);
            }
        }
        return combinedObjects;
    }

    /// <summary>
    /// One grid cell: it collects the cell's objects into batches keyed by material and collider
    /// presence, counting objects and vertices as they are added.
    /// </summary>
    private class Chunk
    {
        private float x, z;
        private float size;
        private FastList<ChunkBatch> batches;

        private int subdivisions;
        public int Subdivisions => subdivisions;
        
        public int BatchCount => batches.Count;

        private int objectCount;
        public int ObjectCount => objectCount;

        private int vertCount;
        public int VertexCount => vertCount;

        internal Chunk(float x, float z, float size)
        {
            this.x = x;
            this.z = z;
            this.size = size;

            this.batches = new FastList<ChunkBatch>(2, true);
        }

        internal void Add(EnvironmentObject obj)
        {
            // Objects with no renderer or no material join no batch, so they survive combining
            // untouched.
            Material mat = obj.GetMaterial();
            if (mat == null)
            {
                return;
            }

            // Search for pre-created batch
            bool batchFound = false;
            // Materials are compared by reference, so only objects sharing the same material asset
            // share a batch. The collider flag is part of the key because a batch gets a
            // MeshCollider only when its objects had colliders.
            for (int i = 0; i < batches.Count; i++)
            {
                // Materials and collider must be equal
                if (batches[i].mat == mat && batches[i].hasCollider == obj.HasCollider)
                {
                    vertCount += batches[i].Add(obj);
                    batchFound = true;
                    break;
                }
            }

            // If not found, create batch
            if (!batchFound)
            {
                ChunkBatch batch = new ChunkBatch(mat, obj.HasCollider, new FastList<EnvironmentObject>(16, true));
                vertCount += batch.Add(obj);
                batches.Add(batch);
            }

            objectCount++;
        }
        
        internal void Subdivide()
        {
            (float, float, float)[] positions = { (x, z, size * 0.5f), (x + size * 0.5f, z, size * 0.5f), (x, z + size * 0.5f, size * 0.5f), (x + size * 0.5f, z + size * 0.5f, size * 0.5f) };

            int batchCount = batches.Count;
            for (int i = 0; i < batchCount; i++)
            {
                if (batches[i].VertCount < 65535)
                {
                    continue;
                }

                // Add new batches
                ChunkBatch[] newBatches = new ChunkBatch[4];
                for (int j = 0; j < newBatches.Length; j++)
                {
                    newBatches[j] = new ChunkBatch(batches[i].mat, batches[i].hasCollider, new FastList<EnvironmentObject>(25, true));
                }
                
                // Transfer objects
                for (int j = 0; j < batches[i].ObjectCount; j++)
                {
                    for (int p = 0; p < positions.Length; p++)
                    {
                        Vector3 pos = batches[i].Objects[j].transform.position;
                        if (pos.x > positions[p].Item1 && pos.z > positions[p].Item2 && pos.x < positions[p].Item1 + positions[p].Item3 && pos.z < positions[p].Item2 + positions[p].Item3)
                        {
                            newBatches[p].Add(batches[i].Objects[j]);
                        }
                    }
                }

                batches.Remove(i);
                batchCount--;
                for (int j = 0; j < newBatches.Length; j++)
                {
                    batches.Add(newBatches[j]);
                }
            }
        }

        internal void Combine(ref List<GameObject> combined)
        {
            for (int i = 0; i < batches.Count; i++)
            {
                if (batches[i].ObjectCount > 0)
                {
                    batches[i].Combine(ref combined);
                }
            }
        }

        /// <summary>
        /// One material/collider group: its objects plus their running vertex total.
        /// </summary>
        private class ChunkBatch
        {
            internal Material mat;
            internal bool hasCollider;

            private FastList<EnvironmentObject> objects;
            public FastList<EnvironmentObject> Objects => objects;

            private int vertCount;
            public int VertCount => vertCount;

            public int ObjectCount => objects.Count;

            internal EnvironmentObject this[int i]
            {
                get { return objects[i]; }
            }

            internal ChunkBatch(Material mat, bool hasCollider, FastList<EnvironmentObject> objects)
            {
                this.mat = mat;
                this.hasCollider = hasCollider;
                this.objects = objects;
            }

            // Returns added vert count
            internal int Add(EnvironmentObject eo)
            {
                // An object without a mesh still joins the batch but adds 0 vertices.
                Mesh mesh = eo.GetMesh();
                int vertCount = 0;
                if (mesh != null)
                {
                    vertCount = mesh.vertexCount; 
                }
                objects.Add(eo);
                this.vertCount += vertCount;
                return vertCount;
            }

            /// <summary>
            /// Splits the batch into as many combined objects as needed, starting a new one before
            /// a mesh would take the total to 65535 vertices, the limit of 16-bit mesh indices. For
            /// example, with three meshes of 30000 vertices, the first two total 60000 and the
            /// third would reach 90000, so the first two form one object and the third starts the
            /// next.
            /// </summary>
            internal void Combine(ref List<GameObject> combined)
            {
                // Filter batches that break meshes > 65535
                int combinedVertCount = 0;
                List<CombineInstance> instances = new List<CombineInstance>();
                for (int i = 0; i < objects.Count; i++)
                {
                    CombineInstance ci = new CombineInstance();
                    ci.mesh = objects[i].GetMesh();
                    if (ci.mesh == null)
                    {
                        // A missing mesh is left out of the combined geometry, yet its object is
                        // still destroyed below.
                        continue;
                    }
                    // Each mesh is baked with its object's world position and rotation plus its
                    // local scale, because the combined object is created at the origin with no
                    // parent.
                    ci.transform = Matrix4x4.TRS(objects[i].transform.position, objects[i].transform.rotation, objects[i].transform.localScale);

                    if (combinedVertCount + ci.mesh.vertexCount >= 65535)
                    {
                        // The current run is flushed before the mesh that would cross the limit is
                        // added, and counting restarts from zero.
                        combined.Add(CreateCombinedInstance(instances));
                        combinedVertCount = 0;
                        instances.Clear();
                    }
                    instances.Add(ci);
                    combinedVertCount += ci.mesh.vertexCount;
                }
                // Whatever remains after the loop becomes the last combined object.
                if (instances.Count > 0)
                {
                    combined.Add(CreateCombinedInstance(instances));
                }

                // The originals are destroyed only after all combined meshes exist; Object.Destroy
                // takes effect at the end of the frame.
                for (int i = 0; i < objects.Count; i++)
                {
                    UnityEngine.Object.Destroy(objects[i].gameObject);
                }
            }

            /// <summary>
            /// Builds one GameObject on the EnvironmentObjects layer whose new mesh merges the
            /// given instances and renders with the batch's material. The same mesh also backs a
            /// MeshCollider when the batch has colliders.
            /// </summary>
            private GameObject CreateCombinedInstance(List<CombineInstance> instances)
            {
                // Create new gameobject
                GameObject o = new GameObject("Combined Batch");
                o.layer = LayerMask.NameToLayer("EnvironmentObjects");
                MeshFilter mf = o.AddComponent<MeshFilter>();
                MeshRenderer mr = o.AddComponent<MeshRenderer>();

                Mesh mesh = new Mesh();
                mesh.name = "Combined Batch";
                mesh.CombineMeshes(instances.ToArray());
                mf.sharedMesh = mesh;
                mr.sharedMaterial = mat;

                // Add collider if true
                if (hasCollider)
                {
                    o.AddComponent<MeshCollider>().sharedMesh = mesh;
                }
                return o;
            }
        }
    }
}
