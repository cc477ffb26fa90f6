/*
 * Builds preview instances of placeable things, selects placed editor units, and draws the helpers
 * that go with a selection: spawn-area markers, range circles and attack arcs. It also holds the
 * checks used during placement: formation eligibility, terrain holes and overlap. CreatePreview
 * gets its instances from GetSpecialUnitInstance, GetPrefabInstance or GetCustomPrefabInstance and
 * passes them to PreparePreviewUnit. PreparePreviewUnit copies Unit and AI settings onto a
 * CustomBattleEditorUnit and then strips the runtime behaviour. SelectUnits first undoes the
 * previous selection's highlights and material swaps, then marks the new set, and needs
 * selectedRenderer and selectedMaterials to stay index-aligned. Range circles and arcs are
 * collected in rangeRenderer, and the next SelectUnits call destroys them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

public partial class CustomBattleEditor : MonoBehaviour 
{
    /// <summary>
    /// Accepts only ordinary placed units. The object needs a CustomBattleEditorUnit, no
    /// PassiveUnitController, an id of zero or more, and none of the object, equipment or player
    /// flags. A unit with id -1 fails at the id check.
    /// </summary>
    bool UnitAllowFormationPlacement(GameObject unit)
    {
        var unitEditorUnit = unit.GetComponent<CustomBattleEditorUnit>();
        if (unitEditorUnit == null)
            return false;
        if (unitEditorUnit.GetComponent<PassiveUnitController>() != null)
            return false;
        if (unitEditorUnit.id < 0 || unitEditorUnit.isObject || unitEditorUnit.isEquipment || unitEditorUnit.isPlayer)
            return false;
        // Siege weapons and elephants are searched with GetComponentInFirstChildRow; every other
        // vehicle kind must sit on the root object to be caught.
        if (unit.GetComponentInFirstChildRow<SiegeWeapon>() != null || unit.GetComponentInFirstChildRow<Elephant>() != null || unit.GetComponent<IAirVehicleController>() != null || unit.GetComponent<Vehicle>() != null || unit.GetComponent<Helicopter>() != null || unit.GetComponent<AirVehicle>() != null || unit.GetComponent<WarPlane>() != null || unit.GetComponent<Ship>() != null)
            return false;
        return true;
    }

    /// <summary>
    /// Returns true at the first TerrainHole whose area holds the point; with no instances it
    /// returns false.
    /// </summary>
    bool IsInTerrainHole(Vector3 position)
    {
        foreach (var hole in TerrainHole.Instances)
        {
            if (hole.AreaContainsPoint(position))
                return true;
        }

        return false;
    }

    /// <summary>
    /// True means no foreign collider overlaps the object. An object without PrefabBounds counts as
    /// not overlapping, so placement is allowed.
    /// </summary>
    bool OverlapCheck(Transform source)
    {
        PrefabBounds prefabBounds = source.GetComponent<PrefabBounds>();

        if (prefabBounds == null)
            return true;

        Bounds bounds = prefabBounds.bounds;

        // The stored bounds are an offset from the object, so adding the world position gives the
        // world-space box centre. The box is then tested with the object's rotation.
        bounds.center += source.position;

        foreach (var hit in Physics.OverlapBox(bounds.center, bounds.extents, source.rotation, LayerMask.GetMask("Character_MovementCollider", "EnvironmentObjects")))
        {
            // Only hits whose root transform is source itself are ignored. Any other collider on
            // the two masked layers makes the check fail.
            if (hit.transform.root != source)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Returns this frame's rotation delta: negative for Q, positive for E. Pressing a key sets the
    /// speed to 10 and releasing it sets 0; while the key is held, the speed eases toward 100. If
    /// both keys are held, E's value wins. When the wheel is allowed and moving, it replaces the
    /// key value: a scroll of 0.1 at deltaTime 0.016 gives 0.016 × 0.1 × 2000 = 3.2.
    /// </summary>
    float GetObjectRotationInput(bool allowMouseWheel = true)
    {
        float rotation = 0;

        if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.E))
            currentRotationSpeed = 10;

        if (Input.GetKeyUp(KeyCode.Q) || Input.GetKeyUp(KeyCode.E))
            currentRotationSpeed = 0;

        if (Input.GetKey(KeyCode.Q))
        {
            currentRotationSpeed = Mathp.Lerp(currentRotationSpeed, 100, Time.deltaTime * 5);
            rotation = -Time.deltaTime * currentRotationSpeed;
        }
        if (Input.GetKey(KeyCode.E))
        {
            currentRotationSpeed = Mathp.Lerp(currentRotationSpeed, 100, Time.deltaTime * 5);
            rotation = Time.deltaTime * currentRotationSpeed;
        }
        if (allowMouseWheel && Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            rotation = Time.deltaTime * Input.GetAxis("Mouse ScrollWheel") * 2000;
        }
        return rotation;
    }

    /// <summary>
    /// Destroys every spawn-point object and then empties the list. A null list is left untouched.
    /// </summary>
    void ClearZombieSpawnPoints()
    {
        if (currentReferenceData.zombieSpawnPoints != null)
        {
            for (int i = 0; i < currentReferenceData.zombieSpawnPoints.Count; i++)
            {
                Destroy(currentReferenceData.zombieSpawnPoints[i]);
            }
            currentReferenceData.zombieSpawnPoints.Clear();
        }
    }


    /// <summary>
    /// The old markers are destroyed first, so repeated calls never stack duplicates. New markers
    /// are drawn only for game-mode indexes 2 and 3.
    /// </summary>
    void DrawSpawnAreas()
    {
        for (int i = 0; i < spawnAreaObjects.Count; i++)
        {
            if (spawnAreaObjects[i] != null)
                Destroy(spawnAreaObjects[i]);
        }
        spawnAreaObjects.Clear();

        if (gameModeSelection.Index != 2 && gameModeSelection.Index != 3)
            return;
        
        // A team gets a default spawn-area marker only when it has no spawn flags of its own.
        if (currentReferenceData.blueSpawnFlags == null || currentReferenceData.blueSpawnFlags.Count == 0)
        {
            spawnAreaObjects.Add(Instantiate(Resources.Load<GameObject>("Prefabs/SpawnArea_Blue")));
            // On large terrain, blue gets a second marker moved 300 along z from the prefab's own
            // position.
            if(RandomEnvironmentGenerator.Instance.CurrentTerrainSize == TerrainSize.Large)
            {
                spawnAreaObjects.Add(Instantiate(Resources.Load<GameObject>("Prefabs/SpawnArea_Blue")));
                spawnAreaObjects[spawnAreaObjects.Count - 1].transform.position += new Vector3(0, 0, 300);
            }
        }

        if (currentReferenceData.redSpawnFlags == null || currentReferenceData.redSpawnFlags.Count == 0)
        {
            spawnAreaObjects.Add(Instantiate(Resources.Load<GameObject>("Prefabs/SpawnArea_Red")));
            if (RandomEnvironmentGenerator.Instance.CurrentTerrainSize == TerrainSize.Large)
            {
                // On large terrain, red's first marker moves 300 along x and a second one goes to
                // (+300, 0, +300). This makes four quadrant markers when neither team has flags.
                spawnAreaObjects[spawnAreaObjects.Count - 1].transform.position += new Vector3(300, 0, 0);
                spawnAreaObjects.Add(Instantiate(Resources.Load<GameObject>("Prefabs/SpawnArea_Red")));
                spawnAreaObjects[spawnAreaObjects.Count - 1].transform.position += new Vector3(300, 0, 300);
            }
        }
    }

    /// <summary>
    /// The flag list must be non-null. Entries that are null or already destroyed are skipped
    /// before the list is cleared.
    /// </summary>
    void DestroyCurrentFlags(ReferenceData referenceData)
    {
        for (int i = 0; i < referenceData.flags.Count; i++)
        {
            if (referenceData.flags[i] != null)
                Destroy(referenceData.flags[i]);
        }
        referenceData.flags.Clear();
    }

    /// <summary>
    /// The red spawn flag list must be non-null. Dead entries are skipped, then the list is
    /// cleared.
    /// </summary>
    void DestroyCurrentRedSpawnFlags(ReferenceData referenceData)
    {
        for (int i = 0; i < referenceData.redSpawnFlags.Count; i++)
        {
            if (referenceData.redSpawnFlags[i] != null)
                Destroy(referenceData.redSpawnFlags[i]);
        }
        referenceData.redSpawnFlags.Clear();
    }

    /// <summary>
    /// Same as the red version, for blue spawn flags.
    /// </summary>
    void DestroyCurrentBlueSpawnFlags(ReferenceData referenceData)
    {
        for (int i = 0; i < referenceData.blueSpawnFlags.Count; i++)
        {
            if (referenceData.blueSpawnFlags[i] != null)
                Destroy(referenceData.blueSpawnFlags[i]);
        }
        referenceData.blueSpawnFlags.Clear();
    }

    void ReplaceAllUnits()
    {
        ReplaceUnits(false, null);
    }

    /// <summary>
    /// Replaces the current preview with a fresh one for previewData. A negative id gives a special
    /// unit; otherwise a single prefab instance, or a set of instances when customPrefabData is
    /// present.
    /// </summary>
    void CreatePreview(PreviewData previewData)
    {
        DestroyCurrentPreview(previewData, false);
        // Set after the old preview is destroyed, so formation logic waits one frame before using
        // the new preview.
        formationCooldownFrames = 1;


        if (previewData.id < 0)
        {
            // The special unit is Blue when the player-type dropdown is at index 0 and Red
            // otherwise. It is prepared with currentPreviewData rather than the previewData
            // argument.
            previewData.preview = new GameObject[] { GetSpecialUnitInstance(previewData, currentReferenceData, playerTypeSelection.Index == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red, equipmentPanel.CurrentData) };
            PreparePreviewUnit(previewData.preview[0], currentPreviewData);
        }
        else
        {
            bool isPrefab = previewData.customPrefabData != null;
            if (!isPrefab)
            {
                GameObject instance = GetPrefabInstance(previewData, previewData.customUnitData);
                if(instance != null)
                    previewData.preview = new GameObject[] { instance };
                else
                {
                    // When the instance is null, the method only prints this message; it assigns
                    // no new preview array.
                    print("Critical error! Prefab instance was null");
                }
            }
            else
            {
                // The cloned copy of originalPrefabData is what gets instantiated and has its
                // midpoint computed.
                previewData.customPrefabData = (CustomPrefabData)previewData.originalPrefabData.Clone();
                previewData.preview = GetCustomPrefabInstance(previewData, previewData.customPrefabData);
                if (previewData.customPrefabData.objects != null)
                    previewData.customPrefabData.midPoint = CalcPrefabMidPoint(previewData.customPrefabData.objects);
            }

            // Only single-instance previews go through parking, random yaw and PreparePreviewUnit
            // here; custom prefab sets skip this block.
            if (previewData.preview != null && !isPrefab)
            {
                for (int i = 0; i < previewData.preview.Length; i++)
                {
                    // Each instance starts at (-1000, 0, -1000). Environment pieces also get a
                    // random yaw between 0 and 360 about world up.
                    previewData.preview[i].transform.position = new Vector3(-1000, 0, -1000);

                    if (previewData.isEnvironment)
                        previewData.preview[i].transform.Rotate(0, UnityEngine.Random.value * 360, 0, Space.World);

                    PreparePreviewUnit(previewData.preview[i], currentPreviewData, isPrefab);
                }
                    

                // Castle parts draw every attachment point from the first combined mesh of their
                // Tower, then hide the preview's own points. This requires a Tower with at least
                // one combined object. Any other preview hides all attachment points.
                if (previewData.preview[0].GetComponent<CastleBuildingPart>() != null)
                {
                    CastleBuildingPart.DrawAllAttachmentPoints(previewData.preview[0].GetComponent<Tower>().combinedObjects[0].GetComponent<MeshFilter>().sharedMesh, previewData.preview[0].GetComponent<CastleBuildingPart>());
                    previewData.preview[0].GetComponent<CastleBuildingPart>().HideAttachmentPoints();
                }
                else
                {
                    CastleBuildingPart.HideAllAttachmentPoints();
                }
                // Placement nodes for the generic building system are shown for that object's
                // type. Otherwise they are hidden, so nodes from an earlier preview do not remain.
                if (previewData.preview[0].GetComponent<GenericBuildingSystemObject>() != null)
                {
                    GenericBuildingSystem.DrawPlacementNodes(previewData.preview[0].GetComponent<GenericBuildingSystemObject>().type, CurrentPreviewMeshFilter, CurrentPreview.transform);
                }
                else
                {
                    GenericBuildingSystem.HidePlacementNodes();
                }

                if (previewData.preview[0].GetComponent<ModularBuilding>() != null)
                {
                    ModularBuildingSystem.ShowPreview(previewData.preview[0].GetComponent<ModularBuilding>());
                }
            }
        }
    }
    /// <summary>
    /// Turns a runtime instance into an inert editor object. It moves Unit and AI settings onto a
    /// CustomBattleEditorUnit, destroys those runtime components, disables weapons, and prepares
    /// colliders and highlighting. A null unit is ignored.
    /// </summary>
    public static void PreparePreviewUnit(GameObject unit, PreviewData previewData, bool isPrefab = false)
    {
        if (unit == null)
            return;
        
        CustomBattleEditorUnit cu = null;
        Unit us = unit.GetComponent<Unit>();
        if (us != null)
        {
            cu = unit.AddComponent<CustomBattleEditorUnit>();
            cu.unitArea = us.unitArea;
            cu.unitType = us.unitType;
            cu.isPlayer = us.isPlayer;

            cu.id = previewData.id;
            cu.isObject = previewData.isObject;
            cu.isEquipment = previewData.isEquipment;
            cu.isEnvironment = previewData.isEnvironment;
            cu.variantIndex = previewData.variantIndex;
            // dontCount is true only for vehicles with no faction. Such units, spawners and ships
            // get no editor team tag.
            cu.dontCount = cu.GetComponent<Vehicle>() != null && cu.unitType == Unit.UnitType.None;

            if (cu.GetComponent<UnitSpawner>() == null && cu.GetComponent<Ship>() == null && !cu.dontCount)
            {
                if (cu.unitType == Unit.UnitType.Blue)
                    cu.tag = "EditorBlueUnit";
                else if (cu.unitType == Unit.UnitType.Red)
                    cu.tag = "EditorRedUnit";
                else if (cu.unitType == Unit.UnitType.None)
                    cu.tag = "EditorNoneUnit";
            }

            // The player preview (id -1) records its current position and resolves its
            // dependencies before the Unit component is removed.
            if(previewData.id == -1)
            {
                cu.lastPosition = unit.transform.position;
                FindDependencies(unit, false, false);
            }

            Destroy(us);
        }
        else
        {
            // A non-Unit object gets one CustomBattleEditorUnit per flag that is set. If several
            // flags are set, several components are added and cu refers to the last one.
            if (previewData.isObject)
            {
                cu = unit.AddComponent<CustomBattleEditorUnit>();
                cu.unitType = Unit.UnitType.None;
                cu.id = previewData.id;
                cu.isObject = previewData.isObject;
                cu.variantIndex = previewData.variantIndex;
            }
            if (previewData.isEquipment)
            {
                cu =unit.AddComponent<CustomBattleEditorUnit>();
                cu.unitType = Unit.UnitType.None;
                cu.id = previewData.id;
                cu.isEquipment = previewData.isEquipment;
            }
            if (previewData.isEnvironment)
            {
                cu =unit.AddComponent<CustomBattleEditorUnit>();
                cu.unitType = Unit.UnitType.None;
                cu.id = previewData.id;
                cu.isEnvironment = previewData.isEnvironment;
            }
        }

        if (unit.GetComponent<UnitEquipment>() != null)
        {
            UnitArmorizer.ArmorizeUnit(unit);
        }

        // isVehicle is reset for every call. It becomes true only when an AI exists and a Vehicle
        // component is present.
        previewData.isVehicle = false;
        
        // CustomUnit and AI are started by hand so their distances and angle are set before being
        // copied. Every AI reaching this point must implement ITargeting, or the cast throws. The
        // AI is destroyed afterwards.
        AI ai = unit.GetComponent<AI>();
        if (ai != null)
        {
            CustomUnit customUnit = ai.GetComponent<CustomUnit>();
            if (customUnit != null)
                customUnit.Start();
            ai.Start();
            
            if (unit.GetComponent<Vehicle>() != null)
            {
                unit.GetComponent<Vehicle>().ForceStart();
                previewData.isVehicle = true;
            }
            
            if (cu != null)
            {
                cu.aiType = ai.GetType();
                cu.attackDistance = ai.attackDistance;
                cu.followDistance = ai.followDistance;
                cu.attackAngle = ((AncientWarfare3.AW3AI.ITargeting)ai).AngleRange;
            }

            Destroy(ai);
        }

        if (unit.GetComponent<AirVehicle>() != null)
        {
            unit.GetComponent<AirVehicle>().Invoke("Start", 0);
        }

        if (unit.GetComponent<CharacterMovementController>() != null)
        {
            Destroy(unit.GetComponent<CharacterMovementController>());
        }

        // Weapons are marked deactivated and disabled so they stay idle in the editor. Only
        // objects whose exact type is ModernWeapon, not subclasses, get AttachmentSetup first.
        foreach (Weapon weapon in unit.GetComponentsInChildren<Weapon>())
        {
            if(weapon.GetType() == typeof(ModernWeapon))
                ((ModernWeapon)weapon).AttachmentSetup();

            weapon.deactivated = true;
            weapon.enabled = false;
        }

        // Tower placement colliders are switched off for single previews; custom prefab instances
        // keep them.
        Tower t = unit.GetComponent<Tower>();
        if(!isPrefab)
        {
            if (t != null)
            {
                foreach(var collider in t.placementColliders)
                {
                    collider.enabled = false;
                }
            }
        }

        //Convert into equipment
        if(previewData.isEquipment)
        {
            if(unit.GetComponent<Armor>() != null)
                Destroy(unit.GetComponent<Armor>());
            if (unit.GetComponent<SupportEquipment>() != null)
                Destroy(unit.GetComponent<SupportEquipment>());

            AlignToGround ga = unit.AddComponent<AlignToGround>();
            ga.alignToGround = true;
            if (unit.GetComponent<ModernWeapon>() != null)
            {
                ga.relativeAngle = new Vector3(1,0,0);
            }
            if(unit.GetComponent<Shield>() != null)
            {
                ga.relativeAngle = new Vector3(0, -1, 0);
            }
            if (unit.GetComponent<AncientWeapon>() != null)
            {
                ga.relativeAngle = new Vector3(1, 0, 0);
            }

            if (unit.name.ToLower().Contains("crossbow"))
            {
                ga.relativeAngle = new Vector3(0, 0, 1);
            }
            if(unit.name.ToLower().Contains("sling"))
            {
                ga.relativeAngle = new Vector3(0, 1, 0);
            }
        }

        //CustomBattleEditorUnit settings
        if (cu != null)
        {
            // Destroy is deferred to the end of the frame, so an Armor removed above can still be
            // found and coloured here.
            if(cu.isEquipment)
            {
                var armor = cu.GetComponent<Armor>();
                if (armor != null)
                {
                    var colors = UnitArmorizer.GetArmorColors(armor, null);
                    UnitArmorizer.TryColorizeArmor(armor.gameObject, ref colors);
                }
            }

            // Colliders that are disabled, or belong to land-movement obstacles or environment
            // objects, are cached and disabled. Other solid, non-wheel colliders outside the two
            // placement layers are destroyed. Triggers, wheel colliders and placement-layer
            // colliders remain.
            Collider[] colliders = cu.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                LandMovementObstacle lmo;
                EnvironmentObject eo;
                if (!colliders[i].enabled || colliders[i].TryGetComponent(out lmo) || colliders[i].TryGetComponent(out eo))
                {
                    cu.cachedObstacleColliders.Add(colliders[i]);
                    colliders[i].enabled = false;
                }
                else if (!colliders[i].isTrigger && !(colliders[i] is WheelCollider) && colliders[i].gameObject.layer != equipmentPlacementLayer && colliders[i].gameObject.layer != placementLayer)
                {
                    Destroy(colliders[i]);
                }
            }

            // Separate tower part objects are destroyed; null slots are skipped.
            Tower tower = cu.GetComponent<Tower>();
            if (tower != null)
            {
                for (int i = 0; i < tower.parts.Length; i++)
                {
                    if (tower.parts[i] != null)
                        Destroy(tower.parts[i].gameObject);
                }
            }

            // Highlight effects are added up front only when the root has none yet, so repeated
            // preparation does not stack them.
            if (useHighlightSystem && cu.GetComponent<HighlightPlus.HighlightEffect>() == null)
            {
                var list = new List<Renderer>();
                bool playerFound = false;
                FindSelectedRenderer(ref list, ref playerFound, cu);

                for (int i = 0; i < list.Count; i++)
                {
                    AddHighlighEffect(list[i], cu);
                }
            }
        }
    }



    /// <summary>
    /// Placing the player in a drop plane removes any standalone player object, then clears the
    /// player from every other plane.
    /// </summary>
    public void PlayerPlacedInPlane(IDropAirVehicle dropPlane)
    {
        if (currentReferenceData.player != null)
            Destroy(currentReferenceData.player);

        DestroyPlayersInPlanes(dropPlane);
    }

    /// <summary>
    /// Only DropPlane objects are searched. For every plane other than the given one, player
    /// entries (id -1) get amount 0. Any exception while reading one plane's data is swallowed, and
    /// the loop moves on.
    /// </summary>
    void DestroyPlayersInPlanes(IDropAirVehicle dropPlane)
    {
        IDropAirVehicle[] planes = GameObject.FindObjectsOfType<DropPlane>();
        foreach (var plane in planes)
        {
            if (plane != dropPlane)
            {
                try
                {
                    for (int i = 0; i < plane.CurrentCustomBattleEditorUnit.dropPlaneData.dropPlaneUnitData.Count; i++)
                    {
                        if (plane.CurrentCustomBattleEditorUnit.dropPlaneData.dropPlaneUnitData[i].id == -1)
                        {
                            plane.CurrentCustomBattleEditorUnit.dropPlaneData.dropPlaneUnitData[i].amount = 0;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        // The settings panel is told the player was removed only while it is active in the
        // hierarchy.
        if (dropPlaneSettingsPanel.gameObject.activeInHierarchy)
            dropPlaneSettingsPanel.PlayerRemoved();
    }

    /// <summary>
    /// Rebuilds the selection from selectionRect plus ignoreList. Entries in ignoreList are always
    /// selected, even outside the rectangle. Anything tagged IgnoreEditorPreview is never
    /// highlighted or restored.
    /// </summary>
    void SelectUnits(SelectionData currentSelectionData, params GameObject[] ignoreList)
    {
        HideSettingsPanels();

        if (useHighlightSystem)
        {
            // Highlights from the previous selection are switched off before the lists are
            // cleared.
            for (int i = 0; i < currentSelectionData.highlightEffects.Count; i++)
            {
                if (currentSelectionData.highlightEffects[i] != null && currentSelectionData.highlightEffects[i].tag != "IgnoreEditorPreview")
                    currentSelectionData.highlightEffects[i].highlighted = false;
            }
        }
            
        for (int i = 0; i < currentSelectionData.selectedRenderer.Count; i++)
        {
            if (currentSelectionData.selectedRenderer[i] != null && currentSelectionData.selectedRenderer[i].tag != "IgnoreEditorPreview")
            {
                // This index-based restore only works while selectedRenderer and selectedMaterials
                // are appended in pairs, as in the material branch below.
                currentSelectionData.selectedRenderer[i].sharedMaterials = currentSelectionData.selectedMaterials[i];
            }
        }
        for (int i = 0; i < rangeRenderer.Count; i++)
        {
            if(rangeRenderer != null)
                Destroy(rangeRenderer[i]);
        }
        
        currentSelectionData.selectedUnits.Clear();
        currentSelectionData.selectedRenderer.Clear();
        currentSelectionData.highlightEffects.Clear();
        currentSelectionData.selectedMaterials.Clear();

        if (ignoreList != null && ignoreList.Length > 0)
        {
            for (int i = 0; i < ignoreList.Length; i++)
            {
                currentSelectionData.selectedUnits.Add(ignoreList[i]);
            }
        }

        // Rect.Contains with allowInverse true accepts rectangles dragged in any direction. A unit
        // is chosen only if it is also inside the viewport with z ≥ 0, which excludes points
        // behind the camera.
        var cam = Camera.main;
        foreach (var unit in CustomBattleEditorUnit.Instances)
        {
            var unitWorldPos = unit.transform.position;
            if (currentSelectionData.selectionRect.Contains(cam.WorldToScreenPoint(unitWorldPos), true) && Array.IndexOf(ignoreList, unit.gameObject) == -1)
            {
                Vector3 viewpoint = cam.WorldToViewportPoint(unitWorldPos);
                if (viewpoint.x >= 0 && viewpoint.y >= 0 && viewpoint.x <= 1 && viewpoint.y <= 1 && viewpoint.z >= 0)
                    currentSelectionData.selectedUnits.Add(unit.gameObject);
            }
        }

        bool playerChosen = false;
        List<Renderer> list = new List<Renderer>(64);
        // Each selected editor unit gets helpers: an attack circle when attackDistance is
        // non-zero, and a follow circle for Guard behaviour when the two distances differ. It also
        // gets an attack arc when attackAngle is not its default value.
        for (int i = 0; i < currentSelectionData.selectedUnits.Count; i++)
        {
            CustomBattleEditorUnit cu = currentSelectionData.selectedUnits[i].GetComponent<CustomBattleEditorUnit>();
            if (cu != null)
            {
                if (cu.attackDistance != 0)
                    CreateRangeCircle(cu);
            }
            if (cu != null)
            {
                if (cu.behaviour != null && cu.behaviour.behaviourType == CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Guard &&
                    cu.attackDistance != cu.followDistance)
                {
                    CreateRangeCircle(cu, false);
                }
            }
            if (cu != null)
            {
                if (cu.attackAngle != default)
                {
                    CreateAttackArc(cu);
                }
            }

            bool isShip = currentSelectionData.selectedUnits[i].tag == "Ship";
            CustomBattleEditorUnit main = currentSelectionData.selectedUnits[i].GetComponent<CustomBattleEditorUnit>();
            FindSelectedRenderer(ref list, ref playerChosen, main);
            // Objects with a ParticleSystem on their root always use the material swap instead of
            // highlight effects.
            bool ignoreParticles = main.GetComponent<ParticleSystem>() != null;

            foreach (var renderer in list)
            {
                if (!renderer.enabled)
                    continue;
                var ren = renderer;
                // On a ship, renderers below an editor-tagged unit are skipped, as are renderers
                // already collected. Those belong to units carried on the ship, not the ship
                // itself. The topmost ancestor is not checked for the tag.
                if (isShip)
                {
                    var parent = ren.transform.parent;
                    bool hasMarkerInParent = false;
                    while (parent != null)
                    {
                        if (parent.parent != null)
                        {
                            if (parent.tag == "EditorBlueUnit" || parent.tag == "EditorRedUnit" || parent.tag == "EditorNoneUnit")
                            {
                                hasMarkerInParent = true;
                                break;
                            }
                        }
                        parent = parent.parent;
                    }
                    if (hasMarkerInParent || currentSelectionData.selectedRenderer.Contains(ren)) { continue; }
                }

                if (ren.tag == "IgnoreEditorPreview")
                    continue;

                // The highlight path turns on, or first adds, a HighlightEffect for each renderer.
                // The other path saves the original materials and replaces every slot with a
                // selection material.
                if (useHighlightSystem && !ignoreParticles)
                {
                    var highlightFX = ren.gameObject.GetComponent<HighlightPlus.HighlightEffect>();

                    if (highlightFX == null)
                    {
                        highlightFX = AddHighlighEffect(renderer, main);
                    }
                    
                    highlightFX.highlighted = true;
                    currentSelectionData.highlightEffects.Add(highlightFX);
                }
                else
                {
                    currentSelectionData.selectedRenderer.Add(ren);
                    currentSelectionData.selectedMaterials.Add(ren.sharedMaterials);

                    Material[] newMaterials = new Material[ren.sharedMaterials.Length];
                    for (int mi = 0; mi < newMaterials.Length; mi++)
                    {
                        // Each slot first gets a faction material: Blue, Red, or the zombie
                        // material for None. The object, equipment and environment flags then
                        // override it in that priority, so equipment with type None shows
                        // selectedEquipmentMaterial.
                        switch (main.unitType)
                        {
                            case Unit.UnitType.Blue:
                                {
                                    newMaterials[mi] = selectedBlueUnitMaterial;
                                }
                                break;
                            case Unit.UnitType.Red:
                                {
                                    newMaterials[mi] = selectedRedUnitMaterial;
                                }
                                break;
                            case Unit.UnitType.None:
                                {
                                    newMaterials[mi] = selectedZombieUnitMaterial;
                                }
                                break;
                        }
                        if (main.isObject)
                            newMaterials[mi] = selectedObjectMaterial;
                        else if (main.isEquipment)
                            newMaterials[mi] = selectedEquipmentMaterial;
                        else if (main.isEnvironment)
                            newMaterials[mi] = selectedEnvironmentMaterial;
                    }

                    ren.sharedMaterials = newMaterials;
                }

                // Selecting the player (id -1) also opens the player settings panel below.
                if (main.id == -1)
                    playerChosen = true;
            }
        }

        // The rectangle is reset so the next call starts from an empty drag. The toolbar buttons
        // are enabled only when something is selected.
        currentSelectionData.selectionRect = new Rect();
        rotate45Button.interactable = currentSelectionData.selectedUnits.Count > 0;
        rotate90Button.interactable = currentSelectionData.selectedUnits.Count > 0;
        swapFactionButton.interactable = currentSelectionData.selectedUnits.Count > 0;
        deleteUnitsButton.interactable = currentSelectionData.selectedUnits.Count > 0;
        
        if (currentSelectionData.selectedUnits.Count > 0)
        {
            EnableAllSettingsPanels();
            if (playerChosen)
                playerSettingsPanel.gameObject.SetActive(true);

            PositionAllPanelsOnScreen();
            
            if (onUnitSelected != null)
                onUnitSelected.Invoke();
        }
        // The toolbar is fully opaque with a selection and dimmed to 0.8 without one.
        selectedUnitsToolbar.alpha = currentSelectionData.selectedUnits.Count > 0 ? 1 : 0.8f;
    }


    /// <summary>
    /// The attack circle is stored in rangeCircle and the follow circle in followRangeCircle;
    /// CalcUnitAttackRange gives the radius. It is placed 0.01 above the unit, then parented to it
    /// while keeping its world position, so it follows the unit. It is also listed in rangeRenderer
    /// for the next SelectUnits cleanup.
    /// </summary>
    public void CreateRangeCircle(CustomBattleEditorUnit ce, bool attackRange = true)
    {
        GameObject gbj = new GameObject("Range renderer");

        RangeCircle range = gbj.AddComponent<RangeCircle>();

        float unitRange = CalcUnitAttackRange(ce, attackRange);

        if(attackRange)
            ce.rangeCircle = range;
        else
            ce.followRangeCircle = range;

        range.width = 0.1f;
        range.color = new Color(1, 1, 1, 0.5f);
        range.material = rangeCircleMaterial;
        range.icon = attackRange ? attackRangeIcon : followRangeIcon;

        range.Init();

        range.SetRange(unitRange);

        rangeRenderer.Add(gbj);

        gbj.transform.position = ce.transform.position + Vector3.up * 0.01f;

        gbj.transform.SetParent(ce.transform);
    }


    /// <summary>
    /// The arc is generated from attackAngle, placed 4 above the unit and parented to it. It is
    /// then turned -90 about local Y and stored in attackAngleArc; rangeRenderer tracks it for
    /// removal on the next selection.
    /// </summary>
    void CreateAttackArc(CustomBattleEditorUnit ce)
    {
        GameObject gbj = new GameObject("Attack angle arc");

        AttackAngleArc attackAngleArc = gbj.AddComponent<AttackAngleArc>();

        attackAngleArc.material = attackAngleArcMaterial;
        attackAngleArc.attackAngleArcIcon = attackAngleArcIcon;
        attackAngleArc.allowedColor = attackAngleArcAllowedColor;
        attackAngleArc.forbittenColor = attackAngleArcForbittenColor;

        attackAngleArc.GenerateSelf(ce.attackAngle);

        rangeRenderer.Add(gbj);

        gbj.transform.position = ce.transform.position + Vector3.up * 4f;

        gbj.transform.SetParent(ce.transform);
        gbj.transform.localRotation = Quaternion.Euler(0, -90, 0);

        ce.attackAngleArc = attackAngleArc;
    }
}
