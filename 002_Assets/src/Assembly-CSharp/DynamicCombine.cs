/*
 * Merges single-material MeshRenderers at runtime into shared dynamic meshes, one CombinedData per
 * batch, and can later cut a renderer's geometry back out. Instance creates its host GameObject on
 * first access. Combine picks or opens a batch through FindObjectDataIndex, whose vertex cap keeps
 * each mesh within 16-bit indices, and CombinedData.MergeInto appends the geometry in world space
 * and records its ranges in an ObjectData. Delete reaches batches through the renderer's current
 * sharedMaterial, and RemoveMesh splices that object's ranges out and shifts every later range
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DynamicCombine : MonoBehaviour
{
	private static DynamicCombine instance;

	public static DynamicCombine Instance
	{
		get
		{
			if (instance == null)
				instance = new GameObject("DynamicCombine").AddComponent<DynamicCombine>();

			return instance;
		}
	}

	private List<CombinedData> instances = new List<CombinedData>();

	public void Combine(MeshRenderer mr)
	{
		MeshFilter mf = mr.GetComponent<MeshFilter>();
		// Renderers without a mesh, or with more than one material, are ignored, so each batch
		// only ever needs the one material it was created with.
		if (mf == null || mf.sharedMesh == null || mr.sharedMaterials.Length > 1)
			return;

		Material m = mr.sharedMaterial;
		Mesh mesh = mf.sharedMesh;

		// -1 means no batch of this material has room, so a new CombinedData (and its GameObject)
		// is appended and used.
		int index = FindObjectDataIndex(m, mesh.vertexCount);
		if (index == -1)
		{
			index = instances.Count;
			instances.Add(new CombinedData(m));
		}
		instances[index].MergeInto(mr.transform, mesh);
	}

	public void Delete(MeshRenderer mr)
	{
		if (mr == null)
			return;

		Material m = mr.sharedMaterial;
		for (int i = 0; i < instances.Count; i++)
		{
			// Matching uses the renderer's material now; if it was changed after Combine, no batch
			// matches and nothing is removed.
			if (instances[i].material == m)
				instances[i].TryDelete(mr);
		}
	}

	private int FindObjectDataIndex(Material m, int vertexCount)
	{
		for (int i = 0; i < instances.Count; i++)
		{
			// ushort.MaxValue - 35 is 65500 and the test is strict: a batch holding 60000 vertices
			// accepts a 5000-vertex mesh (65000) but not a 6000-vertex one (66000), which goes to
			// another batch.
			if (instances[i].material == m && (instances[i].vertexCount + vertexCount) < ushort.MaxValue - 35)
				return i;
		}
		return -1;
	}

	private class CombinedData
	{
		public Material material;
		public int vertexCount;
		private GameObject go;
		private MeshFilter mf;
		private MeshRenderer mr;
		private Mesh mesh;
		private List<ObjectData> objects;

		public CombinedData(Material material)
		{
			this.material = material;
			vertexCount = 0;
			// The host sits at the origin with identity rotation and unit scale, so vertices baked
			// into world space by MergeInto render in place.
			go = new GameObject("CombinedData");
			go.transform.position = Vector3.zero;
			go.transform.rotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			mf = go.AddComponent<MeshFilter>();
			mr = go.AddComponent<MeshRenderer>();
			mr.sharedMaterial = material;
			mesh = new Mesh();
			// 16-bit indices allow at most 65536 vertices per mesh, which is why
			// FindObjectDataIndex caps each batch below that.
			mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt16;
			mesh.MarkDynamic();
			mf.sharedMesh = mesh;
			objects = new List<ObjectData>();
		}

		public void MergeInto(Transform transform, Mesh m)
		{
			Vector3[] v = mesh.vertices;
			int[] t = mesh.triangles;
			Vector2[] u = mesh.uv;
			Vector3[] norms = mesh.normals;
			int vc = v.Length;
			Matrix4x4 ltw = transform.localToWorldMatrix;

			// This allows us to remove the vertices properly later
			v = v.Concat(m.vertices.Select((n) => ltw.MultiplyPoint(n))).ToArray();

			int tc = t.Length;
			// Incoming indices are offset by the old vertex count; with 100 existing vertices,
			// triangle 0,1,2 becomes 100,101,102.
			t = t.Concat(m.triangles.Select((n) => n + vc)).ToArray();
			norms = norms.Concat(m.normals.Select((n) => ltw.MultiplyVector(n))).ToArray();

			// Meshes without UVs get zero UVs so the uv array stays as long as the vertex array,
			// which keeps the per-vertex shifts in RemoveMesh aligned.
			if (m.uv.Length == 0)
				u = u.Concat(new Vector2[m.vertexCount]).ToArray();
			else
				u = u.Concat(m.uv).ToArray();

			// Vertices are assigned before triangles so the new, larger indices already fall
			// inside the vertex count when the triangles are set.
			mesh.vertices = v;
			mesh.triangles = t;
			mesh.uv = u;
			mesh.normals = norms;
			vertexCount += m.vertexCount;

			objects.Add(new ObjectData()
			{
				transform = transform,
				vertStart = vc,
				vertCount = m.vertexCount,
				trisStart = tc,
				trisCount = m.triangles.Length
			});
		}

		/// <summary>
		/// Only the first ObjectData with this renderer's transform is removed; a transform merged
		/// twice keeps its second copy.
		/// </summary>
		public void TryDelete(MeshRenderer mr)
		{
			Transform t = mr.transform;
			for (int i = 0; i < objects.Count; i++)
			{
				if (objects[i].transform == t)
				{
					RemoveMesh(i);
					objects.RemoveAt(i);
					return;
				}
			}
		}

		private void RemoveMesh(int index)
		{
			Vector3[] v = mesh.vertices;
			int[] t = mesh.triangles;
			Vector2[] u = mesh.uv;
			Vector3[] n = mesh.normals;
			int vertStart = objects[index].vertStart;
			int trisStart = objects[index].trisStart;
			int vertCount = objects[index].vertCount;
			int trisCount = objects[index].trisCount;

			// loop through and reduce remaining tris
			for (int i = trisStart + trisCount; i < t.Length; i++)
			{
				t[i] -= vertCount;
			}

			// loop through and shift back all other values
			for (int i = vertStart; i < v.Length - vertCount; i++)
			{
				v[i] = v[i + vertCount];
				u[i] = u[i + vertCount];
				n[i] = n[i + vertCount];
			}

			// loop through and shift back all tris values
			for (int i = trisStart; i < t.Length - trisCount; i++)
			{
				t[i] = t[i + trisCount];
			}

			// shift back objects values
			for (int i = index + 1; i < objects.Count; i++)
			{
				// B in that example ends with vertStart 0 and trisStart 0; later objects keep
				// their counts.
				objects[i].vertStart -= vertCount;
				objects[i].trisStart -= trisCount;
			}

			// resize arrays
			Array.Resize(ref v, v.Length - vertCount);
			Array.Resize(ref u, u.Length - vertCount);
			Array.Resize(ref n, n.Length - vertCount);
			Array.Resize(ref t, t.Length - trisCount);
			vertexCount -= vertCount;

			// apply crap
			mesh.triangles = t;
			mesh.vertices = v;
			mesh.uv = u;
			mesh.normals = n;
		}

		public void Print()
		{
			for (int i = 0; i < objects.Count; i++)
			{
				// print is MonoBehaviour's static logging method, reachable here because this
				// class is nested inside one.
				print(objects[i].transform);
				print(objects[i].vertStart + " - " + objects[i].vertCount);
				print(objects[i].trisStart + " - " + objects[i].trisCount);
			}
		}
	}

	/// <summary>
	/// A class rather than a struct, so RemoveMesh can change vertStart and trisStart in place
	/// through the list.
	/// </summary>
	private class ObjectData
	{
		public Transform transform;
		public int vertStart;
		public int vertCount;
		public int trisStart;
		public int trisCount;
	}
}
