/*
 * A building piece that snaps to its neighbours through child attachment points and decides which
 * pieces may rest on it. Awake adds it to ModularBuildingSystem's shared list. Placed caches world
 * positions, and InternalBuildUpdate then links each free slot to any registered piece at that
 * spot, recording this piece in the other piece's parents. AllowFloor and AllowStairs read those
 * links to gate placement previews. When the health component reports a kill, the piece kills
 * dependants that have no other parent, notifies its parents and reruns the walkability test on
 * its cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

public class ModularBuilding : MonoBehaviour
{
	public ModularAttachmentPoint[] AttachmentPoints
	{
		get
		{
			return this.attachmentPoints;
		}
	}

	public Vector3 Position { get; set; }

	public bool AllowFloor
	{
		get
		{
			if (this.attachmentPoints.Length == 0)
			{
				return false;
			}
			// num counts attached walls and num2 counts attached pillars. vector keeps the last
			// wall's position, which is the only wall when num is 1.
			int num = 0;
			int num2 = 0;
			Vector3 vector = Mathp.zeroVector;
			for (int i = 0; i < this.attachmentPoints.Length; i++)
			{
				if (this.attachmentPoints[i].attachedPart != null)
				{
					if (this.attachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Wall)
					{
						vector = this.attachmentPoints[i].attachedPart.Position;
						num++;
					}
					if (this.attachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Pillar)
					{
						num2++;
					}
					else if (this.attachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Stairs)
					{
						// Any attached stairs rule out a floor at once.
						return false;
					}
				}
			}
			// One wall plus two pillars is accepted only when neither pillar lies within 2.75
			// units of the wall. A pillar 2.0 units from the wall rejects the floor.
			if (num == 1 && num2 == 2)
			{
				for (int j = 0; j < this.attachmentPoints.Length; j++)
				{
					if (this.attachmentPoints[j].attachedPart != null && this.attachmentPoints[j].attachedPart.type == ModularBuilding.ModularBuildingType.Pillar && Vector3.Distance(this.attachmentPoints[j].attachedPart.Position, vector) < 2.75f)
					{
						return false;
					}
				}
				return true;
			}
			// Otherwise two walls or three pillars are enough: 2 walls and 0 pillars gives true,
			// while 1 wall and 1 pillar gives false.
			return num >= 2 || num2 >= 3;
		}
	}

	public bool AllowStairs
	{
		get
		{
			if (this.attachmentPoints.Length == 0)
			{
				return false;
			}
			// Stairs are refused where a floor is already attached.
			for (int i = 0; i < this.attachmentPoints.Length; i++)
			{
				if (this.attachmentPoints[i].attachedPart != null && this.attachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Floor)
				{
					return false;
				}
			}
			return true;
		}
	}

	public int ValidParentCount
	{
		get
		{
			int num = 0;
			// Unity's overloaded null test also treats destroyed parents as null, so only live
			// parents are counted.
			for (int i = 0; i < this.parents.Count; i++)
			{
				if (this.parents[i] != null)
				{
					num++;
				}
			}
			return num;
		}
	}

	private void Awake()
	{
		ModularBuildingSystem.RegisterBuilding(this);
		// Collects every ModularAttachmentPoint on this object and its children. Start may reorder
		// them later.
		this.attachmentPoints = base.gameObject.GetComponentsInChildren<ModularAttachmentPoint>();
		this.surfaceObject = base.gameObject.GetComponent<LandMovementSurfaceObject>();
	}

	private void Start()
	{
		if (!GameManager.IsCustomBattleEditor)
		{
			this.Placed();
			HealthComponent component = base.gameObject.GetComponent<HealthComponent>();
			if (component != null)
			{
				// On death the handler detaches dependants, rechecks which pieces of the cluster
				// are still walkable, then removes this component, whose OnDestroy unregisters it.
				component.onKill += delegate()
				{
					this.DestroyDependencies();
					ModularBuildingSystem.TestIsWalkableOnCluster(this.clusterIndex);
					UnityEngine.Object.Destroy(this);
				};
			}
			// A stable sort that puts slots whose first allowed type is Wall or SmallWall ahead of
			// the rest. allowedTypes must hold at least one entry.
			this.attachmentPoints = (from n in this.attachmentPoints
			orderby n.allowedTypes[0] == ModularBuilding.ModularBuildingType.Wall || n.allowedTypes[0] == ModularBuilding.ModularBuildingType.SmallWall descending
			select n).ToArray<ModularAttachmentPoint>();
		}
		if (GameManager.IsCustomBattleRuntime)
		{
			Tower component2 = base.gameObject.GetComponent<Tower>();
			if (component2 != null)
			{
				component2.forbitDestruction = true;
			}
		}
	}

	/// <summary>
	/// Links each empty slot to every piece in buildings whose cached Position lies within 0.1
	/// units of the slot's cached Position (squared distance under 0.010000001) and whose type the
	/// slot allows. The piece found also records this one in its parents. Relies on Placed having
	/// set both positions, and the list may include this piece itself.
	/// </summary>
	public void InternalBuildUpdate(ref List<ModularBuilding> buildings)
	{
		float num = 0.010000001f;
		for (int i = 0; i < this.attachmentPoints.Length; i++)
		{
			// Filled slots are skipped, so repeated updates leave existing links alone.
			if (!(this.attachmentPoints[i].attachedPart != null))
			{
				for (int j = 0; j < buildings.Count; j++)
				{
					Vector3 vector = this.attachmentPoints[i].Position - buildings[j].Position;
					if (vector.sqrMagnitude < num && Array.IndexOf<ModularBuilding.ModularBuildingType>(this.attachmentPoints[i].allowedTypes, buildings[j].type) != -1)
					{
						this.attachmentPoints[i].attachedPart = buildings[j];
						buildings[j].parents.Add(this);
					}
				}
			}
		}
	}

	/// <summary>
	/// Snapshots the world positions of the piece and its slots. InternalBuildUpdate compares only
	/// these cached values, so a piece that moves must call this again before it is relinked.
	/// </summary>
	public void Placed()
	{
		this.Position = base.transform.position;
		for (int i = 0; i < this.attachmentPoints.Length; i++)
		{
			this.attachmentPoints[i].Position = this.attachmentPoints[i].transform.position;
		}
	}

	/// <summary>
	/// Force-kills each part held in a non-foundation slot whose only live parent is this piece
	/// (ValidParentCount of 1 or less). A window without health has its GlassWindow destroyed
	/// instead. Parts with another parent survive, and every other live parent is then told through
	/// AttachedPartDestroyed.
	/// </summary>
	private void DestroyDependencies()
	{
		for (int i = 0; i < this.attachmentPoints.Length; i++)
		{
			if (Array.IndexOf<ModularBuilding.ModularBuildingType>(this.attachmentPoints[i].allowedTypes, ModularBuilding.ModularBuildingType.Foundation) == -1 && this.attachmentPoints[i].attachedPart != null && this.attachmentPoints[i].attachedPart.ValidParentCount <= 1)
			{
				HealthComponent healthComponent;
				if ((healthComponent = this.attachmentPoints[i].attachedPart.GetComponent<HealthComponent>()) != null)
				{
					healthComponent.ForceKill();
				}
				if (healthComponent == null && this.attachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Window)
				{
					GlassWindow componentInChildren;
					if ((componentInChildren = this.attachmentPoints[i].attachedPart.GetComponentInChildren<GlassWindow>()) != null)
					{
						componentInChildren.DestroyWindow();
					}
				}
			}
		}
		if (this.parents.Count > 0)
		{
			for (int j = 0; j < this.parents.Count; j++)
			{
				// This piece can appear in its own parents because InternalBuildUpdate scans the
				// whole list, so that entry is skipped.
				if (this.parents[j] != null && this.parents[j] != this)
				{
					this.parents[j].AttachedPartDestroyed(this);
				}
			}
		}
	}

	/// <summary>
	/// Only the loss of a wall or pillar matters here. Its slot is emptied, and any floor still
	/// held is killed once AllowFloor no longer holds.
	/// </summary>
	private void AttachedPartDestroyed(ModularBuilding building)
	{
		if (building.type == ModularBuilding.ModularBuildingType.Wall || building.type == ModularBuilding.ModularBuildingType.Pillar)
		{
			for (int i = 0; i < this.attachmentPoints.Length; i++)
			{
				if (this.attachmentPoints[i].attachedPart == building)
				{
					this.attachmentPoints[i].attachedPart = null;
				}
				// Start sorts wall-type slots first, so a wall held in such a slot is cleared
				// before the floor slots are judged.
				if (this.attachmentPoints[i].attachedPart != null && this.attachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Floor && !this.AllowFloor)
				{
					HealthComponent component = this.attachmentPoints[i].attachedPart.GetComponent<HealthComponent>();
					if (component != null)
					{
						component.ForceKill();
					}
				}
			}
		}
	}

	[ContextMenu("TestIfWalkable")]
	public void TestIfWalkable()
	{
		// Without a surface object the piece can never be walkable.
		if (this.surfaceObject == null)
		{
			this.isWalkable = false;
			return;
		}
		LandMovementSystemNode landMovementSystemNode = null;
		LandMovementSystemData data = LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit);
		if (data == null)
		{
			this.isWalkable = false;
			return;
		}
		// The first walkable node the piece provides becomes the start of the path query.
		for (int i = 0; i < this.surfaceObject.providedNodeIndices.Count; i++)
		{
			if (data.nodes[this.surfaceObject.providedNodeIndices[i]].walkable)
			{
				landMovementSystemNode = data.nodes[this.surfaceObject.providedNodeIndices[i]];
				break;
			}
		}
		if (landMovementSystemNode == null)
		{
			this.isWalkable = false;
			return;
		}
		// isWalkable is not changed here; only SetHasPathToTerrain updates it.
		LandMovementSystemManager.Instance.AddPathRequest(new LandMovementPathRequest(landMovementSystemNode, this));
	}

	public void SetHasPathToTerrain(bool hasPath)
	{
		// Changes are applied only when the value flips, so a repeated answer does not rewrite
		// nodes or wake every agent.
		if (this.isWalkable != hasPath)
		{
			this.isWalkable = hasPath;
			if (this.surfaceObject != null)
			{
				this.surfaceObject.isWalkableTower = this.isWalkable;
				LandMovementSystemData data = LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit);
				for (int i = 0; i < this.surfaceObject.providedNodeIndices.Count; i++)
				{
					LandMovementSystemNode landMovementSystemNode = data.nodes[this.surfaceObject.providedNodeIndices[i]];
					landMovementSystemNode.isTerrain = this.surfaceObject.isTerrain;
					landMovementSystemNode.isBuilding = this.surfaceObject.isTower;
					landMovementSystemNode.isClimbableBuilding = this.isWalkable;
				}
				// Every land agent is flagged so it re-reads its current node under the new flags.
				for (int j = 0; j < LandMovementAgent.Instances.Count; j++)
				{
					LandMovementAgent.Instances[j].currentNodeChanged = true;
				}
			}
		}
	}

	private void OnDestroy()
	{
		ModularBuildingSystem.UnregisterBuilding(this);
	}

	public ModularBuilding.ModularBuildingType type;

	public bool allowSinglePlacement;

	public bool allowHeightVariation;

	[DrawIfTrue("allowHeightVariation")]
	public Vector2 heightVariationHeight;

	public Transform[] lowerPlacementPoints;

	public Transform[] upperPlacementPoints;

	private LandMovementSurfaceObject surfaceObject;

	private ModularAttachmentPoint[] attachmentPoints;

	/// <summary>
	/// Pieces that hold this one in a slot. Entries can read as null once those pieces are
	/// destroyed.
	/// </summary>
	public List<ModularBuilding> parents = new List<ModularBuilding>();

	/// <summary>
	/// Index into ModularBuildingSystem's cluster list, set by CalculateBuildingClusters.
	/// </summary>
	[Readonly]
	public int clusterIndex;

	[SerializeField]
	[Readonly]
	private bool isWalkable;

	[Readonly]
	public bool isPlacementAllowed;

	public enum ModularBuildingType
	{
		Foundation,
		Wall,
		Floor,
		SmallWall,
		Stairs,
		Pillar,
		FoundationStairs,
		Window,
		Door,
		Invalid = -1
	}
}
