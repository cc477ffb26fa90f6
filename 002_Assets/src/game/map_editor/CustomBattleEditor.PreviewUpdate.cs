/*
 * Drives the editor's placement preview each frame: it moves the preview objects to the surface
 * under the mouse, colours them valid or invalid, and commits them on a click. There are three
 * paths. A saved custom prefab is laid out as a group of objects around its stored midpoint. A
 * line or formation layout grows or trims the preview array to one clone per slot. A single
 * preview follows the mouse. FormationPlacement fills formationPlacementPositions, and the normal
 * path then reads that list as ray origins. linePlacementStartPoint, currentLinePlacementRenderer,
 * framesSincePrefabSpawn and formationCooldownFrames are fields that carry state from one frame to
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CustomBattleEditor : MonoBehaviour {
    /// <summary>
    /// Expects to be called once per frame while a preview exists. It ends early when the first
    /// preview is gone or the user cancels with Escape or Delete.
    /// </summary>
    void UpdateCurrentPreview(PreviewData previewData, ReferenceData referenceData) {
        // Set to 0.2 on every call, so it is refreshed for as long as a preview is being updated.
        pauseMenuTimer = .2f;
        // Every later step clones, rotates or reads preview[0], so a destroyed first preview ends
        // the whole preview.
        if (previewData.preview[0] == null) {
            DestroyCurrentPreview(previewData);
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Delete)) {
            DestroyCurrentPreview(previewData);
            airVehicleMarker.SetActive(false);
            if (currentLinePlacementRenderer != null) {
                Destroy(currentLinePlacementRenderer.gameObject);
            }
            return;
        }
        // forcePlacement lets a finished line place without a click, and unitsAllowedOnUnits gates
        // click placement further down.
        bool forcePlacement = false;
        bool unitsAllowedOnUnits = true;
        List<Vector3> formationPlacementPositions = new List<Vector3>();
        Vector3[] formationPlacementRotations = null;

        // With line placement on, a normal click never places, because unitsAllowedOnUnits becomes
        // false. Units are placed only through forcePlacement when the mouse button is released.
        if (linePlacementToggle.isOn && UnitAllowFormationPlacement(previewData.preview[0])) {
            unitsAllowedOnUnits = false;

            float linePlacementDistance = linePlacementDistanceSlider.value;

            // While the button is held, the line is recomputed each frame so the preview clones
            // follow the dragged end point.
            if (Input.GetKey(KeyCode.Mouse0)) {
                FormationPlacement(previewData, formationPlacementPositions, linePlacementDistance);
            }
            // On release the positions are computed one last time and placed in this same call
            // through forcePlacement.
            if (Input.GetKeyUp(KeyCode.Mouse0)) {
                FormationPlacement(previewData, formationPlacementPositions, linePlacementDistance);
                forcePlacement = true;


                // Vector3.zero marks that no line is in progress, so the next press makes
                // FormationPlacement start a new line at the mouse.
                linePlacementStartPoint = Vector3.zero;
                if (currentLinePlacementRenderer != null) {
                    Destroy(currentLinePlacementRenderer.gameObject);
                }
            }
        }

        if (formationPlacementToggle.isOn && UnitAllowFormationPlacement(previewData.preview[0])) {
            // SelectedIndex 0 to 4 picks the formation shape. GetPositions then lays out the slots
            // around the point under the mouse, using the first preview's right and forward axes.
            IFormation formation = null;
            switch (formationTypeSwitch.SelectedIndex) {
                case 0: formation = new Formation_Square_Filled(); break;
                case 1: formation = new Formation_Square_Empty(); break;
                case 2: formation = new Formation_Circle(); break;
                case 3: formation = new Formation_Line(); break;
                case 4: formation = new Formation_Square_Open(); break;
            }

            LayerMask groundRaycastMask = LayerMask.GetMask("TerrainPlane", "PlacementLayer");

            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit formationHit, Mathf.Infinity, groundRaycastMask);

            int formationUnitAmount = (int)formationAmountSlider.value;

            // GetPositions may also return per-slot rotations, which are applied on top of the
            // first preview's rotation further down.
            Vector3[] formationPositions = formation.GetPositions(formationHit.point, previewData.preview[0].transform.right, previewData.preview[0].transform.forward, formationUnitAmount, formationDistanceSlider.value, formationDirectionSwitch.SelectedIndex == 0, out formationPlacementRotations);

            // Once set, hasExited makes every remaining slot in this frame skip its preview
            // update. Each skipped slot still adds its position to the list and lowers
            // formationCooldownFrames by one.
            bool hasExited = false;
            for (int formationPositionIndex = 0; formationPositionIndex < formationPositions.Length; formationPositionIndex++) {
                Vector3 formationPosition = formationPositions[formationPositionIndex];
                // Casts from 100 units above the slot straight down for 200 units and keeps the
                // hit whose height is closest to the slot's own y, so the nearest level is chosen
                // on stacked surfaces. For example, with the slot at y 10 and hits at 12 and 0,
                // the hit at 12 wins with a difference of 2. With no hits, the slot point is kept.
                RaycastHit[] formationRaycastHits = Physics.RaycastAll(formationPosition + Vector3.up * 100, Vector3.down, 200, groundRaycastMask);
                RaycastHit formationBestRaycastHit = new RaycastHit() { point = formationPosition };
                float formationBestDifference = float.MaxValue;
                for (int formationRaycastHitIndex = 0; formationRaycastHitIndex < formationRaycastHits.Length; formationRaycastHitIndex++) {
                    float formationRaycastHitDifference = (formationPosition.y - formationRaycastHits[formationRaycastHitIndex].point.y).Abs();
                    if (formationRaycastHitDifference < formationBestDifference) {
                        formationBestDifference = formationRaycastHitDifference;
                        formationBestRaycastHit = formationRaycastHits[formationRaycastHitIndex];
                    }
                }
                // Stored 3.5 units above the chosen surface because the normal path later casts a
                // ray down from these points.
                formationPlacementPositions.Add(formationBestRaycastHit.point + Vector3.up * 3.5f);

                if (formationCooldownFrames > 0 || hasExited) {
                    formationCooldownFrames -= 1;
                    hasExited = true;
                    continue;
                }
                // The array grows one clone of preview[0] at a time. Each slot index past the
                // current length appends exactly one new element.
                if (previewData.preview.Length <= formationPositionIndex) {
                    ColorizePreview(previewData.preview[0], true);
                    GameObject newPreview = Instantiate(previewData.preview[0]);
                    previewData.preview = previewData.preview.Concat(new GameObject[] { newPreview }).ToArray();
                }
                // Clones sit at the raw formation slot for now. Their final surface position is
                // decided by the raycast test in the normal path.
                previewData.preview[formationPositionIndex].transform.position = formationPosition;
                previewData.preview[formationPositionIndex].transform.rotation = previewData.preview[0].transform.rotation;
                if (formationPlacementRotations != null && formationPositionIndex < formationPlacementRotations.Length) {
                    previewData.preview[formationPositionIndex].transform.Rotate(formationPlacementRotations[formationPositionIndex]);
                }
            }

            // Extra previews from a larger earlier formation are destroyed and the array is cut
            // down. For example, with 8 previews and an amount of 5, indices 5 to 7 are destroyed
            // and the array is resized to 5.
            if (formationUnitAmount < previewData.preview.Length) {
                for (int i = formationUnitAmount; i < previewData.preview.Length; i++) {
                    if (i >= previewData.preview.Length) {
                        break;
                    }
                    Destroy(previewData.preview[i]);
                }
                Array.Resize(ref previewData.preview, formationUnitAmount);
            }
        }

        bool snapToGrid = snapToGridToggle.isOn;

        // For the first two frames after a spawn, every previewed object that has a
        // GenericBuildingSystemObject hides its placement points.
        if (framesSincePrefabSpawn <= 1 && previewData.preview != null) {
            foreach (var previewObject in previewData.preview) {
                if (previewObject != null && previewObject.TryGetComponent(out GenericBuildingSystemObject genericBuildingSystemObject)) {
                    genericBuildingSystemObject.HidePlacementPoints();
                }
            }
        }

        // Custom prefab path. Frames 0 and 1 after the spawn only advance the counter and return,
        // so the real layout starts when framesSincePrefabSpawn is 2.
        if (previewData.customPrefabData != null) {
            if (framesSincePrefabSpawn <= 1) {
                framesSincePrefabSpawn += 1;
                return;
            }

            // Rotation input is summed into a yaw angle that is shared by the whole group.
            customPrefabRotation += GetObjectRotationInput(true);

            Ray playerRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit playerRayCastHit;
            bool raycastHit = false;

            // Default mask
            bool raycastMaskAllTheSame = true;
            LayerMask groundRaycastMask = LayerMask.GetMask("TerrainPlane");

            // Custom unit mask
            bool customUnitRaycastMaskSame = true;
            // -1 selects all layers. It stays -1 unless the object at index 0 has a
            // CustomBattleEditorUnit.
            LayerMask customUnitRaycastMask = -1;

            for (int i = 0; i < previewData.preview.Length; i++) {
                if (previewData.preview[i] == null) continue;

                // We have to disable placement colliders
                if (framesSincePrefabSpawn == 2) {
                    Tower tower = previewData.preview[i].GetComponent<Tower>();
                    if (tower != null && tower.placementColliders != null) {
                        for (int j = 0; j < tower.placementColliders.Length; j++) {
                            if (tower.placementColliders[j] != null) {
                                tower.placementColliders[j].enabled = false;
                            }
                        }
                    }
                }
                CustomBattleEditorUnit customBattleEditorUnit = previewData.preview[i].GetComponent<CustomBattleEditorUnit>();
                if (customBattleEditorUnit != null) {
                    // A cached mask of -1 counts as not yet known. In that case the mask is
                    // computed from a one-object PreviewData built from the unit's own fields.
                    if (customBattleEditorUnit.cachedRaycastMask != -1) {
                        if (customBattleEditorUnit.cachedRaycastMask == groundRaycastMask) {
                            raycastMaskAllTheSame = false;
                            break;
                        }
                    } else {
                        PreviewData fakeData = new PreviewData(new GameObject[] { customBattleEditorUnit.gameObject }, customBattleEditorUnit.id, customBattleEditorUnit.unitType, customBattleEditorUnit.isObject, customBattleEditorUnit.isEquipment, false, customBattleEditorUnit.isEnvironment, customBattleEditorUnit.variantIndex);
                        if (GetRaycastMask(in fakeData) == groundRaycastMask) {
                            raycastMaskAllTheSame = false;
                            break;
                        }
                    }
                    // The first unit's cached mask is the reference that every later unit is
                    // compared with.
                    if (i == 0) {
                        customUnitRaycastMask = customBattleEditorUnit.cachedRaycastMask;
                    }
                    if (customUnitRaycastMask != customBattleEditorUnit.cachedRaycastMask) {
                        customUnitRaycastMaskSame = false;
                    }
                }
            }

            // Read as: if no unit is terrain-only, use the shared custom mask when all units
            // agree, or TerrainPlane plus PlacementLayer when they differ. Otherwise use terrain
            // only.
            LayerMask raycastMask = raycastMaskAllTheSame ? customUnitRaycastMaskSame ? customUnitRaycastMask : LayerMask.GetMask("TerrainPlane", "PlacementLayer") : groundRaycastMask;
            if (Physics.Raycast(playerRay, out playerRayCastHit, Mathf.Infinity, raycastMask)) {
                raycastHit = true;
            } else {
                // On a miss the point is moved far outside the map, and raycastHit stays false, so
                // every object in the group is shown as invalid.
                playerRayCastHit.point = new Vector3(-1000, -1000, -1000);
            }

            if (snapToGrid) {
                SnapOldRaycastHitToGrid(ref playerRayCastHit, previewData, raycastMask);
            }

            // Each object sits at its stored offset from the prefab midpoint, turned by the group
            // yaw around the hit point. For example, with pos (12,0,10), mid (10,0,10) and a yaw
            // of 90, the offset (2,0,0) becomes (0,0,-2), so a hit at (50,5,50) places the object
            // at (50,5,48).
            Vector3 mid = (Vector3)previewData.customPrefabData.midPoint;
            Quaternion rotation = Quaternion.Euler(0, customPrefabRotation, 0);

            // Read once so that every object in the loop sees the same click state.
            bool mouseButton0Down = Input.GetKeyDown(KeyCode.Mouse0);

            bool placementAllowed = false;

            // Valid objects are only queued during the loop and are placed after every object has
            // been checked. Item4 holds the whole group's PreviewData.
            List<(int index, RaycastHit hit, PlacementTestResult testResult, PreviewData)> placementQueue = new List<(int index, RaycastHit hit, PlacementTestResult testResult, PreviewData)>();

            // Used for arrays
            float generalYOffset = -1000f;

            for (int i = 0; i < previewData.preview.Length; i++) {
                // Objects without a matching entry in the prefab data are skipped.
                if (previewData.preview[i] == null || i >= previewData.customPrefabData.objects.Length) continue;

                Vector3 playerRayCastHitPoint = playerRayCastHit.point;

                Vector3 localOffset = (Vector3)previewData.customPrefabData.objects[i].pos - mid;

                Vector3 offsetPosition = playerRayCastHitPoint + rotation * localOffset;

                // The stored rotation plus the group yaw on the Y axis.
                previewData.preview[i].transform.rotation = Quaternion.Euler(previewData.customPrefabData.objects[i].rot + new SerializableVector3(0, customPrefabRotation, 0));

                ModularBuilding modularBuilding = previewData.preview[i].GetComponent<ModularBuilding>();

                CustomBattleEditorUnit customBattleEditorUnit = previewData.preview[i].GetComponent<CustomBattleEditorUnit>();

                // A one-object PreviewData lets GetRaycastMask and PreviewAdjustPosition work on
                // this object alone instead of on the whole group.
                PreviewData fakeData = PreviewData.FromCustomBattleObject(previewData.customPrefabData.objects[i]);
                fakeData.preview = new GameObject[] { previewData.preview[i] };

                PlacementTestResult testResult = new PlacementTestResult();
                Ray ray;
                RaycastHit raycastHitNoGrid = new RaycastHit();

                bool invalid = false;

                bool isFoundationStairs = modularBuilding != null && modularBuilding.type == ModularBuilding.ModularBuildingType.FoundationStairs;
                bool isFoundation = modularBuilding != null && modularBuilding.type == ModularBuilding.ModularBuildingType.Foundation;

                // && binds tighter than ||. This branch takes objects that were not placed on
                // terrain and have a unit with a dependsOn, plus any FoundationStairs.
                if (!previewData.customPrefabData.objects[i].placedOnTerrain && customBattleEditorUnit != null && customBattleEditorUnit.dependsOn != null || isFoundationStairs) {
                    if (modularBuilding != null) {
                        bool hasParentFoundation = false;
                        // A non-foundation modular piece is valid only when some ancestor in its
                        // parents[0] chain is a Foundation already marked isPlacementAllowed. A
                        // Foundation that reaches this branch always fails the test.
                        if (modularBuilding.type != ModularBuilding.ModularBuildingType.Foundation) {
                            modularBuilding.transform.position = offsetPosition;
                            // maxIterations caps the walk up the parent chain at 100 steps.
                            int maxIterations = 100;
                            ModularBuilding currentParent = modularBuilding.parents != null && modularBuilding.parents.Count > 0 ? modularBuilding.parents[0] : null;
                            for (; maxIterations > 0 && currentParent != null; maxIterations--) {
                                if (currentParent.type == ModularBuilding.ModularBuildingType.Foundation && currentParent.isPlacementAllowed) {
                                    hasParentFoundation = true;
                                    break;
                                }
                                if (currentParent.parents != null && currentParent.parents.Count > 0) {
                                    currentParent = currentParent.parents[0];
                                }
                            }
                        }
                        testResult = new PlacementTestResult(hasParentFoundation, "");
                    } else {
                        // Dependent units are tested against the objects they stand on. The
                        // depended-on tower's placement colliders are switched on, along with
                        // those of other towers in the group when the unit uses
                        // PointPlacementDetection. All of them are switched back off after the
                        // test.
                        Tower dependsTower = customBattleEditorUnit.dependsOn.GetComponent<Tower>();

                        if (dependsTower != null) {
                            for (int j = 0; j < dependsTower.placementColliders.Length; j++) {
                                dependsTower.placementColliders[j].enabled = true;
                            }
                        }

                        PointPlacementDetection pointPlacementDetection = customBattleEditorUnit.GetComponent<PointPlacementDetection>();
                        if (pointPlacementDetection != null) {
                            for (int j = 0; j < previewData.preview.Length; j++) {
                                if (j != i) {
                                    Tower preview = previewData.preview[j].GetComponent<Tower>();
                                    if (preview != null) {
                                        for (int k = 0; k < preview.placementColliders.Length; k++) {
                                            preview.placementColliders[k].enabled = true;
                                        }
                                    }
                                }
                            }
                        }

                        // Casts down from half a unit above the object's current position. On a
                        // miss, the current position itself is used.
                        ray = new Ray(previewData.preview[i].transform.position + Vector3.up * 0.5f, Vector3.down);

                        if (!Physics.Raycast(ray, out raycastHitNoGrid, Mathf.Infinity, GetRaycastMask(in fakeData))) {
                            raycastHitNoGrid.point = previewData.preview[i].transform.position;
                        }

                        testResult = PreviewPlacementTest(previewData.preview[i], raycastHitNoGrid, false, GetRaycastMask(in previewData), true);

                        if (dependsTower != null) {
                            for (int j = 0; j < dependsTower.placementColliders.Length; j++) {
                                dependsTower.placementColliders[j].enabled = false;
                            }
                        }
                        if (pointPlacementDetection != null) {
                            for (int j = 0; j < previewData.preview.Length; j++) {
                                if (j != i) {
                                    Tower preview = previewData.preview[j].GetComponent<Tower>();
                                    if (preview != null) {
                                        for (int k = 0; k < preview.placementColliders.Length; k++) {
                                            preview.placementColliders[k].enabled = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } else {
                    // Terrain branch. Height starts from the mouse hit and is replaced by the
                    // heightmap height at the object's x and z when a heightmap exists outside the
                    // prefab editor.
                    float generalY = playerRayCastHit.point.y;

                    // Apply for terrain height

                    if (RandomEnvironmentGenerator.CurrentHeightmap != null && !GameManager.IsCustomPrefabEditor) {
                        // The heightmap area runs from 0 up to size*3 on both x and z. For
                        // example, a size of 100 gives valid coordinates from 0 to just under 300.
                        // An object outside that area is marked invalid.
                        if (offsetPosition.x >= 0 && offsetPosition.z >= 0 && offsetPosition.x < (int)CustomTerrain.Instance.size * 3 && offsetPosition.z < (int)CustomTerrain.Instance.size * 3)
                            generalY = RandomEnvironmentGenerator.CurrentHeightmap.GetExactHeight(offsetPosition.x, offsetPosition.z);
                        else invalid = true;
                    }

                    offsetPosition.y = generalY;
                    bool ignoreElevationSnap = false;

                    // Dynamic height object stuff
                    if (previewData.preview[i].GetComponent<DynamicHeightObject>() != null) {
                        offsetPosition.y = generalY + previewData.customPrefabData.objects[i].pos.y;
                        ignoreElevationSnap = true;
                    } else if (playerRayCastHit.transform != null && playerRayCastHit.transform.tag != "TerrainPlane") {
                        offsetPosition.y = playerRayCastHit.point.y;
                        ignoreElevationSnap = false;
                    }

                    // Casts down from one unit above the offset position. It keeps the offset's x
                    // and z and takes only the height from the hit.
                    ray = new Ray(offsetPosition + Vector3.up, Vector3.down);

                    if (!invalid) {
                        if (Physics.Raycast(ray, out raycastHitNoGrid, Mathf.Infinity, GetRaycastMask(in fakeData))) {
                            raycastHitNoGrid.point = new Vector3(offsetPosition.x, raycastHitNoGrid.point.y, offsetPosition.z);
                        }

                        // Dynamic height objects ignore the surface hit and use the computed
                        // offset position as it is.
                        if (ignoreElevationSnap) {
                            raycastHitNoGrid.point = offsetPosition;
                        }

                        Vector3 position = PreviewAdjustPosition(in fakeData, previewData.preview[i], ref raycastHitNoGrid);

                        previewData.preview[i].transform.position = position;

                        testResult = PreviewPlacementTest(previewData.preview[i], raycastHitNoGrid, false, GetRaycastMask(in fakeData), true);

                        // Check for recursive parent placed units
                        List<CustomBattleEditorUnit> extendList = customBattleEditorUnit != null && customBattleEditorUnit.placedOn != null ? customBattleEditorUnit.placedOn.Clone() : new List<CustomBattleEditorUnit>();
                        int maxIterations = 10_000;
                        while (maxIterations > 0 && extendList.Count > 0) {
                            CustomBattleEditorUnit unit = extendList[0];
                            extendList.RemoveAt(0);
                            if (unit == null) continue;
                            CustomPrefabEditorPlacementData offsetData = unit.GetComponent<CustomPrefabEditorPlacementData>();
                            if (offsetData != null && unit.dependsOn != null) {
                                offsetData.transform.position = unit.dependsOn.transform.TransformPoint(offsetData.localOffset);
                            }
                            extendList.AddRange(unit.placedOn);
                            maxIterations -= 1;
                        }
                    }

                    // The first foundation's vertical shift from its lastPosition is the
                    // reference. Any foundation that differs from it by more than 0.05 clears
                    // raycastHit, which invalidates this object and every later one in the group
                    // this frame. For example, shifts of +2.0 and +2.3 differ by 0.3, so placement
                    // is refused.
                    if (isFoundation) {
                        if (generalYOffset == -1000f) {
                            generalYOffset = previewData.preview[i].transform.position.y - previewData.preview[i].GetComponent<CustomBattleEditorUnit>().lastPosition.y;
                        }

                        if ((previewData.preview[i].transform.position.y - previewData.preview[i].GetComponent<CustomBattleEditorUnit>().lastPosition.y - generalYOffset).Abs() > 0.05f) {
                            raycastHit = false;
                        }
                    }
                }

                // In the prefab editor, ValidatePlacement receives testResult by ref, so it can
                // change the result.
                if (GameManager.IsCustomPrefabEditor) {
                    CustomPrefabEditor.Instance.ValidatePlacement(ref testResult, raycastHitNoGrid, previewData);
                }

                // An object is valid only when the group ray hit, its own test passed and it
                // stayed inside the heightmap area.
                if (raycastHit && testResult.allowPlacement && !invalid) {
                    ColorizePreview(previewData.preview[i], false, objectPreviewMaterial);
                    // Sets the foundation's isPlacementAllowed flag, which the parent-chain check
                    // above reads for modular pieces that depend on it.
                    if (isFoundation) {
                        modularBuilding.isPlacementAllowed = true;
                    }
                    // placementAllowed turns true as soon as one object is queued, so a click
                    // commits whichever objects were valid in this frame.
                    if (mouseButton0Down) {
                        placementAllowed = true;
                        ColorizePreview(previewData.preview[i], true);
                        // Stored placedOn and dependsOn links are cleared before the unit is
                        // handed to PlacePreview.
                        if (customBattleEditorUnit != null) {
                            customBattleEditorUnit.placedOn?.Clear();
                            customBattleEditorUnit.SetDependsOn(null);
                        }
                        placementQueue.Add((i, raycastHitNoGrid, testResult, previewData));

                        // Check for waypoints
                        if (previewData.customPrefabData.objects[i].behaviour != null && previewData.customPrefabData.objects[i].behaviour.wayPoints != null && previewData.customPrefabData.objects[i].behaviour.wayPoints.Length != 0) {
                            for (int j = 0; j < previewData.customPrefabData.objects[i].behaviour.wayPoints.Length; j++) {
                                if (previewData.customPrefabData.objects[i].behaviour.wayPoints[j] != SerializableVector3.zero) {
                                    Vector3 localWaypoint = (Vector3)previewData.customPrefabData.objects[i].behaviour.wayPoints[j];
                                    Vector3 objectPosition = previewData.preview[i].transform.position;
                                    Vector3 newWaypoint = rotation * localWaypoint + objectPosition;
                                    previewData.customPrefabData.objects[i].behaviour.wayPoints[j] = newWaypoint;
                                }
                            }
                        }
                    }
                } else {
                    // Invalid objects stay at the unadjusted offset position and use the invalid
                    // material.
                    ColorizePreview(previewData.preview[i], false, objectPreviewInvalidMaterial);
                    if (isFoundation) {
                        modularBuilding.isPlacementAllowed = false;
                    }
                    previewData.preview[i].transform.position = offsetPosition;
                }
            }

            if (mouseButton0Down) {
                if (placementAllowed) {
                    DebugSW.Start("Place");

                    // Each queued preview is passed to PlacePreview, and its slot is then cleared
                    // so the array no longer holds the placed object when DestroyCurrentPreview
                    // runs on the rest.
                    for (int i = 0; i < placementQueue.Count; i++) {
                        PreviewData newPreviewData = placementQueue[i].Item4;
                        PlacePreview(previewData.preview[placementQueue[i].index], placementQueue[i].hit, placementQueue[i].testResult, false, newPreviewData, referenceData, true);
                        previewData.preview[placementQueue[i].index] = null;
                    }

                    DebugSW.StopAndPrint();

                    DestroyCurrentPreview(previewData);
                    previewData.preview = null;

                    LastPreviewPlaced(rotation, previewData);
                }
            }
            // Reached only on the custom prefab path, so the frame counter also advances on frames
            // where nothing is placed.
            framesSincePrefabSpawn += 1;
            return;
        }

        // Single, line and formation previews. With either layout toggle on, the positions
        // gathered above are used as ray origins.
        List<Vector3> formationList = new List<Vector3>();
        if (linePlacementToggle.isOn || formationPlacementToggle.isOn) {
            formationList = formationPlacementPositions;
        }

        bool placedAny = false;
        bool placedSomething = false;

        for (int i = 0; i < previewData.preview.Length; i++) {
            GameObject preview = previewData.preview[i];

            if (preview == null) {
                continue;
            }

            IAirVehicleController airVehicleController = preview.GetComponent<IAirVehicleController>();
            WarPlane warPlane = preview.GetComponent<WarPlane>();
            BridgePlacement bridgePlacement = preview.GetComponent<BridgePlacement>();
            PassiveUnitController passiveUnitController = preview.GetComponent<PassiveUnitController>();

            DynamicHeightObject dynamicHeightObject = preview.GetComponent<DynamicHeightObject>();

            LayerMask raycastMask = GetRaycastMask(in previewData);

            bool tryPlaceWarplane = previewData.isVehicle;

            // A single preview always follows the mouse. With several previews, only indices that
            // have a gathered position are processed.
            if (previewData.preview.Length <= 1 || i < formationList.Count) {
                bool raycastHit;
                bool customRaycastHit;
                RaycastHit raycastHitNoGrid;
                if (previewData.preview.Length > 1) {
                    // Casts down from the gathered slot point, which sits 3.5 units above its
                    // surface.
                    PreviewRaycastTest(preview, out raycastHit, out customRaycastHit, out raycastHitNoGrid, raycastMask, false, new Ray(formationList[i], Vector3.down));
                } else {
                    PreviewRaycastTest(preview, out raycastHit, out customRaycastHit, out raycastHitNoGrid, raycastMask, true, default(Ray));
                }

                if (customRaycastHit || raycastHit) {
                    // Grid snapping applies only to the plain ray hit, not to a custom hit.
                    if (snapToGrid && !customRaycastHit) {
                        SnapOldRaycastHitToGrid(ref raycastHitNoGrid, previewData, GetRaycastMask(in previewData));
                    }
                    // Dynamic height: the surface point is saved, the mouse ray is cast again to
                    // refresh the hit, and the point is set to the saved point raised by the
                    // shared static height.
                    if (dynamicHeightObject != null) {
                        Vector3 tempPos = raycastHitNoGrid.point;

                        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out raycastHitNoGrid, Mathf.Infinity, raycastMask);

                        raycastHitNoGrid.point = tempPos + Vector3.up * DynamicHeightObject.currentHeight;

                        // Each scroll notch changes the shared height by one heightStepSize in the
                        // scroll direction, or by ten steps with LeftShift held. The result is
                        // clamped to heightRange. For example, a step of 0.5 with Shift adds 5
                        // before clamping.
                        if (Input.GetAxis("Mouse ScrollWheel") != 0) {
                            float scrollWheel = Input.GetAxis("Mouse ScrollWheel");
                            if (Input.GetKey(KeyCode.LeftShift)) {
                                for (int j = 0; j < 10; j++) {
                                    DynamicHeightObject.currentHeight += dynamicHeightObject.heightStepSize * Mathf.Sign(scrollWheel);
                                }
                            } else {
                                DynamicHeightObject.currentHeight += dynamicHeightObject.heightStepSize * Mathf.Sign(scrollWheel);
                            }
                            DynamicHeightObject.currentHeight = Mathp.Clamp(DynamicHeightObject.currentHeight, dynamicHeightObject.heightRange.x, dynamicHeightObject.heightRange.y);
                        }
                    }

                    Vector3 position = PreviewAdjustPosition(in previewData, preview, ref raycastHitNoGrid);

                    preview.transform.position = position;

                    ModularBuilding modularBuilding = preview.GetComponent<ModularBuilding>();
                    // Rotation input is skipped only for a modular building that allows height
                    // variation while LeftControl is held.
                    if (modularBuilding == null || !modularBuilding.allowHeightVariation || !Input.GetKey(KeyCode.LeftControl)) {
                        float rotationInput = GetObjectRotationInput(dynamicHeightObject == null);

                        if (rotationInput != 0) {
                            preview.transform.Rotate(0, rotationInput, 0, Space.World);
                        }
                    }

                    // The test result picks the material: the normal valid material, the generic
                    // building system material when the result asks for it, or the invalid
                    // material.
                    PlacementTestResult testResult = PreviewPlacementTest(preview, raycastHitNoGrid, tryPlaceWarplane, raycastMask, false);

                    if (GameManager.IsCustomPrefabEditor) {
                        CustomPrefabEditor.Instance.ValidatePlacement(ref testResult, raycastHitNoGrid, previewData);
                    }

                    if (testResult.allowPlacement) {
                        if (!testResult.useGenericBuildingSystemColor) {
                            ColorizePreview(preview, false, objectPreviewMaterial);
                        } else {
                            ColorizePreview(preview, false, genericBuildingSystemPreviewMaterial);
                        }
                    } else {
                        ColorizePreview(preview, false, objectPreviewInvalidMaterial);
                    }

                    // A click places, except while line placement is on. Releasing a line forces
                    // placement without a click.
                    if ((Input.GetKeyDown(KeyCode.Mouse0) && unitsAllowedOnUnits != false) || forcePlacement) {
                        placedAny = true;

                        if (testResult.allowPlacement) {
                            placedSomething = true;

                            // The fourth argument is true only for the last preview index.
                            PlacePreview(preview, raycastHitNoGrid, testResult, i == previewData.preview.Length - 1, previewData, referenceData, false);
                        } else {
                            // A single failed preview shows the error message for 3 seconds. In a
                            // multi-preview layout, a failed preview is destroyed instead.
                            if (previewData.preview.Length == 1) {
                                MessageSystem.Instance.ShowMessage(testResult.errorMessage, 3f);
                            }
                            if (previewData.preview.Length > 1) {
                                Destroy(preview);
                            }
                        }
                    }
                }
            }
        }


        if (placedSomething) {
            // Placement of a preview with a negative id, or any placement during the tutorial,
            // ends the preview.
            if (previewData.id < 0 || TutorialSystem.Instance != null) {
                previewData.preview = null;
                return;
            }
        }

        // After a multi-preview placement, LastPreviewPlaced gets the first preview's rotation, or
        // identity if that preview was destroyed.
        if (placedAny && previewData.preview.Length > 1) {
            LastPreviewPlaced(previewData.preview[0] != null ? previewData.preview[0].transform.rotation : Quaternion.identity, previewData);
        }
    }

    /// <summary>
    /// Builds a straight line of preview clones from the press point to the mouse. It draws a
    /// dotted LineRenderer along the line and appends each slot's surface position to
    /// formationPlacementPositions.
    /// </summary>
    private void FormationPlacement(PreviewData previewData, List<Vector3> formationPlacementPositions, float linePlacementDistance) {
        LayerMask raycastMask = GetRaycastMask(in previewData);

        // Calculate line starting position
        if (linePlacementStartPoint == Vector3.zero) {
            if (currentLinePlacementRenderer != null) {
                Destroy(currentLinePlacementRenderer.gameObject);
            }

            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit startRaycastHitNoGrid, Mathf.Infinity, raycastMask);

            linePlacementStartPoint = startRaycastHitNoGrid.point + Vector3.up * 0.1f;

            currentLinePlacementRenderer = new GameObject("LineRenderer").AddComponent<LineRenderer>();
            currentLinePlacementRenderer.sharedMaterial = dottedLineMaterial;
            currentLinePlacementRenderer.useWorldSpace = true;
            currentLinePlacementRenderer.textureMode = LineTextureMode.Tile;
            currentLinePlacementRenderer.widthMultiplier = 0.2f;
            currentLinePlacementRenderer.positionCount = 2;

            currentLinePlacementRenderer.SetPosition(0, linePlacementStartPoint);
            // With TransformZ alignment and a 90 degree turn on X, the line lies flat, facing up.
            currentLinePlacementRenderer.alignment = LineAlignment.TransformZ;
            currentLinePlacementRenderer.transform.rotation = Quaternion.Euler(90, 0, 0);
        }

        if (currentLinePlacementRenderer != null) {
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit currentRaycastHitNoGrid, Mathf.Infinity, raycastMask);

            // The end of the line follows the mouse hit, raised 0.1 units.
            currentLinePlacementRenderer.SetPosition(1, currentRaycastHitNoGrid.point + Vector3.up * 0.1f);

            Vector3 dir = currentRaycastHitNoGrid.point - linePlacementStartPoint;
            float dirMagnitude = dir.magnitude;
            // Slots are spaced at twice the slider value, and the count is 1 plus the whole number
            // of spacings that fit, capped at 20. For example, a slider value of 1.5 gives a
            // spacing of 3, and a 10 unit drag gives 4 slots at 0, 3, 6 and 9.
            float distance = 2 * linePlacementDistance;
            int linePlacementLength = 1 + Mathp.FloorToInt(dirMagnitude / distance);
            if (linePlacementLength > 20) {
                linePlacementLength = 20;
            }
            // With only one slot the renderer keeps its two points, so it still draws the line
            // from start to mouse.
            if (linePlacementLength >= 2) {
                currentLinePlacementRenderer.positionCount = linePlacementLength;
            }
            dir.Normalize();

            if (linePlacementLength > 0) {
                for (int i = 0; i < linePlacementLength; i++) {
                    Vector3 placementPos = linePlacementStartPoint + dir * i * distance;

                    // Picks the same nearest-height surface hit as the formation path. The line
                    // vertex is raised 0.1 above it and the stored position 3.5 above it.
                    RaycastHit[] formationRaycastHits = Physics.RaycastAll(placementPos + Vector3.up * 100, Vector3.down, 200, raycastMask);
                    RaycastHit formationBestRaycastHit = new RaycastHit() { point = placementPos };
                    float formationBestDifference = float.MaxValue;
                    for (int formationRaycastHitIndex = 0; formationRaycastHitIndex < formationRaycastHits.Length; formationRaycastHitIndex++) {
                        float formationRaycastHitDifference = (placementPos.y - formationRaycastHits[formationRaycastHitIndex].point.y).Abs();
                        if (formationRaycastHitDifference < formationBestDifference) {
                            formationBestDifference = formationRaycastHitDifference;
                            formationBestRaycastHit = formationRaycastHits[formationRaycastHitIndex];
                        }
                    }

                    if (linePlacementLength >= 2) {
                        currentLinePlacementRenderer.SetPosition(i, formationBestRaycastHit.point + Vector3.up * 0.1f);
                    }

                    formationPlacementPositions.Add(formationBestRaycastHit.point + Vector3.up * 3.5f);

                    // Slot indices past the array length append a clone of preview[0]. Each clone
                    // is placed at the raw line point, not at the surface hit.
                    if (previewData.preview.Length <= i) {
                        ColorizePreview(previewData.preview[0], true);
                        GameObject newPreview = Instantiate(previewData.preview[0]);
                        previewData.preview = previewData.preview.Concat(new GameObject[] { newPreview }).ToArray();
                        newPreview.transform.position = placementPos;
                    } else {
                        previewData.preview[i].transform.position = placementPos;
                    }
                }

                // Previews left over from a longer line are destroyed, and the array is cut to the
                // current slot count.
                if (linePlacementLength < previewData.preview.Length) {
                    for (int i = linePlacementLength; i < previewData.preview.Length; i++) {
                        if (i >= previewData.preview.Length) {
                            break;
                        }
                        Destroy(previewData.preview[i]);
                    }
                    Array.Resize(ref previewData.preview, linePlacementLength);
                }
            }
        }
    }
}
