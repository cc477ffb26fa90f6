/*
 * Draws a debug view of the unit-layer navigation grid near the main camera using GPU instancing.
 * Awake builds the instancing-enabled materials, a cube mesh and a thin line quad once. While the
 * tool is active and mode is nonzero, Update collects one transform per visible node, plus
 * neighbour links in some modes, into groups keyed by mesh and material through AddToBatchGroup.
 * It then sends each group to Graphics.DrawMeshInstanced in chunks. Activate turns the drawing on
 * and off.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class NavigationGridDrawer : DebugToolBehaviour
{
	/// <summary>
	/// Palette for mode 5, indexed by nodeArea modulo its 14 entries; for example, area 15 gives
	/// index 1 (blue).
	/// </summary>
	private static readonly Color[] groupColors = new Color[]
	{
		new Color(1.0f, 0.0f, 0.0f, 1.0f),
		new Color(0.0f, 0.0f, 1.0f, 1.0f),
		new Color(0.0f, 1.0f, 0.0f, 1.0f),
		new Color(1.0f, 0.0f, 1.0f, 1.0f),
		new Color(0.0f, 1.0f, 1.0f, 1.0f),
		new Color(1.0f, 1.0f, 0.0f, 1.0f),
		new Color(1.0f, 0.0f, 0.5f, 1.0f),
		new Color(1.0f, 0.5f, 0.0f, 1.0f),
		new Color(0.5f, 1.0f, 0.0f, 1.0f),
		new Color(0.0f, 1.0f, 0.5f, 1.0f),
		new Color(0.0f, 0.5f, 1.0f, 1.0f),
		new Color(0.5f, 0.0f, 1.0f, 1.0f),
		new Color(0.235f, 0.235f, 0.235f, 1.0f),
		new Color(1.0f, 1.0f, 1.0f, 1.0f)
	};
 
	/// <summary>
	/// All transforms queued this frame for one mesh and material pair, so the pair can be drawn
	/// with instanced calls.
	/// </summary>
	private class BatchGroup
	{
		public Mesh mesh;
		public Material material;
		public List<Matrix4x4> matrices;
	}
	/// <summary>
	/// Groups are kept from frame to frame and only their matrices are cleared, so the list grows
	/// only when a new mesh and material pair first appears.
	/// </summary>
	private List<BatchGroup> batchGroups = new List<BatchGroup>(1024);
 
	/// <summary>
	/// DrawMeshInstanced accepts at most 1023 instances per call, so larger groups are split.
	/// </summary>
	const int batchSize = 1023;
	private bool active;
 
	/// <summary>
	/// 0 draws nothing; 1, 3 and 5 hide unwalkable nodes; 2 and 4 show them in red; 3 and 4 also
	/// draw links; 5 colours nodes by nodeArea.
	/// </summary>
	public int mode = 0;
 
	private Mesh cubeMesh;
	private Mesh lineMesh;
	private Material defaultMaterial;
	private Material lineMaterial;
	private Material redMaterial;
	private Material yellowMaterial;
	private Material[] groupMaterials;
 
	public static NavigationGridDrawer Instance { get; private set; }
 
	private void Awake()
	{
		Instance = this;
 
		defaultMaterial = new Material(Shader.Find("Diffuse"));
		// Instancing must be enabled for DrawMeshInstanced, and the copies made with Instantiate
		// below start from this material.
		defaultMaterial.enableInstancing = true;
		lineMaterial = Instantiate(defaultMaterial);
		lineMaterial.color = Color.cyan;
		redMaterial = Instantiate(defaultMaterial);
		redMaterial.color = Color.red;
		yellowMaterial = Instantiate(defaultMaterial);
		yellowMaterial.color = Color.yellow;
 
		// The primitive is created only to take its cube mesh, and the temporary object is
		// destroyed straight away.
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		cubeMesh = go.GetComponent<MeshFilter>().sharedMesh;
		Destroy(go);
 
		lineMesh = new Mesh();
		// The quad is 0.01 wide (0.005 each side of the centre) and one unit long along z, centred
		// on the origin. Scaling z by a link's length and aiming +z along it makes it span two
		// nodes.
		float width = 0.01f;
		width *= 0.5f;
		lineMesh.vertices = new Vector3[] {
			new Vector3(-width, 0, -0.5f),
			new Vector3(width, 0, -0.5f),
			new Vector3(-width, 0, 0.5f),
			new Vector3(width, 0, 0.5f)
		};
		// The winding and the upward normals make the quad face up so it is lit from above.
		lineMesh.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
		lineMesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
 
		groupMaterials = new Material[groupColors.Length];
		for (int i = 0; i < groupMaterials.Length; i++)
		{
			groupMaterials[i] = Instantiate(defaultMaterial);
			groupMaterials[i].color = groupColors[i];
		}
	}
 
	private void Update()
	{
		// Nothing is drawn until the tool is activated and a nonzero mode is chosen.
		if (!active || mode == 0)
		{
			return;
		}
 
		if (LandMovementSystemManager.Instance == null)
		{
			return;
		}
 
		LandMovementSystemData layerData = LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit);
 
		if (layerData == null)
		{
			return;
		}
 
		// Nodes are drawn within 50 units of the camera; links only within 25. Both limits are
		// compared as squares to avoid square roots.
		float viewRange = 50;
		float neighbourViewRange = 25;
		float viewRangeSq = viewRange * viewRange;
		float neighbourViewRangeSq = neighbourViewRange * neighbourViewRange;
 
		Vector3 scale = Vector3.one * 0.1f;
		Vector3 yOffset = Vector3.up * 0.025f;
 
		// Matrices from the previous frame are dropped, but the group objects and their lists are
		// reused.
		batchGroups.ForEach((n) => n.matrices.Clear());
 
		Vector3 camPos = Camera.main.transform.position;
 
		//foreach node on grid
		for (int i = 0; i < layerData.nodes.Length; i++)
		{
			//not near camera quickly exit
			if (Mathp.Abs(layerData.nodes[i].worldPos.x - camPos.x) > viewRange || Mathp.Abs(layerData.nodes[i].worldPos.z - camPos.z) > viewRange)
			{
				continue;
			}
 
			//precise distance check
			float distFromCam = (layerData.nodes[i].worldPos - camPos).sqrMagnitude;
			// The earlier box test on x and z is a cheap rejection. This squared distance also
			// includes height, so a node in the box can still be skipped.
			if (distFromCam > viewRangeSq)
			{
				continue;
			}
 
			// Links are drawn only in modes 3 and 4, only near the camera, and only between two
			// walkable nodes.
			if (distFromCam < neighbourViewRangeSq && mode > 2 && mode <= 4)
			{
				//Draw links
				for (int j = 0; j < layerData.nodes[i].neighbours.Length; j++)
				{
					if (layerData.nodes[i].walkable && layerData.nodes[layerData.nodes[i].neighbours[j]].walkable)
					{
						Vector3 heading = (layerData.nodes[layerData.nodes[i].neighbours[j]].worldPos - layerData.nodes[i].worldPos);
						Quaternion rot = Quaternion.LookRotation(heading);
						// For a node at (0,0,0) and a neighbour at (1,0,0), the heading has length
						// 1. The quad is centred at (0.5,0.025,0), turned to face +x and stretched
						// to length 1.
						AddToBatchGroup(lineMesh, lineMaterial, Matrix4x4.TRS(layerData.nodes[i].worldPos + (heading * 0.5f) + yOffset, rot, new Vector3(1, 1, heading.magnitude)));
					}
				}
			}
 
			//Set node rendering parameters
			Mesh mesh = cubeMesh;
			Material mat = defaultMaterial;
			Vector3 position = layerData.nodes[i].worldPos;
			Quaternion rotation = Quaternion.identity;
			Vector3 nodeScale = scale;
 
			// In modes 1, 3 and 5, unwalkable nodes are skipped entirely; their links were already
			// filtered out above.
			if ((mode == 1 || mode == 3 || mode == 5) && !layerData.nodes[i].walkable)
			{
				continue;
			}
 
			if ((mode == 2 || mode == 4) && !layerData.nodes[i].walkable)
			{
				mat = redMaterial;
			}
			if (mode == 5)
			{
				mat = groupMaterials[layerData.nodes[i].nodeArea % groupMaterials.Length];
			}
			AddToBatchGroup(mesh, mat, Matrix4x4.TRS(position, rotation, nodeScale));
		}
 
		for (int j = 0; j < batchGroups.Count; j++)
		{
			// A group of 2500 matrices is drawn as three calls of 1023, 1023 and 454 instances.
			for (int i = 0, size = batchGroups[j].matrices.Count; i < size; i += batchSize)
			{
				Graphics.DrawMeshInstanced(batchGroups[j].mesh, 0, batchGroups[j].material, batchGroups[j].matrices.GetRange(i, Mathf.Min(batchSize, size - i)));
			}
		}
	}
 
	/// <summary>
	/// Does a linear search for a group with the same mesh and material and creates a group on
	/// first use; the lists stay short because only a few pairs exist.
	/// </summary>
	private void AddToBatchGroup(Mesh mesh, Material material, Matrix4x4 matrix)
	{
		for (int i = 0; i < batchGroups.Count; i++)
		{
			if (batchGroups[i].mesh == mesh && batchGroups[i].material == material)
			{
				batchGroups[i].matrices.Add(matrix);
				return;
			}
		}
 
		batchGroups.Add(new BatchGroup { mesh = mesh, material = material, matrices = new List<Matrix4x4> { matrix } });
	}
 
	public override void Activate(bool on)
	{
		active = on;
	}
 
	public override void ResetTool()
	{
	}
}
