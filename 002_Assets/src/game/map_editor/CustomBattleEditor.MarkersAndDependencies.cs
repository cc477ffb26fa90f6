/*
 * Supports the battle editor's selection, preview and placement work. It gathers the renderers to
 * highlight for a selected unit and adds a team or category highlight profile to them. It computes
 * scaled attack and follow ranges, and swaps preview materials while keeping the originals for
 * restore. It keeps squad and elimination markers in place, prunes destroyed entries from the
 * reference lists, and regenerates terrain from the UI settings. It raycasts below a placed object
 * to record what it rests on, and on deletion it re-drops the dependents or removes the stacked
 * modular building parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CustomBattleEditor : MonoBehaviour
{
	/// <summary>
	/// Refills list with the renderers that represent unit when selected. Disabled renderers and
	/// those tagged IgnoreEditorPreview are skipped. A character with a combined renderer, or a
	/// tower with combined objects, gets substitute renderers instead of its children.
	/// playerSelected is only ever set to true here, when a renderer is added for a unit whose id
	/// is -1.
	/// </summary>
	private static void FindSelectedRenderer(ref List<Renderer> list, ref bool playerSelected, CustomBattleEditorUnit unit)
	{
		list.Clear();
		bool isShip = unit.tag == "Ship";
		CharacterBodyParts bodyParts = unit.GetComponent<CharacterBodyParts>();
		Tower tower = unit.GetComponent<Tower>();
		// Counts every child renderer, including disabled ones, because it is incremented before
		// the enabled check; the tower branch uses index - 1 as the slot in combinedObjects, so
		// the third child maps to combinedObjects[2].
		int index = 0;
		Renderer[] renderers = unit.GetComponentsInChildren<Renderer>();
		Renderer ownRenderer = unit.GetComponent<Renderer>();
		foreach (Renderer childRenderer in renderers)
		{
			index++;
			if (!childRenderer.enabled)
			{
				continue;
			}
			Renderer renderer = childRenderer;
			if (isShip)
			{
				Transform parent = renderer.transform.parent;
				bool belongsToOtherUnit = false;
				while (parent != null)
				{
					// A team-tagged ancestor that itself has a parent means the renderer sits
					// under another unit nested in the ship, so it is skipped; a tagged transform
					// at the scene root does not count.
					if (parent.parent != null && (parent.tag == "EditorBlueUnit" || parent.tag == "EditorRedUnit" || parent.tag == "EditorNoneUnit"))
					{
						belongsToOtherUnit = true;
						break;
					}
					parent = parent.parent;
				}
				if (belongsToOtherUnit || list.Contains(renderer))
				{
					continue;
				}
			}
			if (renderer.tag == "IgnoreEditorPreview")
			{
				continue;
			}
			bool isFinal = false;
			// The combined renderer replaces the child and isFinal ends the loop after this first
			// enabled renderer, so the list ends up as any siege weapon renderers, then any animal
			// renderers, then the combined renderer.
			if (bodyParts != null && bodyParts.combinedRenderer != null)
			{
				renderer = bodyParts.combinedRenderer;
				isFinal = true;
				SiegeWeapon siegeWeapon = bodyParts.GetComponentInChildren<SiegeWeapon>();
				Animal animal = bodyParts.GetComponentInChildren<Animal>();
				if (siegeWeapon != null)
				{
					Renderer[] siegeRenderers = siegeWeapon.GetComponentsInChildren<Renderer>();
					for (int j = 0; j < siegeRenderers.Length; j++)
					{
						list.Add(siegeRenderers[j]);
					}
				}
				if (animal != null)
				{
					Renderer[] animalRenderers = animal.GetComponentsInChildren<Renderer>();
					for (int k = 0; k < animalRenderers.Length; k++)
					{
						list.Add(animalRenderers[k]);
					}
				}
			}
			// Tower children map one-to-one onto combinedObjects. A slot without a Renderer falls
			// back to the unit's own renderer and ends the search, or is skipped if there is none.
			// Reaching the last slot (index equal to Length) also ends the search.
			if (tower != null && tower.combinedObjects != null && index - 1 < tower.combinedObjects.Length)
			{
				renderer = tower.combinedObjects[index - 1].GetComponent<Renderer>();
				if (renderer == null && ownRenderer != null)
				{
					isFinal = true;
					renderer = ownRenderer;
				}
				else if (renderer == null)
				{
					continue;
				}
				if (index == tower.combinedObjects.Length)
				{
					isFinal = true;
				}
			}
			list.Add(renderer);
			if (unit.id == -1)
			{
				playerSelected = true;
			}
			if (isFinal)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Adds a new HighlightEffect on every call. The team profile is chosen first and is then
	/// overridden by the object, equipment or environment profile, in that priority; other unit
	/// types keep the component's default profile.
	/// </summary>
	private static HighlightPlus.HighlightEffect AddHighlighEffect(Renderer renderer, CustomBattleEditorUnit cbeu)
	{
		HighlightPlus.HighlightEffect highlightEffect = renderer.gameObject.AddComponent<HighlightPlus.HighlightEffect>();
		switch (cbeu.unitType)
		{
		case Unit.UnitType.Blue:
			highlightEffect.profile = GameManager.ResourceReferences.selectedBlueUnitProfile;
			break;
		case Unit.UnitType.Red:
			highlightEffect.profile = GameManager.ResourceReferences.selectedRedUnitProfile;
			break;
		case Unit.UnitType.None:
			highlightEffect.profile = GameManager.ResourceReferences.selectedZombieUnitProfile;
			break;
		}
		if (cbeu.isObject)
		{
			highlightEffect.profile = GameManager.ResourceReferences.selectedObjectProfile;
		}
		else if (cbeu.isEquipment)
		{
			highlightEffect.profile = GameManager.ResourceReferences.selectedEquipmentProfile;
		}
		else if (cbeu.isEnvironment)
		{
			highlightEffect.profile = GameManager.ResourceReferences.selectedEnvironmentProfile;
		}
		highlightEffect.ProfileLoad(highlightEffect.profile);
		return highlightEffect;
	}

	/// <summary>
	/// Starts from the unit's attack or follow distance, replaced by the CustomUnit's additional
	/// data when present, then scales it by the behaviour multiplier. For example, an
	/// attackDistance of 10 with _2x gives 20. An Ancient_AI unit keeps 10 for attack range but
	/// still scales its follow range. A value outside the listed cases leaves the range unscaled.
	/// </summary>
	public static float CalcUnitAttackRange(CustomBattleEditorUnit cbeu, bool attackRange = true)
	{
		float range = (attackRange ? cbeu.attackDistance : cbeu.followDistance);
		CustomUnit customUnit = cbeu.GetComponent<CustomUnit>();
		if (customUnit != null && customUnit.data != null && customUnit.data.additionalData != null)
		{
			range = (attackRange ? customUnit.data.additionalData.attackDistance : customUnit.data.additionalData.followDistance);
		}
		if (cbeu.behaviour != null && (cbeu.aiType != typeof(Ancient_AI) || !attackRange))
		{
			switch (cbeu.behaviour.attackRange)
			{
			case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1x:
				range *= 1f;
				break;
			case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._2x:
				range *= 2f;
				break;
			case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._3x:
				range *= 3f;
				break;
			case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._4x:
				range *= 4f;
				break;
			case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1_2x:
				range *= 0.5f;
				break;
			case CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1_4:
				range *= 0.25f;
				break;
			}
		}
		return range;
	}

	/// <summary>
	/// With original true, puts back the saved materials and forgets the preview; otherwise tints
	/// every material slot with m. Each renderer's materials are recorded only the first time it is
	/// seen, so later tint calls do not overwrite the originals with tinted ones.
	/// </summary>
	private void ColorizePreview(GameObject preview, bool original, Material m = null)
	{
		if (original)
		{
			if (!previewMaterialList.TryGetValue(preview, out var savedMaterials))
			{
				return;
			}
			for (int i = 0; i < savedMaterials.Count; i++)
			{
				// Renderers destroyed since the capture are skipped.
				if (savedMaterials[i].item1 != null)
				{
					savedMaterials[i].item1.sharedMaterials = savedMaterials[i].item2;
				}
			}
			previewMaterialList.Remove(preview);
			return;
		}
		if (!previewMaterialList.TryGetValue(preview, out var entries))
		{
			entries = new List<Tuple<Renderer, Material[]>>();
			previewMaterialList.Add(preview, entries);
		}
		Renderer[] renderers = preview.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			bool alreadyStored = false;
			for (int j = 0; j < entries.Count; j++)
			{
				if (entries[j].item1 == renderer)
				{
					alreadyStored = true;
					break;
				}
			}
			if (!alreadyStored)
			{
				entries.Add(new Tuple<Renderer, Material[]>(renderer, renderer.sharedMaterials));
			}
		}
		for (int k = 0; k < entries.Count; k++)
		{
			// Renderers tagged IgnoreEditorPreview keep their materials, and a renderer whose
			// first material is already m is left alone, which avoids reassigning on repeated
			// calls.
			if (entries[k].item1 != null && !entries[k].item1.CompareTag("IgnoreEditorPreview") && !(entries[k].item1.sharedMaterial == m))
			{
				Material[] materials = entries[k].item1.sharedMaterials;
				for (int index = 0; index < materials.Length; index++)
				{
					materials[index] = m;
				}
				entries[k].item1.sharedMaterials = materials;
			}
		}
	}

	private void DrawSquadUnits(ReferenceData referenceData)
	{
		// Walks backwards so that RemoveAt does not shift unvisited entries.
		for (int i = referenceData.squadUnits.Count - 1; i >= 0; i--)
		{
			if (referenceData.squadUnits[i] == null)
			{
				referenceData.squadUnits.RemoveAt(i);
			}
		}
		// The four markers are created once and reused, hidden from the hierarchy; squad units
		// past the fourth get no marker.
		if (squadUnitMarkers.Count == 0)
		{
			for (int i = 0; i < 4; i++)
			{
				squadUnitMarkers.Add(UnityEngine.Object.Instantiate(squadMarkerPrefab));
				squadUnitMarkers[i].hideFlags = HideFlags.HideInHierarchy;
			}
		}
		for (int j = 0; j < squadUnitMarkers.Count; j++)
		{
			if (referenceData.squadUnits.Count > j)
			{
				squadUnitMarkers[j].SetActive(true);
				// Each shown marker floats 4.5 units above its squad unit; markers without a unit
				// are deactivated.
				squadUnitMarkers[j].transform.position = referenceData.squadUnits[j].transform.position + Vector3.up * 4.5f;
			}
			else
			{
				squadUnitMarkers[j].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Drops destroyed flags, iterating backwards so that removals do not skip entries; a null list
	/// is left alone.
	/// </summary>
	private void RemoveNullFlags(ReferenceData referenceData)
	{
		if (referenceData.flags != null)
		{
			for (int i = referenceData.flags.Count - 1; i >= 0; i--)
			{
				if (referenceData.flags[i] == null)
				{
					referenceData.flags.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Same backward pruning as the flag list, applied separately to the red and blue spawn flag
	/// lists.
	/// </summary>
	private void RemoveNullSpawnFlags(ReferenceData referenceData)
	{
		if (referenceData.redSpawnFlags != null)
		{
			for (int i = referenceData.redSpawnFlags.Count - 1; i >= 0; i--)
			{
				if (referenceData.redSpawnFlags[i] == null)
				{
					referenceData.redSpawnFlags.RemoveAt(i);
				}
			}
		}
		if (referenceData.blueSpawnFlags != null)
		{
			for (int j = referenceData.blueSpawnFlags.Count - 1; j >= 0; j--)
			{
				if (referenceData.blueSpawnFlags[j] == null)
				{
					referenceData.blueSpawnFlags.RemoveAt(j);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the flag lists, hostages is read without a null check, so it must exist.
	/// </summary>
	private void RemoveNullHostages(ReferenceData referenceData)
	{
		for (int i = referenceData.hostages.Count - 1; i >= 0; i--)
		{
			if (referenceData.hostages[i] == null)
			{
				referenceData.hostages.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Keeps the marker 5 units above the elimination target and toggles its active state only when
	/// it has to change.
	/// </summary>
	private void UpdateEliminationMarker(ReferenceData referenceData)
	{
		if (referenceData.eliminationTarget != null)
		{
			if (!eliminationTargetMarker.activeInHierarchy)
			{
				eliminationTargetMarker.SetActive(true);
			}
			eliminationTargetMarker.transform.position = referenceData.eliminationTarget.transform.position + new Vector3(0f, 5f, 0f);
		}
		else if (eliminationTargetMarker.activeInHierarchy)
		{
			eliminationTargetMarker.SetActive(false);
		}
	}

	/// <summary>
	/// Rebuilds the terrain from the current UI selections. It does nothing in the prefab editor or
	/// while the terrain edit panel is open.
	/// </summary>
	private void RequestTerrainRebuild()
	{
		if (isPrefabEditor || editTerrainPanel.gameObject.activeInHierarchy)
		{
			return;
		}
		if (currentTerrain != null)
		{
			// Destroy is deferred to the end of the frame, so the collider is turned off first to
			// keep raycasts from hitting the old terrain in the meantime.
			currentTerrain.GetComponent<Collider>().enabled = false;
			UnityEngine.Object.Destroy(currentTerrain);
		}
		// The weather flag is true only when weatherSelection is at index 1.
		TerrainGenerationData terrainGenerationData = new TerrainGenerationData(terrainTopologyEnumSelection.GetEnumValue<TerrainHeightType>(), terrainBiomeSelection.GetEnumValue<TerrainType>(), terrainSizeEnumSelection.GetEnumValue<TerrainSize>(), cloudAmountEnumSelection.GetEnumValue<CloudAmount>(), waterAmountEnumSelection.GetEnumValue<WaterAmount>(), fogAmountEnumSelection.GetEnumValue<FogAmount>(), placeGrassToggle.IsOn, placeRocksToggle.IsOn, placeTreesToggle.IsOn, weatherSelection.Index == 1, timeSlider.value, CurrentSeed, currentHeightPoints, roads, nonTreeArea);
		lastSeed = CurrentSeed;
		currentTerrain = environmentGenerator.GenerateTerrain(terrainGenerationData, false);
		trees = null;
		// Trees belong to the new terrain, so the cached array is rebuilt for UpdateTrees.
		trees = GameObject.FindGameObjectsWithTag("Tree");
		DrawSpawnAreas();
		// After a delay of 3, lets each terrain hole re-apply itself to the regenerated terrain.
		this.SuperInvoke(delegate
		{
			foreach (TerrainHole hole in TerrainHole.Instances)
			{
				hole.OnEditorPlaced();
			}
		}, 3);
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Hides every cached tree that lies within range of any environment obstacle and shows the
	/// rest. For example, with an obstacle of range 5 a tree 3 units away is hidden. When there are
	/// no obstacles, all trees are reactivated.
	/// </summary>
	public static void UpdateTrees()
	{
		if (Instance.editTerrainPanel.gameObject.activeInHierarchy)
		{
			return;
		}
		List<EnvironmentObstacle> instances = EnvironmentObstacle.Instances;
		if (instances.Count == 0)
		{
			if (trees != null)
			{
				for (int i = 0; i < trees.Length; i++)
				{
					if (!(trees[i] == null) && !trees[i].activeInHierarchy)
					{
						trees[i].SetActive(value: true);
					}
				}
			}
			return;
		}
		if (trees == null)
		{
			return;
		}
		for (int j = 0; j < trees.Length; j++)
		{
			if (trees[j] == null)
			{
				continue;
			}
			bool visible = true;
			for (int k = 0; k < instances.Count; k++)
			{
				if (!(instances[k] == null) && Vector3.Distance(instances[k].transform.position, trees[j].transform.position) < instances[k].range)
				{
					visible = false;
				}
			}
			if (trees[j].activeInHierarchy != visible)
			{
				trees[j].SetActive(visible);
			}
		}
	}

	/// <summary>
	/// Finds what preview stands on and records it as a placement dependency, with a vertical
	/// offset. Objects without IPlacementDependency, or whose parent is tagged Ship, are ignored.
	/// </summary>
	public static void FindDependencies(GameObject preview, bool isObject = false, bool isEquipment = false)
	{
		IPlacementDependency dependency = preview.GetComponent<IPlacementDependency>();
		if (dependency == null || (preview.transform.parent != null && preview.transform.parent.tag == "Ship"))
		{
			return;
		}
		CustomBattleEditorUnit cbeu = dependency as CustomBattleEditorUnit;
		// The PreviewData only selects the raycast mask; the editor unit's own flags replace these
		// defaults when present.
		PreviewData previewData = new PreviewData(new GameObject[1] { preview }, 1, Unit.UnitType.None, isObject, isEquipment, preview.GetComponent<Vehicle>() != null, preview.GetComponent<EnvironmentObject>() != null, -1, null, null);
		if (cbeu != null)
		{
			previewData = new PreviewData(new GameObject[1] { preview }, 1, cbeu.unitType, cbeu.isObject, cbeu.isEquipment, cbeu.GetComponent<Vehicle>() != null, cbeu.isEnvironment, cbeu.variantIndex, null, null);
		}
		LayerMask raycastMask = GetRaycastMask(in previewData, false);
		// Casts 100 units down from 1 unit above the pivot.
		Ray ray = new Ray(preview.transform.position + Vector3.up, Vector3.down);
		RaycastHit[] hits = Physics.RaycastAll(ray, 100f, raycastMask);
		float unitY = preview.transform.position.y;
		// With no hit, retries from 2 units up, or 2.5 for a modular building.
		if (hits.Length == 0)
		{
			float rayHeight = 2f;
			if (preview.transform.GetComponent<ModularBuilding>() != null)
			{
				rayHeight = 2.5f;
			}
			ray.origin = preview.transform.position + Vector3.up * rayHeight;
			hits = Physics.RaycastAll(ray, 100f, raycastMask);
			hits = (from n in hits
				orderby unitY - n.point.y descending
				select n).ToArray();
		}
		// Puts the highest hit first, which is the one closest to the ray origin.
		hits = (from n in hits
			orderby n.point.y - unitY descending
			select n).ToArray();
		for (int i = 0; i < hits.Length; i++)
		{
			// Hits on the preview's own hierarchy are ignored.
			if (hits[i].transform.root == preview.transform.root)
			{
				continue;
			}
			if (hits[i].transform.GetComponent<CustomTerrain>() != null)
			{
				if (cbeu != null)
				{
					cbeu.dependsOn = hits[i].transform.gameObject;
					// The offset is the height above the hit point; a preview at y 10.2 on terrain
					// hit at y 10 stores 0.2.
					cbeu.dependsOnOffset = preview.transform.position.y - hits[i].point.y;
					cbeu.dependsOnTerrain = true;
				}
				else
				{
					dependency.SetDependsOn(hits[i].transform.gameObject, isTerrain: true, preview.transform.position.y - hits[i].point.y);
				}
			}
			else
			{
				// Any other hit counts only if it or a parent is a placement dependency. The
				// offset is then measured to that object's pivot, and the preview is registered as
				// placed on it.
				IPlacementDependency placementDependency = hits[i].transform.GetComponentInParent<IPlacementDependency>();
				if (placementDependency == null)
				{
					continue;
				}
				if (cbeu != null)
				{
					cbeu.dependsOnOffset = preview.transform.position.y - placementDependency.GO.transform.position.y;
				}
				dependency.SetDependsOn(placementDependency.GO, isTerrain: false, preview.transform.position.y - placementDependency.GO.transform.position.y);
				placementDependency.AddPlacedOn(preview);
			}
			// Only the first usable hit is recorded.
			break;
		}
	}

	/// <summary>
	/// Deactivates the unit so it vanishes and stops blocking raycasts at once, while its
	/// components stay readable until the deferred Destroy runs. Then it clears stacked building
	/// parts, re-drops dependents and notifies a terrain hole.
	/// </summary>
	public void DeleteObject(CustomBattleEditorUnit unit, ref List<CustomBattleEditorUnit> updatedUnits)
	{
		unit.gameObject.SetActive(value: false);
		UnityEngine.Object.Destroy(unit.gameObject);
		ModularBuilding building = unit.GetComponent<ModularBuilding>();
		if (building != null)
		{
			DestroyModularBuildingDependencies(building);
		}
		DependencyReplace(unit, ref updatedUnits);
		if (unit.tag == "TerrainHole")
		{
			unit.GetComponent<TerrainHole>().OnEditorDestroyed();
		}
	}

	/// <summary>
	/// Drops each object placed on unit onto whatever is now beneath it, then recurses into that
	/// object's own dependents. updatedUnits ensures each object is handled only once, which also
	/// stops cycles.
	/// </summary>
	private void DependencyReplace(CustomBattleEditorUnit unit, ref List<CustomBattleEditorUnit> updatedUnits)
	{
		foreach (CustomBattleEditorUnit item in unit.placedOn)
		{
			if (item == null)
			{
				continue;
			}
			PreviewData previewData = new PreviewData(new GameObject[1] { item.gameObject }, 1, item.unitType, item.isObject, item.isEquipment, false, item.isEnvironment, item.variantIndex, null, null);
			LayerMask raycastMask = GetRaycastMask(in previewData, false);
			// The ray starts at 1 - 0.8 × the deleted unit's dependsOnOffset above the item: 1
			// unit for offset 0, and 0.6 below it for offset 2.
			if (Physics.Raycast(item.transform.position + Vector3.up - Vector3.up * unit.dependsOnOffset * 0.8f, Vector3.down, out var hitInfo, 100f, raycastMask))
			{
				item.transform.position = hitInfo.point;
			}
			if (!updatedUnits.Contains(item))
			{
				updatedUnits.Add(item);
				DependencyReplace(item, ref updatedUnits);
			}
		}
	}

	/// <summary>
	/// Removes the modular parts that can no longer stand after mb is deleted.
	/// </summary>
	private void DestroyModularBuildingDependencies(ModularBuilding mb)
	{
		// Climbs level by level and collects every non-foundation part attached to the current
		// part, plus the parts attached to any wall. A floor or stairs becomes the next level; if
		// several are found, the last one wins. Collected parts are destroyed in reverse order.
		Action<ModularBuilding> destroyUpperParts = delegate(ModularBuilding b)
		{
			List<ModularBuilding> partsToDestroy = new List<ModularBuilding>();
			ModularBuilding current = b;
			ModularBuilding next = null;
			do
			{
				next = null;
				if (current != null)
				{
					for (int i = 0; i < current.AttachmentPoints.Length; i++)
					{
						if (!(current.AttachmentPoints[i].attachedPart != null))
						{
							continue;
						}
						if (current.AttachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Wall)
						{
							for (int j = 0; j < current.AttachmentPoints[i].attachedPart.AttachmentPoints.Length; j++)
							{
								if (current.AttachmentPoints[i].attachedPart.AttachmentPoints[j].attachedPart != null)
								{
									partsToDestroy.Add(current.AttachmentPoints[i].attachedPart.AttachmentPoints[j].attachedPart);
								}
							}
						}
						if (current.AttachmentPoints[i].attachedPart.type != ModularBuilding.ModularBuildingType.Foundation && current.AttachmentPoints[i].attachedPart.type != ModularBuilding.ModularBuildingType.FoundationStairs)
						{
							partsToDestroy.Add(current.AttachmentPoints[i].attachedPart);
							if (current.AttachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Floor)
							{
								next = current.AttachmentPoints[i].attachedPart;
							}
							if (current.AttachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Stairs)
							{
								next = current.AttachmentPoints[i].attachedPart;
							}
						}
					}
				}
				current = next;
			}
			while (next != null);
			for (int index = partsToDestroy.Count - 1; index >= 0; index--)
			{
				UnityEngine.Object.Destroy(partsToDestroy[index].gameObject);
			}
		};
		// Deleting a foundation, floor or stairs takes down everything stacked above it.
		if (mb.type == ModularBuilding.ModularBuildingType.Foundation || mb.type == ModularBuilding.ModularBuildingType.Floor || mb.type == ModularBuilding.ModularBuildingType.Stairs)
		{
			destroyUpperParts(mb);
		}
		// Deleting a wall or pillar detaches it from its parents, destroys the parts attached to
		// it, and collects floors resting on parents that do not allow a floor themselves. Each of
		// those floors is then destroyed together with everything above it.
		if (mb.type == ModularBuilding.ModularBuildingType.Wall || mb.type == ModularBuilding.ModularBuildingType.Pillar)
		{
			List<ModularBuilding> floors = new List<ModularBuilding>();
			List<ModularBuilding> parents = mb.parents;
			for (int i = 0; i < parents.Count; i++)
			{
				for (int j = 0; j < parents[i].AttachmentPoints.Length; j++)
				{
					if (parents[i].AttachmentPoints[j].attachedPart == mb)
					{
						parents[i].AttachmentPoints[j].attachedPart = null;
					}
				}
				if (parents[i].AllowFloor)
				{
					continue;
				}
				for (int k = 0; k < parents[i].AttachmentPoints.Length; k++)
				{
					if (parents[i].AttachmentPoints[k].attachedPart != null && parents[i].AttachmentPoints[k].attachedPart.type == ModularBuilding.ModularBuildingType.Floor)
					{
						floors.Add(parents[i].AttachmentPoints[k].attachedPart);
					}
				}
			}
			for (int l = 0; l < mb.AttachmentPoints.Length; l++)
			{
				if (mb.AttachmentPoints[l].attachedPart != null)
				{
					UnityEngine.Object.Destroy(mb.AttachmentPoints[l].attachedPart.gameObject);
				}
			}
			for (int n = 0; n < floors.Count; n++)
			{
				destroyUpperParts(floors[n]);
				UnityEngine.Object.Destroy(floors[n].gameObject);
			}
		}
	}
}
