/*
 * Drops editor-placed units, and optionally objects, onto the terrain and deletes those whose new
 * spot is not valid. Units are handled in a fixed order: objects first, then ships, then
 * equipment, then the rest. Each unit gets a ground height from a downward raycast against the
 * TerrainPlane layer. That height is then adjusted by bridge, mesh, animal, siege-weapon and
 * terrain-hole values. Units stacked on a unit through placedOn are shifted by the same vertical
 * offset. Power wires and squad visuals are redrawn at the end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CustomBattleEditor : MonoBehaviour
{
	/// <summary>
	/// When replaceUnitsOnly is true, objects are left where they are, and power wires are not
	/// redrawn afterwards.
	/// </summary>
	private void ReplaceUnits(bool replaceUnitsOnly, CustomBattleEditorUnit[] selectedUnits = null)
	{
		AlignToGround alignToGround = null;
		Animal animal = null;
		SiegeWeapon siegeWeapon = null;
		ModularBuilding building = null;
		BridgePlacement bridgePlacement = null;
		// Descending sorts on booleans put true first, so objects, then ships, then equipment, are
		// settled before the remaining units.
		CustomBattleEditorUnit[] units = ((selectedUnits == null) ? from n in UnityEngine.Object.FindObjectsOfType<CustomBattleEditorUnit>()
			where n != null
			select n : from n in selectedUnits
			where n != null
			select n).OrderByDescending((CustomBattleEditorUnit n) => n.isObject).ThenByDescending((CustomBattleEditorUnit n) => n.tag == "Ship").ThenByDescending((CustomBattleEditorUnit n) => n.isEquipment)
			.ToArray();
		foreach (CustomBattleEditorUnit customBattleEditorUnit in units)
		{
			if (customBattleEditorUnit == null || (replaceUnitsOnly && customBattleEditorUnit.isObject))
			{
				continue;
			}
			building = customBattleEditorUnit.GetComponent<ModularBuilding>();
			// Modular buildings, air vehicles and war planes are never repositioned here.
			if (building != null || customBattleEditorUnit.GetComponent<IAirVehicleController>() != null || customBattleEditorUnit.GetComponent<WarPlane>() != null)
			{
				continue;
			}
			// Units parented to a ship are skipped, since they move with their ship. A ship itself
			// is only checked for water depth.
			if (customBattleEditorUnit.tag == "Ship" || (customBattleEditorUnit.transform.parent != null && customBattleEditorUnit.transform.parent.tag == "Ship"))
			{
				if (!(customBattleEditorUnit.tag == "Ship"))
				{
					continue;
				}
				Ship component = customBattleEditorUnit.GetComponent<Ship>();
				if (Physics.Raycast(new Ray(customBattleEditorUnit.transform.position, Vector3.down), out var hitInfo2, float.PositiveInfinity, LayerMask.GetMask("TerrainPlane")))
				{
					// A ship is destroyed if the terrain below is closer than twice its
					// wave_defaultYPos, or if no terrain is found below it at all.
					if (hitInfo2.distance < component.wave_defaultYPos * 2f)
					{
						UnityEngine.Object.Destroy(customBattleEditorUnit.gameObject);
					}
				}
				else
				{
					UnityEngine.Object.Destroy(customBattleEditorUnit.gameObject);
				}
				continue;
			}
			if (customBattleEditorUnit.gameObject.tag == "ModularBridge" || !customBattleEditorUnit.dependsOnTerrain)
			{
				continue;
			}
			// The editor ice colliders are switched off while a terrain hole is placed, and
			// switched on again at the end of its placement.
			if (customBattleEditorUnit.isObject && customBattleEditorUnit.tag == "TerrainHole")
			{
				for (int j = 0; j < RandomEnvironmentGenerator.Instance.editorIceColliders.Count; j++)
				{
					if (RandomEnvironmentGenerator.Instance.editorIceColliders[j] != null)
					{
						RandomEnvironmentGenerator.Instance.editorIceColliders[j].enabled = false;
					}
				}
			}
			Vector3 position = customBattleEditorUnit.transform.position;
			float y = position.y;
			// The ray starts 100 above the unit and reaches 500, so only ground from 100 above to
			// 400 below is found. If nothing is hit, the height stays unchanged.
			if (Physics.Raycast(position + Vector3.up * 100f, Vector3.down, out var hitInfo, 500f, LayerMask.GetMask("TerrainPlane")))
			{
				y = hitInfo.point.y;
			}
			List<ModularBuilding> alreadyUpdatedModularParts;
			// The offset is taken from the raw ground height, before any bridge or mesh
			// correction. For example, a unit at y 5 over ground at 3 gets an offset of -2.
			float offset = y - position.y;
			// This moves each attached part onto its attachment point and records it, so no part
			// is handled twice. It also shifts the part's placedOn stack, then recurses only into
			// attached floors.
			void UpdateModularDependencies(ModularBuilding modularBuilding)
			{
				List<ModularBuilding> list = new List<ModularBuilding>();
				ModularAttachmentPoint[] attachmentPoints = modularBuilding.AttachmentPoints;
				foreach (ModularAttachmentPoint modularAttachmentPoint in attachmentPoints)
				{
					if (modularAttachmentPoint.attachedPart != null && modularAttachmentPoint.attachedPart.type != ModularBuilding.ModularBuildingType.Invalid && !alreadyUpdatedModularParts.Contains(modularAttachmentPoint.attachedPart))
					{
						modularAttachmentPoint.attachedPart.transform.position = modularAttachmentPoint.transform.position;
						modularAttachmentPoint.Position = modularAttachmentPoint.transform.position;
						alreadyUpdatedModularParts.Add(modularAttachmentPoint.attachedPart);
						if (modularAttachmentPoint.attachedPart.type == ModularBuilding.ModularBuildingType.Floor)
						{
							list.Add(modularAttachmentPoint.attachedPart);
						}
					}
				}
				if (modularBuilding.type != ModularBuilding.ModularBuildingType.Invalid)
				{
					UpdateUnitDependencies(modularBuilding.GetComponent<CustomBattleEditorUnit>(), offset);
				}
				for (int j = 0; j < list.Count; j++)
				{
					UpdateModularDependencies(list[j]);
				}
			}
			position.y = y;
			bridgePlacement = customBattleEditorUnit.GetComponent<BridgePlacement>();
			if (bridgePlacement != null)
			{
				// On a bridge, the height returned by the bridge placement replaces the ground
				// height.
				position.y = bridgePlacement.Place(bridgePlacement.transform.position).y;
			}
			UpdateUnitDependencies(customBattleEditorUnit, offset);
			// Plain units that end up below -2.5 and outside any terrain hole count as under water
			// and are deleted. Equipment and objects are always kept.
			if (customBattleEditorUnit.isEquipment || customBattleEditorUnit.isObject || !(position.y < -2.5f) || IsInTerrainHole(position))
			{
				if (customBattleEditorUnit.isEquipment && customBattleEditorUnit.GetComponent<MeshRenderer>() != null)
				{
					Bounds bounds = customBattleEditorUnit.GetComponent<MeshRenderer>().bounds;
					// This raises the pivot so the mesh bottom sits on the ground. For a mesh 2
					// tall whose centre is 0.5 above the pivot, the shift is 1 - 0.5 = 0.5.
					float num = bounds.size.y * 0.5f - (bounds.center.y - customBattleEditorUnit.transform.position.y);
					position.y += num;
				}
				animal = customBattleEditorUnit.GetComponentInFirstChildRow<Animal>();
				if (animal != null)
				{
					position.y += animal.GetHeightDifference();
					animal = null;
				}
				siegeWeapon = customBattleEditorUnit.GetComponentInFirstChildRow<SiegeWeapon>();
				if (siegeWeapon != null)
				{
					position.y += siegeWeapon.CorrectionHeight;
				}
				alignToGround = customBattleEditorUnit.GetComponent<AlignToGround>();
				if (alignToGround != null)
				{
					if (alignToGround.alignToGround)
					{
						alignToGround.transform.rotation = Quaternion.FromToRotation(alignToGround.transform.TransformDirection(alignToGround.relativeAngle), hitInfo.normal) * alignToGround.transform.rotation;
					}
					// The slope check uses the angle between the hit normal and world up. If the
					// slope is too steep, the object is destroyed and the rest of its placement is
					// skipped.
					if (alignToGround.useAngleDetection && Vector3.Angle(hitInfo.normal, Vector3.up) > alignToGround.placementAngle)
					{
						UnityEngine.Object.Destroy(alignToGround.gameObject);
						MessageSystem.Instance.ShowMessage("Objects has been destroyed, because the terrain slope was too high", 3f);
						alignToGround = null;
						continue;
					}
					alignToGround = null;
				}
				if (customBattleEditorUnit.isObject && customBattleEditorUnit.tag == "TerrainHole")
				{
					TerrainHole component2 = customBattleEditorUnit.GetComponent<TerrainHole>();
					if (component2 != null)
					{
						position.y += component2.depth;
					}
				}
				customBattleEditorUnit.transform.position = position;
				// lastPosition is kept in step with the new position.
				customBattleEditorUnit.lastPosition = position;
				alreadyUpdatedModularParts = new List<ModularBuilding>();
				if (building != null)
				{
					UpdateModularDependencies(building);
				}
				if (customBattleEditorUnit.isObject && customBattleEditorUnit.tag == "TerrainHole")
				{
					for (int k = 0; k < RandomEnvironmentGenerator.Instance.editorIceColliders.Count; k++)
					{
						if (RandomEnvironmentGenerator.Instance.editorIceColliders[k] != null)
						{
							RandomEnvironmentGenerator.Instance.editorIceColliders[k].enabled = true;
						}
					}
				}
			}
			else
			{
				MessageSystem.Instance.ShowMessage("Some units have been deleted, because they got placed under water!", 3f);
				List<CustomBattleEditorUnit> deletedSquads = null;
				DeleteObject(customBattleEditorUnit, ref deletedSquads);
			}
		}
		// This walks placedOn breadth-first and lifts every unit in the chain by the offset. The
		// counter stops the walk after 10000 moves, which guards against cyclic placedOn links.
		// Null entries are dropped without using up the counter.
		void UpdateUnitDependencies(CustomBattleEditorUnit unit, float offset)
		{
			List<CustomBattleEditorUnit> queue = unit.placedOn.Clone();
			int num = 10000;
			while (num > 0 && queue.Count > 0)
			{
				CustomBattleEditorUnit customBattleEditorUnit2 = queue[0];
				queue.RemoveAt(0);
				if (!(customBattleEditorUnit2 == null))
				{
					customBattleEditorUnit2.transform.position += Vector3.up * offset;
					queue.AddRange(customBattleEditorUnit2.placedOn);
					num--;
				}
			}
		}
		if (!replaceUnitsOnly)
		{
			Powerline.DrawWires();
		}
		// Squad visuals are redrawn whether or not objects were included.
		DrawSquadUnits(currentReferenceData);
	}

	private float TerrainHeightAtPoint(Vector3 pos)
	{
		pos.y = 0f;
		// The probe starts at y 100, so only terrain below that height can be hit. If nothing is
		// found, the method returns 0.
		if (Physics.Raycast(pos + Vector3.up * 100f, Vector3.down, out var hitInfo, float.PositiveInfinity, LayerMask.GetMask("TerrainPlane")))
		{
			return hitInfo.point.y;
		}
		return 0f;
	}
}
