/*
 * Modular castle pieces that snap together through attachment points and are tracked in one static
 * list. In the custom battle editor, Start gives each point a preview mesh object.
 * DrawAllAttachmentPoints places those previews where the part being placed would sit. BuildUpdate
 * links nearby parts: each free point probes outward along its direction and binds the first part
 * whose pivot it lands on, and bound points are hidden. FindConnectedParts follows these links
 * depth-first into a tree of walkable parts and subscribes to their destruction so walkability can
 * be rechecked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CastleBuildingPart : MonoBehaviour
{
	[System.Serializable]
	public class AttachmentPoint
	{
		public Collider origin;

		/// <summary>
		/// A local-space direction, converted with TransformDirection wherever it is used.
		/// </summary>
		public Vector3 direction;

		/// <summary>
		/// Assigned only by InternalBuildUpdate; nothing here clears it.
		/// </summary>
		[Readonly]
		public CastleBuildingPart attachedPart;

		[HideInInspector]
		public MeshFilter previewMeshFilter;

		[HideInInspector]
		public MeshRenderer previewMeshRenderer;

		[HideInInspector]
		public MeshCollider previewMeshCollider;
	}

	public AttachmentPoint[] attachmentPoints;

	public Transform[] placementHeightPoints;

	public bool useFixedRotations;

	public float[] allowedRotations;

	public bool traversable = true;

	public float width = 1f;

	/// <summary>
	/// Sets the neighbour offset (length × 2) and the match tolerance (length × 2 + 1).
	/// </summary>
	public float length = 1f;

	private LandMovementSurfaceObject surface;

	private HealthComponent hc;

	[Readonly]
	public bool destroyed;

	/// <summary>
	/// Every part adds itself in Awake and removes itself in OnDestroy.
	/// </summary>
	private static List<CastleBuildingPart> instances = new List<CastleBuildingPart>();

	public static List<CastleBuildingPart> Instances
	{
		get
		{
			return instances;
		}
	}

	public LandMovementSurfaceObject Surface
	{
		get
		{
			return surface;
		}
	}

	public HealthComponent HealthComponent
	{
		get
		{
			return hc;
		}
	}

	private void Awake()
	{
		instances.Add(this);
		HideAttachmentPoints();
		surface = base.gameObject.GetComponent<LandMovementSurfaceObject>();
		hc = base.gameObject.GetComponent<HealthComponent>();
		if (hc != null)
		{
			// On death this flags the part and destroys only this component, which removes it from
			// instances through OnDestroy. The GameObject remains.
			hc.onKill += delegate
			{
				destroyed = true;
				Object.Destroy(this);
			};
		}
	}

	private void Start()
	{
		// Preview objects exist only in the custom battle editor.
		if (!GameManager.IsCustomBattleEditor)
		{
			return;
		}
		for (int i = 0; i < attachmentPoints.Length; i++)
		{
			GameObject gameObject = new GameObject("AttachmentPointPreview");
			gameObject.transform.SetParent(base.transform);
			gameObject.transform.localScale = Vector3.one * 100f;
			gameObject.transform.localPosition = Vector3.zero;
			attachmentPoints[i].previewMeshFilter = gameObject.AddComponent<MeshFilter>();
			attachmentPoints[i].previewMeshRenderer = gameObject.AddComponent<MeshRenderer>();
			attachmentPoints[i].previewMeshRenderer.sharedMaterial = CustomBattleEditor.Instance.objectPreviewMaterial;
			attachmentPoints[i].previewMeshCollider = gameObject.AddComponent<MeshCollider>();
			attachmentPoints[i].previewMeshCollider.convex = true;
			attachmentPoints[i].previewMeshCollider.isTrigger = true;
			// The preview is convex and a trigger, on the TerrainPlane layer, so it can be hit by
			// raycasts without colliding physically.
			gameObject.layer = LayerMask.NameToLayer("TerrainPlane");
		}
	}

	public static void DrawAllAttachmentPoints(Mesh previewMesh, CastleBuildingPart currentPart)
	{
		for (int i = 0; i < instances.Count; i++)
		{
			if (instances[i] != null)
			{
				instances[i].ShowAttachmentPoints(previewMesh, currentPart);
			}
		}
	}

	public static void HideAllAttachmentPoints()
	{
		for (int i = 0; i < instances.Count; i++)
		{
			if (instances[i] != null)
			{
				instances[i].HideAttachmentPoints();
			}
		}
	}

	public void HideAttachmentPoints()
	{
		if (attachmentPoints == null)
		{
			return;
		}
		for (int i = 0; i < attachmentPoints.Length; i++)
		{
			// Acts only on points whose origin is active; the preview is hidden together with its
			// origin.
			if (attachmentPoints[i].origin.gameObject.activeInHierarchy)
			{
				attachmentPoints[i].origin.gameObject.SetActive(false);
				if (attachmentPoints[i].previewMeshFilter != null)
				{
					attachmentPoints[i].previewMeshFilter.gameObject.SetActive(false);
				}
			}
		}
	}

	[ContextMenu("ShowAttachmentPoints")]
	public void ShowAttachmentPoints(Mesh previewMesh, CastleBuildingPart currentPart)
	{
		if (attachmentPoints == null)
		{
			return;
		}
		for (int i = 0; i < attachmentPoints.Length; i++)
		{
			// Skips bound points and points already shown, so a repeated call does not reposition
			// previews that are already visible.
			if (!(attachmentPoints[i].attachedPart == null) || attachmentPoints[i].origin.gameObject.activeInHierarchy)
			{
				continue;
			}
			attachmentPoints[i].origin.gameObject.SetActive(true);
			if (!(attachmentPoints[i].previewMeshFilter != null))
			{
				continue;
			}
			attachmentPoints[i].previewMeshFilter.gameObject.SetActive(true);
			attachmentPoints[i].previewMeshFilter.sharedMesh = previewMesh;
			attachmentPoints[i].previewMeshFilter.transform.position = CalculateNeighbourPoint(currentPart, attachmentPoints[i]);
			// Points the preview along the world attachment direction, then tilts it -90° about
			// its own X axis.
			attachmentPoints[i].previewMeshFilter.transform.rotation = Quaternion.LookRotation(base.transform.TransformDirection(attachmentPoints[i].direction));
			attachmentPoints[i].previewMeshFilter.transform.Rotate(-90f, 0f, 0f, Space.Self);
			attachmentPoints[i].previewMeshCollider.sharedMesh = previewMesh;
			ShowAttachmentPoint(attachmentPoints[i]);
		}
	}

	public static void BuildUpdate(Vector3 position, bool updateAll = false)
	{
		for (int i = 0; i < instances.Count; i++)
		{
			// Rebuilds only parts within 25 units of position unless updateAll is set.
			if (updateAll || Vector3.Distance(position, instances[i].transform.position) < 25f)
			{
				instances[i].InternalBuildUpdate();
			}
		}
		if (GameManager.IsCustomBattleEditor)
		{
			CustomBattleEditor.UpdateTrees();
		}
	}

	[ContextMenu("InternalBuildUpdate")]
	private void InternalBuildUpdate()
	{
		if (attachmentPoints != null)
		{
			for (int i = 0; i < attachmentPoints.Length; i++)
			{
				if (!(attachmentPoints[i].attachedPart == null))
				{
					continue;
				}
				bool flag = false;
				// Probes 2, 4 and 6 units out and stops at the first match.
				for (float num = 2f; num < 7f; num += 2f)
				{
					if (flag)
					{
						break;
					}
					Vector3 position = base.gameObject.transform.TransformPoint(attachmentPoints[i].origin.transform.localPosition);
					// The origin is flattened to the part's pivot height before stepping out, so
					// the probe matches neighbours placed on the same level.
					position.y = base.gameObject.transform.position.y;
					position += base.gameObject.transform.TransformDirection(attachmentPoints[i].direction) * num;
					for (int j = 0; j < instances.Count; j++)
					{
						// A match needs a different part whose pivot is within 0.2 of the probe
						// point, and a flat distance from the origin under length × 2 + 1. For
						// length 1, that limit is 3.
						if (!flag && !(instances[j] == this) && Vector3.Distance(position, instances[j].transform.position) < 0.2f && Mathp.FlatDistance(attachmentPoints[i].origin.transform.TransformPoint(Mathp.zeroVector), instances[j].transform.position) < instances[j].length * 2f + 1f)
						{
							attachmentPoints[i].attachedPart = instances[j];
							flag = true;
						}
					}
				}
			}
			// Bound points are hidden, so only free points remain offered for placement.
			for (int k = 0; k < attachmentPoints.Length; k++)
			{
				if (attachmentPoints[k].attachedPart != null && attachmentPoints[k].origin.gameObject.activeInHierarchy)
				{
					attachmentPoints[k].origin.gameObject.SetActive(false);
					if (attachmentPoints[k].previewMeshFilter != null)
					{
						attachmentPoints[k].previewMeshFilter.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	public Vector3 CalculateNeighbourPoint(CastleBuildingPart other, AttachmentPoint ap)
	{
		Vector3 position = base.gameObject.transform.TransformPoint(ap.origin.transform.localPosition);
		position.y = base.gameObject.transform.position.y;
		// Places the neighbour's pivot other.length × 2 out along the direction. For length 1, 2
		// or 3, this lands on the probe distances 2, 4 or 6.
		position += base.gameObject.transform.TransformDirection(ap.direction) * (other.length * 2f);
		return position;
	}

	public static LinkedList FindConnectedParts(CastleBuildingPart _part, LandMovementSurfaceObject surface)
	{
		LinkedList linkedList = new LinkedList();
		// The starting part is the tree root and is marked visited first, so no link can add it
		// back.
		linkedList.root = new LinkedListItem { part = _part };
		HashSet<CastleBuildingPart> alreadyAddedParts = new HashSet<CastleBuildingPart>();
		alreadyAddedParts.Add(_part);
		AppendNeighbours(ref linkedList.root, _part, null, ref alreadyAddedParts);
		return linkedList;
	}

	private static void AppendNeighbours(ref LinkedListItem currentItem, CastleBuildingPart part, CastleBuildingPart previousPart, ref HashSet<CastleBuildingPart> alreadyAddedParts)
	{
		for (int i = 0; i < part.attachmentPoints.Length; i++)
		{
			// Ignores empty links, self links, the link back to the part just visited, parts
			// without a surface and non-traversable parts.
			if (!(part.attachmentPoints[i].attachedPart != null) || part.attachmentPoints[i].attachedPart == part || part.attachmentPoints[i].attachedPart == previousPart || !(part.attachmentPoints[i].attachedPart.Surface != null) || !part.attachmentPoints[i].attachedPart.traversable)
			{
				continue;
			}
			CastleBuildingPart otherPart = part.attachmentPoints[i].attachedPart;
			if (alreadyAddedParts.Contains(otherPart))
			{
				continue;
			}
			if (otherPart.HealthComponent != null)
			{
				// Every FindConnectedParts call adds another handler. When the part dies, its
				// surface rechecks walkability across everything connected to it.
				otherPart.HealthComponent.onKill += delegate
				{
					if (otherPart.Surface != null)
					{
						otherPart.Surface.TestWalkableOnAllConnectedParts();
					}
				};
			}
			LinkedListItem linkedListItem = new LinkedListItem(part.attachmentPoints[i].attachedPart);
			currentItem.connectedParts.Add(linkedListItem);
			linkedListItem.parent = currentItem;
			// The part is marked visited before the recursion, which stops loops in the attachment
			// graph.
			alreadyAddedParts.Add(otherPart);
			AppendNeighbours(ref linkedListItem, part.attachmentPoints[i].attachedPart, part, ref alreadyAddedParts);
		}
	}

	private void OnDrawGizmosSelected()
	{
		// Draws the local right (red), forward (blue) and up (green) axes, each 10 units long.
		Gizmos.color = Color.red;
		Gizmos.DrawLine(base.gameObject.transform.position, base.gameObject.transform.position + base.gameObject.transform.right * 10f);
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(base.gameObject.transform.position, base.gameObject.transform.position + base.gameObject.transform.forward * 10f);
		Gizmos.color = Color.green;
		Gizmos.DrawLine(base.gameObject.transform.position, base.gameObject.transform.position + base.gameObject.transform.up * 10f);
	}

	public void HideAttachmentPoint(AttachmentPoint ap)
	{
		if (ap.previewMeshRenderer != null)
		{
			// Toggles only the renderer; the preview object and its collider stay active.
			ap.previewMeshRenderer.enabled = false;
		}
	}

	public void ShowAttachmentPoint(AttachmentPoint ap)
	{
		if (ap.previewMeshRenderer != null)
		{
			ap.previewMeshRenderer.enabled = true;
		}
	}

	private void OnDestroy()
	{
		instances.Remove(this);
	}
}
