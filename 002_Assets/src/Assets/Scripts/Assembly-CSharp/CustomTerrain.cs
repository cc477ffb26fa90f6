/*
 * Holds the editable terrain mesh as a singleton and edits vertex heights in place on its shared
 * mesh. Vertex positions are multiplied by 3 before being tested against a TerrainHole area, and
 * heights written back are divided by 3. CutHole lowers the vertices inside a hole and strips
 * overlapping triangles from editor ice colliders, recording them so RevertHole can restore both;
 * originalHeights is the restore target and rootHeights the baseline GetModifiedPoints compares
 * against. It also toggles child objects and audio, and picks spawn points by raycasting onto the
 * terrain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomTerrain : MonoBehaviour
{
	public Material TerrainMaterial
	{
		get
		{
			return this.renderer.sharedMaterial;
		}
	}

	public static CustomTerrain Instance
	{
		get
		{
			return CustomTerrain.instance;
		}
	}

	public void DeactivateAudioSources()
	{
		for (int i = 0; i < this.audioSources.Count; i = checked(i + 1))
		{
			this.audioSources[i].Item1.Stop();
		}
	}

	public void EnableAudioSources()
	{
		for (int i = 0; i < this.audioSources.Count; i = checked(i + 1))
		{
			this.audioSources[i].Item1.Play();
		}
	}

	public float[] OriginalHeights
	{
		get
		{
			return this.originalHeights;
		}
	}

	public float[] RootHeights
	{
		get
		{
			return this.rootHeights;
		}
	}

	private void Awake()
	{
		// The last instance to wake becomes the static Instance.
		CustomTerrain.instance = this;
		this.renderer = base.gameObject.GetComponent<Renderer>();
	}

	private void Start()
	{
		// Each array is copied from the mesh only if no setter filled it before Start, so heights
		// passed in earlier are kept.
		if (this.originalHeights == null)
		{
			Vector3[] vertices = base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
			this.originalHeights = new float[vertices.Length];
			for (int i = 0; i < vertices.Length; i = checked(i + 1))
			{
				this.originalHeights[i] = vertices[i].y;
			}
		}
		if (this.rootHeights == null)
		{
			Vector3[] vertices2 = base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
			this.rootHeights = new float[vertices2.Length];
			for (int j = 0; j < vertices2.Length; j = checked(j + 1))
			{
				this.rootHeights[j] = vertices2[j].y;
			}
		}
	}

	public void CutHole(TerrainHole terrainHole)
	{
		Vector3[] vertices = base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
		// Example: a hole at world y 6 with depth 3 sets every vertex inside it to local y 2 - 1 =
		// 1.
		float holeHeight = terrainHole.transform.position.y / 3f;
		for (int i = 0; i < vertices.Length; i = checked(i + 1))
		{
			if (terrainHole.AreaContainsPoint(vertices[i] * 3f, 0f))
			{
				vertices[i] = new Vector3(vertices[i].x, holeHeight - terrainHole.depth / 3f, vertices[i].z);
			}
		}
		// The vertex array is a copy and must be written back; the collider mesh is then
		// reassigned so physics uses the new shape.
		base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices = vertices;
		base.gameObject.GetComponent<MeshFilter>().sharedMesh.RecalculateNormals();
		base.gameObject.GetComponent<MeshCollider>().sharedMesh = base.gameObject.GetComponent<MeshFilter>().sharedMesh;
		if (RandomEnvironmentGenerator.Instance.editorIceColliders.Count > 0)
		{
			MeshCollider[] iceColliders = RandomEnvironmentGenerator.Instance.editorIceColliders.ToArray();
			TerrainHole.Instances.ToArray<TerrainHole>();
			for (int j = 0; j < iceColliders.Length; j = checked(j + 1))
			{
				Mesh mesh = iceColliders[j].sharedMesh;
				Vector3 position = iceColliders[j].transform.position;
				List<int> removedIndices = new List<int>();
				Vector3[] iceVertices = mesh.vertices;
				List<int> triangles = mesh.triangles.ToList<int>();
				for (int k = 0; k < iceVertices.Length; k = checked(k + 1))
				{
					if (terrainHole.AreaContainsPoint(position + iceVertices[k] * 3f, 1f))
					{
						// Walks triangles backwards in steps of 3 so removing one triple does not
						// shift triples still to be checked; every triple that uses vertex k is
						// removed and its indices saved.
						for (int l = checked(triangles.Count - 3); l >= 0; l = checked(l + -3))
						{
							if (triangles[l] == k || triangles[checked(l + 1)] == k || triangles[checked(l + 2)] == k)
							{
								removedIndices.AddRange(triangles.GetRange(l, 3));
								triangles.RemoveRange(l, 3);
							}
						}
					}
				}
				mesh.triangles = triangles.ToArray();
				iceColliders[j].sharedMesh = mesh;
				// One record per ice collider per cut, even when nothing was removed, so
				// RevertHole finds every collider this hole was tested against.
				this.iceColliderRemovedData.Add(new Tuple<MeshCollider, TerrainHole, List<int>>(iceColliders[j], terrainHole, removedIndices));
			}
		}
	}

	public void RevertHole(TerrainHole terrainHole)
	{
		Vector3[] vertices = base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
		for (int i = 0; i < vertices.Length; i = checked(i + 1))
		{
			// Restores the stored original height of each vertex inside the hole.
			if (terrainHole.AreaContainsPoint(vertices[i] * 3f, 0f))
			{
				ref Vector3 ptr = ref vertices[i];
				ptr.y = this.originalHeights[i];
			}
		}
		base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices = vertices;
		base.gameObject.GetComponent<MeshFilter>().sharedMesh.RecalculateNormals();
		base.gameObject.GetComponent<MeshCollider>().sharedMesh = base.gameObject.GetComponent<MeshFilter>().sharedMesh;
		// Iterates backwards so RemoveAt does not skip records; saved triangles are appended at
		// the end of the index list, so their order changes but the same triangles return.
		for (int j = checked(this.iceColliderRemovedData.Count - 1); j >= 0; j = checked(j + -1))
		{
			Tuple<MeshCollider, TerrainHole, List<int>> data = this.iceColliderRemovedData[j];
			if (data.item2 == terrainHole)
			{
				Mesh mesh = data.item1.sharedMesh;
				List<int> triangles = mesh.triangles.ToList<int>();
				triangles.AddRange(data.item3);
				mesh.triangles = triangles.ToArray();
				data.item1.sharedMesh = mesh;
				this.iceColliderRemovedData.RemoveAt(j);
			}
		}
	}

	/// <summary>
	/// If set before Start, Start keeps this array; it is stored by reference, not copied.
	/// </summary>
	public void SetOriginalHeights(float[] heights)
	{
		this.originalHeights = heights;
	}

	public void SetRootHeights(float[] heights)
	{
		this.rootHeights = heights;
	}

	/// <summary>
	/// Returns vertex index and local height for each vertex whose height differs from rootHeights,
	/// with hole depth taken back out so saved points hold the terrain under the hole.
	/// </summary>
	public CustomBattleData.CustomTerrainData.HeightmapPoint[] GetModifiedPoints()
	{
		List<CustomBattleData.CustomTerrainData.HeightmapPoint> points = new List<CustomBattleData.CustomTerrainData.HeightmapPoint>();
		Vector3[] vertices = base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
		TerrainHole[] holes = TerrainHole.Instances.ToArray<TerrainHole>();
		for (int i = 0; i < vertices.Length; i = checked(i + 1))
		{
			if (this.rootHeights[i] != vertices[i].y)
			{
				bool insideHole = false;
				for (int j = 0; j < holes.Length; j = checked(j + 1))
				{
					// Only the first hole containing the vertex is used. Example: root height 2,
					// depth 3, vertex at 1 gives 1*3+3 = 2*3, so nothing is recorded; at 1.5 the
					// sum is 7.5, so 1.5 + 1 = 2.5 is recorded.
					if (holes[j].AreaContainsPoint(vertices[i] * 3f, 0f))
					{
						if (!Mathf.Approximately(vertices[i].y * 3f + holes[j].depth, this.rootHeights[i] * 3f))
						{
							points.Add(new CustomBattleData.CustomTerrainData.HeightmapPoint(i, vertices[i].y + holes[j].depth / 3f));
						}
						insideHole = true;
						break;
					}
				}
				if (!insideHole)
				{
					points.Add(new CustomBattleData.CustomTerrainData.HeightmapPoint(i, vertices[i].y));
				}
			}
		}
		return points.ToArray();
	}

	public void RevertToOriginal()
	{
		// Resets every vertex to originalHeights, which needs an entry per vertex, and shows the
		// separate worldGround object again.
		Vector3[] vertices = base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
		for (int i = 0; i < vertices.Length; i = checked(i + 1))
		{
			ref Vector3 ptr = ref vertices[i];
			ptr.y = this.originalHeights[i];
		}
		base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices = vertices;
		base.gameObject.GetComponent<MeshFilter>().sharedMesh.RecalculateNormals();
		this.worldGround.gameObject.SetActive(true);
	}

	public void RevertToOriginal(float[] originalHeights)
	{
		// Uses the caller's array in place of originalHeights, indexed by vertex; normals are not
		// recalculated here.
		Vector3[] vertices = base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
		for (int i = 0; i < vertices.Length; i = checked(i + 1))
		{
			ref Vector3 ptr = ref vertices[i];
			ptr.y = originalHeights[i];
		}
		base.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices = vertices;
		this.worldGround.gameObject.SetActive(true);
	}

	public void HideChildren()
	{
		for (int i = 0; i < base.gameObject.transform.childCount; i = checked(i + 1))
		{
			// Targets children on the EnvironmentObjects layer or whose name contains road in any
			// letter case; ShowChildren uses the same test.
			if (base.gameObject.transform.GetChild(i).gameObject.layer == LayerMask.NameToLayer("EnvironmentObjects") || base.gameObject.transform.GetChild(i).name.ToLower().Contains("road"))
			{
				base.gameObject.transform.GetChild(i).gameObject.SetActive(false);
			}
		}
	}

	public void ShowChildren()
	{
		for (int i = 0; i < base.gameObject.transform.childCount; i = checked(i + 1))
		{
			if (base.gameObject.transform.GetChild(i).gameObject.layer == LayerMask.NameToLayer("EnvironmentObjects") || base.gameObject.transform.GetChild(i).name.ToLower().Contains("road"))
			{
				base.gameObject.transform.GetChild(i).gameObject.SetActive(true);
			}
		}
	}

	public Vector3[] GetSpawnPoints(int amount, Unit.UnitType type)
	{
		Bounds bounds = base.gameObject.GetComponent<Collider>().bounds;
		Vector3[] points = new Vector3[amount];
		int attempts = 0;
		for (int i = 0; i < amount; i = checked(i + 1))
		{
			// 50 tries per point; the counter drops before each try, so the 50th try is the last.
			attempts = 50;
			Vector3 point;
			for (;;)
			{
				attempts = checked(attempts - 1);
				// Rays start at height 100 and reach 300 down on the TerrainPlane layer. Blue
				// picks x from 3 to 8, Red the same distance in from bounds.size.x, any other type
				// keeps x 0; z stays 7 from both ends of the size.
				point = new Vector3(0f, 100f, 0f);
				if (type == Unit.UnitType.Blue)
				{
					point.x = 3f + UnityEngine.Random.Range(0f, 5f);
				}
				else if (type == Unit.UnitType.Red)
				{
					point.x = bounds.size.x - 3f - UnityEngine.Random.Range(0f, 5f);
				}
				point.z = UnityEngine.Random.Range(7f, bounds.size.z - 7f);
				RaycastHit hit;
				if (!Physics.Raycast(point, Vector3.down, out hit, 300f, LayerMask.GetMask(new string[]
				{
					"TerrainPlane"
				})))
				{
					// Out of tries with no hit, the point falls back to y 0.
					if (attempts <= 0)
					{
						point.y = 0f;
						break;
					}
				}
				else
				{
					point.y = hit.point.y;
					// A hit below -2.5 is retried, but kept if it is the last try.
					if (point.y >= -2.5f || attempts <= 0)
					{
						break;
					}
				}
			}
			points[i] = point;
		}
		return points;
	}

	public Vector3[] GenerateSpawnPointsAroundPoint(Vector3 position, float radius, int amount)
	{
		Bounds bounds = base.gameObject.GetComponent<Collider>().bounds;
		Vector3[] points = new Vector3[amount];
		for (int i = 0; i < amount; i = checked(i + 1))
		{
			int attempts = 10;
			bool found = false;
			for (;;)
			{
				// Starting outside the bounds forces at least one sample; up to 100 disc samples
				// are drawn until one falls within 0 to size on x and z, and the last is used even
				// if none does.
				Vector3 point = new Vector3(-1f, -1f, -1f);
				int tries = 100;
				while (tries > 0 && (point.x < 0f || point.z < 0f || point.x > bounds.size.x || point.z > bounds.size.z))
				{
					Vector2 offset = UnityEngine.Random.insideUnitCircle * radius;
					point = position + new Vector3(offset.x, 0f, offset.y);
					tries--;
				}
				point.y = 100f;
				RaycastHit[] hits = Physics.RaycastAll(point, Vector3.down, 300f);
				if (hits.Length != 0)
				{
					// Highest hit first, so the topmost hit with a walkable node on the Unit layer
					// wins; the point is set 0.01 above that node.
					hits = hits.OrderByDescending((RaycastHit n) => n.point.y).ToArray<RaycastHit>();
					for (int j = 0; j < hits.Length; j = checked(j + 1))
					{
						LandMovementSystemNode node = LandMovementSystemManager.Instance.GetNodeSafe(LandMovementSystemLayer.Unit, hits[j].point);
						if (node != null && node.Walkable)
						{
							point.y = node.worldPos.y + 0.01f;
							points[i] = point;
							found = true;
							break;
						}
					}
				}
				// attempts is checked before it drops, so up to 11 samples are tried.
				if (found || attempts <= 0)
				{
					break;
				}
				attempts = checked(attempts - 1);
			}
			if (!found)
			{
				// On failure an earlier point is reused: integer Random.Range excludes the upper
				// bound, so for i of 3 it picks index 0 or 1; the first point falls back to the
				// centre position.
				if (i > 0)
				{
					points[i] = points[UnityEngine.Random.Range(0, checked(i - 1))];
				}
				else
				{
					points[i] = position;
				}
				MonoBehaviour.print(points[i]);
			}
		}
		return points;
	}

	private Renderer renderer;

	/// <summary>
	/// Only the AudioSource of each pair is used by the play and stop methods.
	/// </summary>
	public List<ValueTuple<AudioSource, float>> audioSources = new List<ValueTuple<AudioSource, float>>();

	public MeshFilter worldGround;

	public MeshCollider worldCollider;

	public List<Tuple<int, int>> worldGroundVertSolver;

	public float min;

	public GameObject[] clouds;

	public TerrainSize size;

	public GameObject water;

	public bool waterIsIce;

	/// <summary>
	/// For each cut: the ice collider, the hole, and the triangle indices removed from it.
	/// </summary>
	private List<Tuple<MeshCollider, TerrainHole, List<int>>> iceColliderRemovedData = new List<Tuple<MeshCollider, TerrainHole, List<int>>>();

	private static CustomTerrain instance;

	/// <summary>
	/// Per-vertex local heights, matching the mesh vertex array by index.
	/// </summary>
	private float[] originalHeights;

	private float[] rootHeights;
}
