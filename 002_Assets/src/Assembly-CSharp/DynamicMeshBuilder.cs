/*
 * Collects meshes into per-material chunks of at most 65000 vertices, baking each mesh's scale,
 * rotation and position into its vertices, and builds one GameObject per chunk when Result is
 * read. AddMesh splits a multi-material mesh into one mesh per submesh with ExtractMesh and feeds
 * each back through itself. FindChunkIndex then picks the first chunk with the same material and
 * room, and the geometry is appended to that chunk's MeshData lists with triangle indices offset
 * past its existing vertices, or starts a new chunk.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class DynamicMeshBuilder
{
	private List<MeshChunk> chunks = new List<MeshChunk>();

	public List<GameObject> Result
	{
		// Each read builds a fresh set of GameObjects and meshes, so reading twice yields
		// duplicates; normals are recalculated from the final geometry, replacing the copied
		// source normals, which AddMesh does not rotate.
		get
		{
			List<GameObject> go = new List<GameObject> ();
			for (int i = 0; i < chunks.Count; i++)
			{
				var gameObject = new GameObject("CombinedMesh_" + i);
				var meshFilter = gameObject.AddComponent<MeshFilter>();
				var mesh = chunks[i].data.ToMesh();
				var meshRenderer = gameObject.AddComponent<MeshRenderer>();
				meshFilter.sharedMesh = mesh;
				meshRenderer.sharedMaterial = chunks[i].material;
				gameObject.GetComponent<MeshFilter> ().sharedMesh.RecalculateNormals ();
				go.Add (gameObject);
			}
			return go;
		}
	}

	public void AddMesh(Vector3 position, Mesh mesh, Material[] materials, Vector3 scale, Vector3 rotation)
	{
		// Submesh i is paired with materials[i]; each extracted mesh goes through AddMesh again
		// with a single material and the same placement.
		if (materials.Length > 1) {
			for (int i = 0; i < mesh.subMeshCount; i++) {
				var m = new Mesh ();
				m = ExtractMesh (mesh, mesh.GetTriangles (i), i);
				AddMesh (position, m, new Material[]{ materials [i] }, scale, rotation);
			}
			return;
		}
		
		var index = FindChunkIndex(mesh.vertices.Length, materials[0]);
		var vertices = mesh.vertices;
		var triangles = mesh.triangles;

		// Apply scale and rotate
		Quaternion eulerRot = Quaternion.Euler (rotation);
		// Order is scale, then rotation from Euler angles in degrees, then offset, so the position
		// itself is neither scaled nor rotated.
		for (int p = 0; p < mesh.vertices.Length; p++) {
			//Scale
			vertices[p] = new Vector3(vertices[p].x * scale.x,vertices[p].y * scale.y,vertices[p].z * scale.z);
			//Rotate
			vertices [p] = eulerRot * vertices [p];
			//Offset
			vertices[p] += position;
		}

		// No chunk of this material has room, so the transformed geometry starts a new chunk as
		// is.
		if (index == -1)
		{
			var meshfields = new MeshData();
			meshfields.vertices = vertices.ToList();
			meshfields.triangles = triangles.ToList();
			meshfields.normals = mesh.normals.ToList();
			meshfields.uv = mesh.uv.ToList();
			chunks.Add(new MeshChunk(meshfields, materials[0]));
			return;
		}

		// Triangle indices are shifted past the vertices already in the chunk: with 1000 there,
		// index 5 becomes 1005.
		int vertexIndex = chunks[index].data.vertices.Count;
		for (int i = 0; i < mesh.triangles.Length; i++)
		{
			triangles[i] += vertexIndex;
		}
		
		chunks[index].data.vertices.AddRange(vertices);
		chunks[index].data.triangles.AddRange(triangles);
		chunks[index].data.normals.AddRange(mesh.normals);
		chunks[index].data.uv.AddRange(mesh.uv);
	}

	private int FindChunkIndex(int verts, Material material)
	{
		for (int i = 0; i < chunks.Count; i++)
		{
			// The cap is inclusive: a chunk with 64000 vertices accepts a 1000-vertex mesh but not
			// a 1001-vertex one.
			if (chunks[i].material == material && (chunks[i].data.vertices.Count + verts) <= 65000)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Builds a compact mesh holding only the vertices one submesh uses; lookUpIndex holds the
	/// source index at each new position, so IndexOf returns the new index. Submesh triangles 4,7,4
	/// give vertices v4,v7 and triangles 0,1,0.
	/// </summary>
	private Mesh ExtractMesh(Mesh source, int[] subMeshTriangles, int subMeshIndex)
	{
		Mesh extractedMesh = new Mesh();
		List<int> lookUpIndex = new List<int>();
		List<Vector3> verts = new List<Vector3>();
		List<Color> cols = new List<Color>();
		List<Vector3> norms = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> tris = new List<int>();
		//Clear extracted mesh
		extractedMesh.Clear();
		int vertexIndex = 0;
		//Cache for looped variables
		int index = 0;
		int newindex = 0;
		//Loop through each triangle in sub mesh
		//  max is length of triangle list NOT vertex list!!
		for (int tri = 0; tri < subMeshTriangles.Length; tri++)
		{
			index = subMeshTriangles[tri];
			//If vertex index is not contained in index lookup yet then add
			if (!lookUpIndex.Contains(index))
			{
				newindex = vertexIndex;
				lookUpIndex.Add(index);
				verts.Add(source.vertices[index]);
				if (source.colors != null && source.colors.Length > index)
					cols.Add(source.colors[index]);
				norms.Add(source.normals[index]);
				if (source.uv != null && source.uv.Length > index)
					uvs.Add(source.uv[index]);
				vertexIndex++;
			}
			//Vertex is already added to lookup list
			// therefore get cached index value
			else
				newindex = lookUpIndex.IndexOf(index);
			tris.Add(newindex);
		}
		extractedMesh.vertices = verts.ToArray();
		extractedMesh.triangles = tris.ToArray();
		extractedMesh.normals = norms.ToArray();
		if (uvs.Count > 0)
			extractedMesh.uv = uvs.ToArray();
		if (cols.Count > 0)
			extractedMesh.colors = cols.ToArray();
		return extractedMesh;
	}

	private class MeshChunk
	{
		public MeshData data;
		public Material material;

		public MeshChunk(MeshData data, Material material)
		{
			this.data = data;
			this.material = material;
		}
	}
}
