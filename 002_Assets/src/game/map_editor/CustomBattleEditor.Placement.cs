/*
 * Decides where a placement preview in the custom battle editor lands and whether it may be placed
 * there, then commits it and prepares the next preview. PreviewRaycastTest finds the cursor's
 * target point. PreviewPlacementTest takes that hit, snaps and rotates the preview for the
 * building systems, runs a chain of rule checks, and returns a PlacementTestResult with a warning
 * text. PlacePreview then notifies the affected systems and, for the last preview of an ordinary
 * item, hands over to LastPreviewPlaced, which builds a new preview with the same rotation. Fields
 * such as castleBuildingSystemCustomAngleIndex, genericBuildingSystemAngle and
 * lastCastleBuildingPart keep rotation and hidden-attachment state from one call to the next.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class CustomBattleEditor : MonoBehaviour
{
    /// <summary>
    /// Finds where the preview points. Previews with IAirVehicleController, WarPlane or
    /// DynamicHeightObject use a flat plane so they get a point even over empty space, and they set
    /// only hasAvcHit. All others use a physics raycast against targetMask and set only
    /// hasDefaultHit. customRay is used only when screenToPointRay is false.
    /// </summary>
    private void PreviewRaycastTest(GameObject preview, out bool hasDefaultHit, out bool hasAvcHit, out RaycastHit hit,
        LayerMask targetMask, bool screenToPointRay = true, Ray customRay = new Ray())
    {
        hit = new RaycastHit();
        hasAvcHit = false;
        hasDefaultHit = false;

        IAirVehicleController avc = preview.GetComponent<IAirVehicleController>();
        WarPlane warPlane = preview.GetComponent<WarPlane>();
        DynamicHeightObject dynamicHeightObject = preview.GetComponent<DynamicHeightObject>();

        if (avc != null || warPlane != null || dynamicHeightObject != null)
        {
            // All three points have y = 0, so this is the horizontal plane at height zero.
            Plane plane = new Plane(new Vector3(-10000f, 0f, -10000f), Vector3.forward * 10000f, Vector3.right * 10000f);
            float enter = 0f;
            var ray = screenToPointRay ? Camera.main.ScreenPointToRay(Input.mousePosition) : customRay;
            if (plane.Raycast(ray, out enter))
            {
                hit.point = ray.GetPoint(enter);
                Vector3 point = hit.point;
                // Clamps x and z to the range -400..1000 for everything except dynamic height
                // objects. For example, (1200, 0, -500) becomes (1000, 0, -400).
                if (dynamicHeightObject == null)
                {
                    if (point.x > 1000.0)
                        point.x = 1000f;
                    if (point.x < -400.0)
                        point.x = -400f;
                    if (point.z > 1000.0)
                        point.z = 1000f;
                    if (point.z < -400.0)
                        point.z = -400f;
                }
                // Only the point is filled in, so hit.transform stays null and the normal stays
                // zero for plane hits.
                hit.point = point;
                hasAvcHit = true;
            }
        }

        // Returning here skips the physics raycast, so hasDefaultHit stays false whenever the
        // plane was hit.
        if (hasAvcHit)
            return;

        // The raycast overwrites hit. When nothing on targetMask is hit, hasDefaultHit is false.
        hasDefaultHit = Physics.Raycast(screenToPointRay ? Camera.main.ScreenPointToRay(Input.mousePosition) : customRay, out hit,
            float.PositiveInfinity, (int) targetMask);
    }

    /// <summary>
    /// Starts from a passing result. Each failing check sets result to false and overwrites
    /// warningText, so the message shown is the one from the last failing check. Some blocks set
    /// result back to true, so only their own checks and the checks after them decide the outcome.
    /// The method also moves and rotates the preview as a side effect.
    /// </summary>
    private PlacementTestResult PreviewPlacementTest(GameObject preview, RaycastHit hit,
        bool doOverlapCheck, LayerMask targetMask, bool isPrefabPlacement = false)
	{
		bool result = true;
		string warningText = "";

        // Plane hits have no transform, so they skip the slope test.
        if (hit.transform != null)
			if (hit.transform.gameObject.layer == placementLayer || hit.transform.gameObject.layer == equipmentPlacementLayer)
			{
                bool ignoreMaxAngle = hit.transform.gameObject.layer == equipmentPlacementLayer;

                float surfaceAngle = Vector3.Angle(hit.normal, Vector3.up);
				if (surfaceAngle > 40)
				{
                    // On the equipment layer any slope above 40° fails. On the normal placement
                    // layer only slopes between 40° and 140° fail. For example, 50° fails on both
                    // layers, while 150° fails only on the equipment layer.
                    if (surfaceAngle < 140 || ignoreMaxAngle)
                    {
                        result = false;
                        warningText = "Cant place on " + Mathf.Round(surfaceAngle) + "° slope!";
                    }
                }
			}

        Ship ship = preview.GetComponent<Ship>();
        Animal animal = preview.GetComponentInChildren<Animal>();
        SiegeWeapon siegeWeapon = preview.GetComponentInChildren<SiegeWeapon>();
        IAirVehicleController avc = preview.GetComponent<IAirVehicleController>();
#pragma warning disable 618
        WarPlane warPlane = preview.GetComponent<WarPlane>();
#pragma warning restore 618
        ModularBuilding museumBuilding = preview.GetComponent<ModularBuilding>();
	    
	    bool genericBuildingSystemPlaced = false;
        GenericBuildingSystemObject.PlacementNode buildingPlacementNode = null;
	    GenericBuildingSystemObject[] buildingNeighbours = new GenericBuildingSystemObject[2];

	    if (ship != null) //Ship tests
        {
			// The ship's reference height is the hit point, or the terrain under the water surface
			// when the water itself was hit.
			float shipDefYPos = hit.point.y;

            if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Water"))
            {
                if (Physics.Raycast(hit.point, Vector3.down, out RaycastHit terrainHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane")))
                    shipDefYPos = terrainHit.point.y;
            }

			float shipFrontYPos = 0f;
			float shipBackYPos = 0f;

			// The bow and stern are probed from 100 units above, down to the terrain. A miss
			// leaves that height at 0.
			if (Physics.Raycast(ship.frontEndTransform.position + Vector3.up * 100f, Vector3.down, out RaycastHit shipFrontHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane")))
				shipFrontYPos = shipFrontHit.point.y;
			if (Physics.Raycast(ship.backEndTransform.position + Vector3.up * 100f, Vector3.down, out RaycastHit shipBackHit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane")))
				shipBackYPos = shipBackHit.point.y;

            float waveDefaultPos = ship.wave_defaultYPos * 2f;

			// The ship fails if the terrain under its centre, bow or stern is higher than twice
			// wave_defaultYPos.
			if (shipDefYPos > waveDefaultPos || shipFrontYPos > waveDefaultPos || shipBackYPos > waveDefaultPos)
			{
				result = false;
				warningText = "Ships have to be placed in deep water!";
			}
            for (int i = 0; i < Ship.AllShips.Count; i++)
            {
                if (Ship.AllShips[i] != ship)
                {
                    // Two ships clash when their centres are closer than the sum of their rotation
                    // radii. For example, radii of 10 and 15 at a distance of 20 fail, because 20
                    // < 25.
                    if (Vector3.Distance(Ship.AllShips[i].transform.position, ship.transform.position) < Ship.AllShips[i].rotationRadius + ship.rotationRadius)
                    {
                        result = false;
                        warningText = "Ships can't be placed that close to each other!";
                        break;
                    }
                }
            }
            if (RandomEnvironmentGenerator.Instance.CurrentIsLava)
            {
                // In a lava environment this turns an otherwise passing ship into a failure. An
                // earlier failure keeps its own message.
                if (result)
                {
                    result = false;
                    warningText = "Ships have to be placed in water";
                }
            }

            if (terrainBiomeSelection.GetEnumValue<TerrainType>() == TerrainType.IceOcean)
            {
                result = false;
                warningText = "Ships can't be placed in this biome!";
            }
        }

		if (animal != null && hit.transform.root.tag == "Ship")	//Animal tests
		{
			result = false;
			warningText = "Animals can't be placed on ships";
		}

		if (preview.GetComponent<AlignToGround>() != null)	//Align to ground or wall
		{
			AlignToGround align = preview.GetComponent<AlignToGround>();
			// Turns the preview so its local relativeAngle direction matches the surface normal.
			// This is applied on every call, before the checks that follow.
			if (align.alignToGround)
				preview.transform.rotation = Quaternion.FromToRotation(preview.transform.TransformDirection(align.relativeAngle), hit.normal) * preview.transform.rotation;

			if (align.useAngleDetection)
				if (Vector3.Angle(hit.normal, Vector3.up) > align.placementAngle)
				{
					result = false;
					warningText = "The slope is too high!";
				}
		}

		if (siegeWeapon != null)	//Wall placement tests
		{
			// A siege weapon fails on the placement layer when wall placement is off, or when the
			// hit belongs to a ship.
			if (siegeWeapon.allowWallPlacement == false || hit.transform.root.tag == "Ship")
			{
				if (hit.transform.gameObject.layer == LayerMask.NameToLayer("PlacementLayer"))
				{
					result = false;
					warningText = "This siege weapon has to be placed on the ground!";
				}
			}
		}

		// Below y = -1.55, placement fails unless the preview is a ship, an air vehicle, inside a
		// terrain hole, or a modular foundation or foundation stairs piece.
		if (preview.transform.position.y < -1.55f)
		{
			if (ship == null && avc == null)
			{
				if (!IsInTerrainHole(preview.transform.position))
				{
					if (museumBuilding == null || (museumBuilding.type != ModularBuilding.ModularBuildingType.Foundation && museumBuilding.type != ModularBuilding.ModularBuildingType.FoundationStairs))
					{
						result = false;
						warningText = "Units can't be placed underwater!";
					}
				}
			}
		}

		// Shows again the attachment point hidden during the previous call. That point is recorded
		// further down, so each hide lasts only until the next test.
		if (lastCastleBuildingPart != null && lastAttachmentPoint != null)
		{
			lastCastleBuildingPart.ShowAttachmentPoint(lastAttachmentPoint);
			lastCastleBuildingPart = null;
			lastAttachmentPoint = null;
		}

		bool castleBuildingSystemPlaced = false;

		if (museumBuilding != null)		//Museum Building tests
		{
			bool noPositionSelect = Input.GetKey(KeyCode.LeftControl);
            bool prefabHeightVarAvailable = !isPrefabPlacement && museumBuilding.allowHeightVariation;
            // Holding Left Ctrl turns rotation input into height changes at 3 units per second.
            // Half a second of input therefore raises the part by 1.5 units, within
            // heightVariationHeight.x..y.
            if (noPositionSelect && prefabHeightVarAvailable)
			{
                float angle = GetObjectRotationInput(true);
				if (angle != 0f)
				{
					modularBuildingSystemHeight += Mathf.Sign(angle) * Time.deltaTime * 3f;
				}
				modularBuildingSystemHeight = Mathp.Clamp(modularBuildingSystemHeight, museumBuilding.heightVariationHeight.x, museumBuilding.heightVariationHeight.y);
            }
			// The stored height offset is added on every call, including when Ctrl is not held. A
			// snap below overwrites the position.
			preview.transform.position += Vector3.up * modularBuildingSystemHeight;
				
			if (hit.transform != null && hit.transform.parent != null)
			{
				ModularAttachmentPoint ap;
				// Snaps to a modular attachment point found on the parent of the hit collider.
				if ((ap = hit.transform.parent.GetComponent<ModularAttachmentPoint>()) != null)
				{
					preview.transform.position = hit.transform.position;
					preview.transform.rotation = Quaternion.LookRotation(hit.transform.parent.transform.forward);
					// The index is shared with castle building parts. It is clamped first so it
					// stays inside this point's allowedRotations array.
					castleBuildingSystemCustomAngleIndex = Mathp.Clamp(castleBuildingSystemCustomAngleIndex, 0, ap.allowedRotations.Length - 1);
                    //Instant Angle change, but only when height var isn't active
                    if (!noPositionSelect || !museumBuilding.allowHeightVariation)
                    {
                        // Q steps forward and E steps back, wrapping at both ends. With 4
                        // rotations, index 3 plus Q gives 0, and index 0 plus E gives 3.
                        if (Input.GetKeyDown(KeyCode.Q))
                        {
                            castleBuildingSystemCustomAngleIndex++;
                            if (castleBuildingSystemCustomAngleIndex >= ap.allowedRotations.Length)
                            {
                                castleBuildingSystemCustomAngleIndex = 0;
                            }
                        }
                        if (Input.GetKeyDown(KeyCode.E))
                        {
                            castleBuildingSystemCustomAngleIndex--;
                            if (castleBuildingSystemCustomAngleIndex < 0)
                            {
                                castleBuildingSystemCustomAngleIndex = ap.allowedRotations.Length - 1;
                            }
                        }
                    }
					preview.transform.Rotate(0f, ap.allowedRotations[castleBuildingSystemCustomAngleIndex], 0f);
					// A snapped part is accepted regardless of earlier failures. The checks after
					// this block can still reject it.
					result = true;
					castleBuildingSystemPlaced = true;
					ap.HidePreviewRender();
				}
			}
			if (!castleBuildingSystemPlaced)
			{
                // A stairs piece that already has a first parent may stand alone even when single
                // placement is not allowed.
                bool stairWithPartnerAvailable = museumBuilding.type == ModularBuilding.ModularBuildingType.FoundationStairs
                                                 && museumBuilding.parents != null && museumBuilding.parents.Count > 0
                                                 && museumBuilding.parents[0] != null;
                if (!museumBuilding.allowSinglePlacement && !stairWithPartnerAvailable)
                {
                    warningText = "You have to attach this building part to another part!";
                    result = false;
                }
			}

			if (museumBuilding.lowerPlacementPoints != null && museumBuilding.lowerPlacementPoints.Length != 0)
			{
				LayerMask mask = LayerMask.GetMask("TerrainPlane");

				try
				{
					for (int i = 0; i < museumBuilding.lowerPlacementPoints.Length; i++)
					{
						// A lower point fails when the heightmap height at its x,z is below the
						// point. With ice water, points below y = -0.2 are exempt. Only points
						// that have terrain within 100 units below them are checked.
						if (Physics.Raycast(museumBuilding.lowerPlacementPoints[i].position, Vector3.down, out RaycastHit hitpoint, 100, mask))
						{
							bool noIceOutline = true;
							if (CustomTerrain.Instance != null)
							{
								if (CustomTerrain.Instance.waterIsIce)
								{
									if (museumBuilding.lowerPlacementPoints[i].position.y < -0.2f)
									{
										noIceOutline = false;
									}
								}
							}

							if (RandomEnvironmentGenerator.CurrentHeightmap != null)
							{
								if (RandomEnvironmentGenerator.CurrentHeightmap.GetExactHeight(museumBuilding.lowerPlacementPoints[i].position.x, museumBuilding.lowerPlacementPoints[i].position.z) < museumBuilding.lowerPlacementPoints[i].position.y)
								{
									if (noIceOutline)
									{
										warningText = "Something is below the foundation!";
										result = false;
										break;
									}
								}
							}
						}
					}
				}
				catch { }
			}

			if (museumBuilding.upperPlacementPoints != null && museumBuilding.upperPlacementPoints.Length != 0)
			{
				LayerMask mask = LayerMask.GetMask("TerrainPlane");

				for (int i = 0; i < museumBuilding.upperPlacementPoints.Length; i++)
				{
					// Each upper point needs terrain within 100 units below it. Otherwise the
					// foundation counts as sunk into the terrain.
					if (!Physics.Raycast(museumBuilding.upperPlacementPoints[i].position, Vector3.down, out RaycastHit hitpoint, 100, mask))
					{
						warningText = "Placing foundation below the terrain";
						result = false;
						break;
					}
				}
			}
		}

		if (preview.GetComponent<CastleBuildingPart>() != null)	//Castle Building System rotation
		{
			CastleBuildingPart cb = preview.GetComponent<CastleBuildingPart>();

			if (hit.transform.root.GetComponent<CastleBuildingPart>() != null)
			{
				CastleBuildingPart otherCastleBuildingPart = hit.transform.root.GetComponent<CastleBuildingPart>();
				// Matches the hit collider to an attachment point, either by its origin collider
				// or by its preview mesh collider.
				CastleBuildingPart.AttachmentPoint attachmentPoint = otherCastleBuildingPart.attachmentPoints.FirstOrDefault((CastleBuildingPart.AttachmentPoint n) => n.origin == hit.collider || (n.previewMeshCollider != null && n.previewMeshCollider == hit.collider));

				if (attachmentPoint != null)
				{
					// The neighbour part computes the position, and the preview faces the
					// attachment direction converted to world space.
					preview.transform.position = otherCastleBuildingPart.CalculateNeighbourPoint(cb, attachmentPoint);
					preview.transform.rotation = Quaternion.LookRotation(otherCastleBuildingPart.transform.TransformDirection(attachmentPoint.direction));

					castleBuildingSystemCustomAngleIndex = Mathp.Clamp(castleBuildingSystemCustomAngleIndex, 0, cb.allowedRotations.Length - 1);

					// With fixed rotations, Q and E cycle through allowedRotations and wrap at
					// both ends.
					if (cb.useFixedRotations)
					{
						if (Input.GetKeyDown(KeyCode.Q))
						{
							castleBuildingSystemCustomAngleIndex++;

							if (castleBuildingSystemCustomAngleIndex >= cb.allowedRotations.Length)
							{
								castleBuildingSystemCustomAngleIndex = 0;
							}
						}

						if (Input.GetKeyDown(KeyCode.E))
						{
							castleBuildingSystemCustomAngleIndex--;
							if (castleBuildingSystemCustomAngleIndex < 0)
							{
								castleBuildingSystemCustomAngleIndex = cb.allowedRotations.Length - 1;
							}
						}

						preview.transform.Rotate(0f, cb.allowedRotations[castleBuildingSystemCustomAngleIndex], 0f);
					}
					else
					{
						// Free rotation steps by 90° for square parts (width equal to length) and
						// by 180° otherwise. The accumulated angle persists between calls.
						float angleAdd = cb.width == cb.length ? 90 : 180;
						if (Input.GetKeyDown(KeyCode.Q))
						{
							castleBuildingSystemCustomAngle -= angleAdd;
						}
						if (Input.GetKeyDown(KeyCode.E))
						{
							castleBuildingSystemCustomAngle += angleAdd;
						}
						preview.transform.Rotate(0f, castleBuildingSystemCustomAngle, 0f);
					}
					// The hidden point is remembered so the next call can show it again.
					otherCastleBuildingPart.HideAttachmentPoint(attachmentPoint);
					lastAttachmentPoint = attachmentPoint;
					lastCastleBuildingPart = otherCastleBuildingPart;
				}
			}

			// Resets result, then requires each height point to have a collider on targetMask
			// somewhere from 1 unit above it to 0.1 units below it. The ray starts 1 unit up and
			// is 1.1 units long.
			result = true;
			for (int h = 0; h < cb.placementHeightPoints.Length; h++)
				if (!Physics.Raycast(cb.placementHeightPoints[h].transform.TransformPoint(Mathp.zeroVector) + Vector3.up, Vector3.down, 1.1f, (int)targetMask))
				{
					result = false;
					warningText = "The ground is not flat enough!";
					break;
				}
		}

		if (preview.GetComponent<GenericBuildingSystemObject>() != null)  //Generic Building System Change rotation of object
		{
			GenericBuildingSystemObject gbs = preview.GetComponent<GenericBuildingSystemObject>();

            if (hit.transform != null && hit.transform.root.GetComponent<GenericBuildingSystemObject>() != null)
            {
				GenericBuildingSystemObject otherGBS = hit.transform.root.GetComponent<GenericBuildingSystemObject>();
				// Finds the neighbour's placement node whose transform is the hit collider's
				// transform or its parent.
				GenericBuildingSystemObject.PlacementNode buildingPlacementNodeTemp =
                    otherGBS.placementNodes.FirstOrDefault((GenericBuildingSystemObject.PlacementNode n) => 
                        n.node == hit.collider.transform || n.node == hit.collider.transform.parent);

                if (buildingPlacementNodeTemp != null)
                {
	                MeshFilter meshFilter = CurrentPreviewMeshFilter;
                    // Snapping only happens when a preview mesh is available, because the
                    // neighbour position is computed from the mesh bounds.
                    if (meshFilter != null)
                    {
						preview.transform.position = otherGBS.GetNeighbourPosition(buildingPlacementNodeTemp, 
                            meshFilter.sharedMesh.bounds, otherGBS.transform, meshFilter);
                        preview.transform.rotation = otherGBS.transform.rotation;

                        if (otherGBS.allowFixedRotationsOnly)
                        {
                            if (Input.GetKeyDown(KeyCode.Q))
                            {
                                genericBuildingSystemAngleIndex++;
                                // Q and E cycle through the neighbour's allowedRotations and wrap
                                // at both ends.
                                if (genericBuildingSystemAngleIndex >= otherGBS.allowedRotations.Length)
                                {
                                    genericBuildingSystemAngleIndex = 0;
                                }
                            }

                            if (Input.GetKeyDown(KeyCode.E))
                            {
                                genericBuildingSystemAngleIndex--;
                                if (genericBuildingSystemAngleIndex < 0)
                                {
                                    genericBuildingSystemAngleIndex = otherGBS.allowedRotations.Length - 1;
                                }
                            }

                            preview.transform.Rotate(0f, otherGBS.allowedRotations[genericBuildingSystemAngleIndex], 0f);
                        }
                        else
                        {
                            // Free rotation accumulates input and is limited to ±|maxAngle|. For
                            // example, a maxAngle of -30 gives the range -30..30. The preview then
                            // turns around the node itself.
                            genericBuildingSystemAngle += GetObjectRotationInput(true);
                            var maxangle = Mathf.Abs(otherGBS.maxAngle);
                            if (genericBuildingSystemAngle > maxangle)
                            {
                                genericBuildingSystemAngle = maxangle;
                            }
                            if (genericBuildingSystemAngle < -maxangle)
                            {
                                genericBuildingSystemAngle = -(maxangle);
                            }

                            preview.transform.RotateAround(buildingPlacementNodeTemp.node.position, Vector3.up, 
                                genericBuildingSystemAngle);
                        }
                        // The node, the neighbour and the preview are recorded so PlacePreview can
                        // pass them to GenericBuildingSystem.NeighbourUpdate.
                        otherGBS.HidePlacementPointOneFrame(buildingPlacementNodeTemp);
                        genericBuildingSystemPlaced = true;
	                    
	                    buildingPlacementNode = buildingPlacementNodeTemp;
	                    buildingNeighbours[0] = otherGBS;
	                    buildingNeighbours[1] = gbs;
                        
                        // Except for dynamic height objects and trenches, the ground found up to
                        // 300 units below the preview must lie within 0.05 of the neighbour's
                        // height.
                        if (!preview.TryGetComponent(out DynamicHeightObject _) && 
                            !preview.TryGetComponent(out Trench _) && 
                            Physics.Raycast(preview.transform.position + Vector3.up * 0.5f, Vector3.down, 
                                out var yCheckHit, 300f, targetMask) && 
                            Mathp.Abs(yCheckHit.point.y - otherGBS.transform.position.y) > 0.05f)
                        {
                            warningText = "There is nothing below the object";
                            // This early return skips the terrain hole, point, overlap and air
                            // vehicle steps below. It reports the building as not placed.
                            return new PlacementTestResult(false, warningText, false, null, buildingPlacementNode);
                        }
                    }
				}
            }
            else 
            {
                // Leaving every neighbour resets the free angle, so the next snap starts
                // unrotated.
                genericBuildingSystemAngle = 0f;

            }
        }

        if (preview.tag == "TerrainHole")
        {
            Vector3 p = preview.transform.position;
            // The terrain size value is scaled by 3. If that value were 200, the hole would have
            // to keep 7.5 < x, z < 592.5.
            float terrainSize = (int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3;
            if (p.x <= 7.5f || p.z <= 7.5f || p.x >= terrainSize - 7.5f || p.z >= terrainSize - 7.5f)
            {
                result = false;
                warningText = "You can't place this object close to the terrain edge";
            }
        }

		if (preview.GetComponent<PointPlacementDetection>() != null)	//Terrain Point Tests
		{
			PointPlacementDetection pd = preview.GetComponent<PointPlacementDetection>();
			// Resets result, then applies the same 1.1-unit ground probe per height point as
			// castle parts.
			result = true;
			for (int h = 0; h < pd.placementHeightPoints.Length; h++)
				if (!Physics.Raycast(pd.placementHeightPoints[h].transform.TransformPoint(Mathp.zeroVector) + Vector3.up, Vector3.down, 1.1f, (int)targetMask))
				{
					result = false;
					warningText = "The ground is not flat enough!";
					break;
				}
		}

		// Runs after all position and rotation changes, so the overlap test sees the final pose.
		if (doOverlapCheck)
		{
			//overlap check of object
			if (!OverlapCheck(preview.transform))
			{
				warningText = "Units are not allowed to overlap other units and objects";
				result = false;
			}
		}

		if (avc != null)
        {
            // Air vehicles are kept at their own default height. A marker shows the ground point 5
            // units above the hit.
            preview.transform.position = new Vector3(preview.transform.position.x,
                avc.OriginalDefaultHeight, preview.transform.position.z);
            if (!airVehicleMarker.activeInHierarchy)
                airVehicleMarker.SetActive(true);
            airVehicleMarker.transform.position = hit.point + Vector3.up * 5f;
        }
        else if (warPlane != null)
        {
            preview.transform.position = new Vector3(preview.transform.position.x,
	            warPlane.OriginalDefaultHeight, preview.transform.position.z);
            if (!airVehicleMarker.activeInHierarchy)
                airVehicleMarker.SetActive(true);
            airVehicleMarker.transform.position = hit.point + Vector3.up * 5f;
        }
        else
		{
			if (airVehicleMarker.activeInHierarchy)
				airVehicleMarker.SetActive(false);
		}

        return new PlacementTestResult(result, warningText, genericBuildingSystemPlaced, buildingNeighbours, buildingPlacementNode);

	}

    /// <summary>
    /// Commits a preview that passed the test. It enables and notifies the systems matching its
    /// components, parents it to a ship when placed on one, and refreshes spawn areas and
    /// dependencies. Prefab placement calls this once per object, with isLastPreview set only for
    /// the final object. Per-placement refreshes such as trees and powerlines wait for that last
    /// call.
    /// </summary>
    private void PlacePreview(GameObject preview, RaycastHit hit, PlacementTestResult placementTestResult,
	    bool isLastPreview, PreviewData previewData, ReferenceData referenceData, bool isPrefab = false)
    {
	    ColorizePreview(preview, true);

	    // When a set holds several previews, the first one's rotation is carried over to the next
	    // preview.
	    Quaternion lastRotation = preview.transform.rotation;
	    if (previewData.preview != null && previewData.preview.Length > 1 && previewData.preview[0] != null)
		    lastRotation = previewData.preview[0].transform.rotation;

	    if (previewData.id == -1)   //Clear player squad
	    {
		    referenceData.squadUnits.Clear();
		    DrawSquadUnits(referenceData);

            DestroyPlayersInPlanes(null);
	    }

	    var editorUnit = preview.GetComponent<CustomBattleEditorUnit>();
	    if (editorUnit != null)
	    {
		    editorUnit.lastPosition = preview.transform.position;
		    editorUnit.Placed();
	    }

	    if (preview.GetComponent<Tower>() != null)
	    {
		    foreach (Collider c in preview.GetComponent<Tower>().placementColliders)
			    c.enabled = true;    //Reenable placement colliders
	    }

	    if (preview.GetComponent<CastleBuildingPart>() != null)
	    {
		    CastleBuildingPart.BuildUpdate(preview.transform.position);
	    }

	    if (preview.GetComponent<GenericBuildingSystemObject>() != null)
	    {
		    // Relies on the neighbours and node recorded by PreviewPlacementTest while the object
		    // was snapped.
		    GenericBuildingSystem.NeighbourUpdate(placementTestResult.buildingNeighbours[0], placementTestResult.buildingPlacementNode, 
                placementTestResult.buildingNeighbours[1]);
	    }

	    if (preview.GetComponent<ModularBuilding>() != null)
	    {
		    preview.GetComponent<ModularBuilding>().Placed();
            // During prefab placement the modular build update is skipped for each object.
            if (!isPrefab)
            {
                ModularBuildingSystem.BuildUpdate(preview.transform.position);
            }
		}

		if (!isPrefab || isLastPreview)
		{
			if (preview.GetComponent<EnvironmentObstacle>() != null)
			{
				UpdateTrees();
			}
		}

	    if (hit.transform != null && hit.transform.root.tag == "Ship")
	    {
			// Parenting to the ship root makes the placed object move with the ship.
			preview.transform.SetParent(hit.transform.root);
	    }

	    airVehicleMarker.SetActive(false);

	    if (preview.GetComponent<TerrainHole>() != null)
		    preview.SendMessage("OnEditorPlaced");

        if (!isPrefab || isLastPreview)
        {
            //Fix powerlines
            if (preview.tag == "Powerline")
            {
                Powerline.ConnectAllPoints();
            }
        }

	    if (previewData.id == -4 || previewData.id == -5) //Unit or player spawn
		    DrawSpawnAreas();
		
	    FindDependencies(preview);

	    // Special negative ids, or an active tutorial, end the placement instead of creating a new
	    // preview. The 0.25 timer keeps the same click from starting a selection at once.
	    if (previewData.id < 0 || TutorialSystem.Instance != null)
	    {
		    selectionTimer = 0.25f;   //reset selection timer
		    onUnitPlaced?.Invoke();
	    }
	    else if (isLastPreview && !isPrefab)
	    {
		    //generate new preview if needed
		    previewData.variantIndex = -1;
		    // Only the last preview of an ordinary item starts a new preview, with variantIndex
		    // reset to -1 beforehand.
		    LastPreviewPlaced(lastRotation, previewData);
	    }
	}

    private void LastPreviewPlaced(Quaternion lastRotation, PreviewData previewData)
	{
		// Clearing the preview makes PlacementItemClicked build a fresh one for the same item.
		previewData.preview = null;
		PlacementItemClicked(previewData);

        //set rotation from the last preview
		if (previewData.preview != null && !previewData.isEnvironment && previewData.customPrefabData == null)
		{
            for (int i = 0; i < previewData.preview.Length; i++)
            {
                if (previewData.preview[i] != null)
                {
                    // Every new preview of a non-environment, non-prefab item takes the rotation
                    // the placed preview had.
                    previewData.preview[i].transform.rotation = lastRotation;
                }
            }
		}
		else if (previewData.preview != null && previewData.customPrefabData != null)
		{
            //Prefab places multiple objects, they can't get the same rotation, change it to first objects angle, not fully right,
			//but works fine in most scenarios
			customPrefabRotation = lastRotation.eulerAngles.y;
		}
    }

    /// <summary>
    /// Switches on prefab-editor mode in the editor, the file browser and the workshop panel
    /// together.
    /// </summary>
    public void SetPrefabEditor()
    {
        isPrefabEditor = true;
        fileBrowser.isCustomPrefabEditor = true;
        steamWorkshopPanel.GetComponent<SteamWorkshopPanel>().isPrefabEditor = true;
    }

    /// <summary>
    /// Packages the current objects with their ground-level midpoint.
    /// </summary>
    public static CustomPrefabData GetCurrentPrefabData()
    {
        var objects = GetCurrentObjects().ToArray();
        return new CustomPrefabData(CalcPrefabMidPoint(objects), objects);
    }

    /// <summary>
    /// Averages the object positions and drops the height. For example, (0,2,0) and (10,4,6) give
    /// (5,0,3). An empty array divides zero by zero, so x and z become NaN.
    /// </summary>
    public static Vector3 CalcPrefabMidPoint(CustomBattleData.CustomBattleObject[] objects)
    {
        Vector3 midPoint = Vector3.zero;
        int objectCount = objects.Length;

        for (int i = 0; i < objectCount; i++)
        {
            midPoint += objects[i].pos;
        }

        Vector3 prefabMidPoint = midPoint / objectCount;
        prefabMidPoint.y = 0f;

        return prefabMidPoint;
    }

    /// <summary>
    /// Relies on the selection's index order matching the GAMEMODE values.
    /// </summary>
    public GAMEMODE CurrentGameMode => (GAMEMODE) gameModeSelection.Index;

    private int CurrentSeed
    {
	    // Int32.Parse throws when the field holds no valid integer.
	    get => Int32.Parse(seedInputField.text);
	    set
	    {
		    // Stored values are limited to ±100000, so 250000 is written as 100000.
		    value = Mathf.Clamp(value, -100000, 100000);
		    seedInputField.text = value.ToString();
	    }
    }
}
