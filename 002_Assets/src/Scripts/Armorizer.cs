/*
 * Builds a fully equipped character from a Unit.UnitType and a saved equipment selection, and
 * returns the object the caller should use. CreatePlayer spawns the character prefab and colours
 * it by team. It then resolves each weapon, shield, support, armor and clothing id through
 * GameManager.equipmentDatabase, and instantiates and attaches only the entries that resolve to a
 * prefab. Backpack slots, a horse or elephant, a siege weapon and finally a ground vehicle,
 * helicopter or war plane are added on top, each placed relative to the character. GameManager
 * flags choose between editor and runtime behaviour, and in the custom battle editor a vehicle
 * instance replaces the character as the returned object.
 */
using UnityEngine;
using AncientWarfare3;
using UnityEngine.EventSystems;
using AncientWarfare3.AW3Aero;

public static class Armorizer
{   
    /// <summary>
    /// Steps run in a fixed order: body and team material, then weapons and shield, then armor and
    /// clothing, then backpack contents, then mounts and vehicles. The Backpack used in the carry
    /// step is searched among the character's children only after CreateClothing has run.
    /// </summary>
    public static GameObject CreatePlayer(Unit.UnitType type, EquipmentPanel.EquipmentPanelData data) {

        // Create prefab
        GameObject player = Object.Instantiate(Resources.Load("Character/CharacterPrefab", typeof(GameObject))) as GameObject;
        // Every team spawns the same prefab, so the team exists only in this field on the Unit and
        // in the materials chosen below.
        player.GetComponent<Unit>().unitType = type;

        #region Team Material
        // Team material
        var mrs = player.GetComponentsInChildren(typeof(SkinnedMeshRenderer));
        // Blue gets the blue material and every other unit type gets the red one. Assigning
        // sharedMaterial swaps the renderer's material reference instead of creating a
        // per-renderer copy.
        foreach(SkinnedMeshRenderer mr in mrs) {
            if(type == Unit.UnitType.Blue) {
                mr.sharedMaterial = GameManager.BlueUnitMaterial;
            }
            else {
                mr.sharedMaterial = GameManager.RedUnitMaterial;
            }
        }

        // Only the custom battle editor switches the character to its combined renderer; the null
        // check leaves prefabs without CharacterBodyParts untouched.
        if (GameManager.IsCustomBattleEditor) {
            CharacterBodyParts parts = player.GetComponent<CharacterBodyParts>();
            if (parts != null) {
                parts.UseCombinedRenderer();
            }
        }
        #endregion

        CharacterHelpComponent helper = player.GetComponent<CharacterHelpComponent>();
        // Both helpers copy isPlayer from the freshly spawned Unit, so they take whatever value
        // the prefab carries. UpdateUnitType is called only after isPlayer is set on the health
        // component.
        helper.isPlayer = player.GetComponent<Unit>().isPlayer;
        HealthComponent healthC = player.GetComponent<HealthComponent>();
        healthC.isPlayer = player.GetComponent<Unit>().isPlayer;
        healthC.UpdateUnitType();

        CharacterArmorBones bones = player.GetComponent<CharacterArmorBones>();
        AnimationHelper aniHelp = player.GetComponent<AnimationHelper>();
        PlayerHelpComponent phelper = player.GetComponent<PlayerHelpComponent>();
        CharacterAnimationHelper cHelper = player.GetComponent<CharacterAnimationHelper>();

        #region Shooty Shiny Weapons
        // Each id is looked up independently, and a null prefab result skips the matching step
        // below.
        GameObject PrimaryWeapon = GameManager.equipmentDatabase.GetPrefab(data.primaryWeaponId);
        GameObject SecondaryWeapon = GameManager.equipmentDatabase.GetPrefab(data.secondaryWeaponId);
        GameObject TertiaryWeapon = GameManager.equipmentDatabase.GetPrefab(data.tertiaryWeaponId);
        GameObject QuaternaryWeapon = GameManager.equipmentDatabase.GetPrefab(data.quaternaryWeaponId);

        GameObject Shield = GameManager.equipmentDatabase.GetPrefab(data.shieldId);
        GameObject SupportEquipment = GameManager.equipmentDatabase.GetPrefab(data.supportId);
        // Declared outside the shield block so that the backpack step can reach the same shield
        // instance later.
        Shield shield = null;

        #region Weapon
        if (PrimaryWeapon != null)
        {
            GameObject w = Object.Instantiate(PrimaryWeapon);
            // Only ModernWeapon instances take attachment data. The six saved attachment items are
            // copied onto the new instance before it is handed to the character.
            if (w.GetComponent<ModernWeapon>() != null)
            {
                w.GetComponent<ModernWeapon>().attachmentStartData = new ModernWeapon.AttachmentStartData(data.primaryAttachmentData.item1, data.primaryAttachmentData.item2, data.primaryAttachmentData.item3, data.primaryAttachmentData.item4, data.primaryAttachmentData.item5, data.primaryAttachmentData.item6);
            }
            // The primary weapon goes through PickUpWeapon. The secondary weapon below is instead
            // parented to a rest transform by hand.
            cHelper.PickUpWeapon(w.GetComponent<Weapon>());
        }

        #region Shield
        if (Shield != null)
        {
            GameObject s = Object.Instantiate(Shield);
            // The faction is set on the shield instance before the pickup call.
            s.GetComponent<Shield>().SetFaction(type);
            shield = s.GetComponent<Shield>();
            cHelper.PickupShield(shield);
        }
        #endregion
        
        #region Secondary/Backup Weapon
        // Secondary weapon and support equipment both rely on the rest transforms of
        // PlayerHelpComponent. A character without that component gets neither, even when ids were
        // chosen.
        if (phelper != null)
        {
            if (SecondaryWeapon != null)
            {
                GameObject w = Object.Instantiate(SecondaryWeapon);
                if (w.GetComponent<ModernWeapon>() != null)
                {
                    w.GetComponent<ModernWeapon>().attachmentStartData = new ModernWeapon.AttachmentStartData(data.secondaryAttachmentData.item1, data.secondaryAttachmentData.item2, data.secondaryAttachmentData.item3, data.secondaryAttachmentData.item4, data.secondaryAttachmentData.item5, data.secondaryAttachmentData.item6);
                }
                
                // restAtPrimary is read from the prefab's Weapon and picks the rest slot.
                // dontAutoSetPosition is raised so that the hand-set restPosition and restRotation
                // (Euler degrees) stay as the weapon's local pose.
                w.transform.SetParent(SecondaryWeapon.GetComponent<Weapon>().restAtPrimary ? phelper.primaryWeaponRestTransform : phelper.secondaryWeaponRestTransform);
                w.GetComponent<Weapon>().dontAutoSetPosition = true;
                w.transform.localPosition = w.GetComponent<Weapon>().restPosition;
                w.transform.localRotation = Quaternion.Euler(w.GetComponent<Weapon>().restRotation);

                // The weapon is recorded as the tracker's secondaryWeapon. PrepareBackupWeapon
                // then switches off a lightsaber while it rests.
                player.GetComponent<CharacterWeaponTracker>().secondaryWeapon = w.GetComponent<Weapon>();
                PrepareBackupWeapon(w);
            }
            if (SupportEquipment != null)
            {
                GameObject support = Object.Instantiate(SupportEquipment);
                // Support equipment is parented to its rest transform first and is then passed to
                // PickupSupport.
                support.transform.SetParent(phelper.supportRestTransform);
                cHelper.PickupSupport(support.GetComponent<SupportEquipment>());
            }
        }
        #endregion
        #endregion
        #endregion

        #region Clothing + Armor
        EquipmentDatabase.ED_Object helmet = GameManager.equipmentDatabase.GetEquipment(data.helmetId);
        EquipmentDatabase.ED_Object chestPlate = GameManager.equipmentDatabase.GetEquipment(data.chestPlateId);
        EquipmentDatabase.ED_Object armPlate = GameManager.equipmentDatabase.GetEquipment(data.armPlateId);
        EquipmentDatabase.ED_Object lowerArmPlate = GameManager.equipmentDatabase.GetEquipment(data.lowerArmPlateId);
        EquipmentDatabase.ED_Object legPlate = GameManager.equipmentDatabase.GetEquipment(data.legPlateId);
        EquipmentDatabase.ED_Object lowerLegPlate = GameManager.equipmentDatabase.GetEquipment(data.lowerLegPlateId);

        #region Armor
        // Each armor piece needs both a database entry and a prefab on that entry, and each is
        // built with its own saved colour set.
        if (helmet != null && helmet.prefab != null)
        {
            UnitArmorizer.CreateHelmet(player, helmet, data.helmetColors);
        }
        if (chestPlate != null && chestPlate.prefab != null)
        {
            UnitArmorizer.CreateChestPlate(player, chestPlate, data.chestPlateColors);
        }
        if (armPlate != null && armPlate.prefab != null)
        {
            UnitArmorizer.CreateArmPlates(player, armPlate, data.armPlateColors);
        }
        if (lowerArmPlate != null && lowerArmPlate.prefab != null)
        {
            UnitArmorizer.CreateLowerArmPlates(player, lowerArmPlate, data.lowerArmPlateColors);
        }
        if (legPlate != null && legPlate.prefab != null)
        {
            UnitArmorizer.CreateLegPlates(player, legPlate, data.legPlateColors);
        }
        if (lowerLegPlate != null && lowerLegPlate.prefab != null)
        {
            UnitArmorizer.CreateLowerLegPlates(player, lowerLegPlate, data.lowerLegPlateColors);
        }
        #endregion

        // Clothing ids are passed on unchecked. The five ids and the five colour sets follow the
        // same order: body, legs, feet, gloves, backpack.
        UnitArmorizer.CreateClothing(player, data.bodyClothingId, data.legClothingId, data.feetClothingId, data.gloveClothingId, data.backpackClothingId, 
            data.bodyClothingColors, data.legClothingColors, data.feetClothingColors, data.gloveClothingColors, data.backpackClothingColors);
       
        UnitArmorizer.CreateFaceEquipment(player, data.faceEquipments);

        // Perks are applied only after every armor, clothing and face item above has been created.
        UnitArmorizer.ApplyArmorPerks(player);

        #endregion
        #region Carry Stuff

        // The carry step runs only for a positive backpack clothing id, and only if clothing
        // creation left a Backpack component somewhere under the character.
        if (data.backpackClothingId > 0) { // capacity modifier
            Backpack backpack = player.GetComponentInChildren<Backpack>();
            if (backpack != null) {
                player.GetComponent<CharacterWeaponTracker>().backpack = backpack;
                // Slot 0 takes the tertiary weapon and slot 1 takes the quaternary weapon. Each is
                // placed only when the backpack has that many slots, so a one-slot backpack leaves
                // the quaternary weapon out.
                if (TertiaryWeapon != null && backpack.weaponSlots.Length > 0) {
                    GameObject w = Object.Instantiate(TertiaryWeapon);
                    if (w.GetComponent<ModernWeapon>() != null) {
                        w.GetComponent<ModernWeapon>().attachmentStartData = new ModernWeapon.AttachmentStartData(data.tertiaryAttachmentData.item1, data.tertiaryAttachmentData.item2, data.tertiaryAttachmentData.item3, data.tertiaryAttachmentData.item4, data.tertiaryAttachmentData.item5, data.tertiaryAttachmentData.item6);
                    }
                    backpack.SetWeaponTo(w.GetComponent<Weapon>(), 0);
                    player.GetComponent<CharacterWeaponTracker>().tertiaryWeapon = w.GetComponent<Weapon>();
                    PrepareBackupWeapon(w);
                }
                if(QuaternaryWeapon != null && backpack.weaponSlots.Length > 1) {
                    GameObject w = Object.Instantiate(QuaternaryWeapon);
                    if (w.GetComponent<ModernWeapon>() != null) {
                        w.GetComponent<ModernWeapon>().attachmentStartData = new ModernWeapon.AttachmentStartData(data.quaternaryAttachmentData.item1, data.quaternaryAttachmentData.item2, data.quaternaryAttachmentData.item3, data.quaternaryAttachmentData.item4, data.quaternaryAttachmentData.item5, data.quaternaryAttachmentData.item6);
                    }
                    backpack.SetWeaponTo(w.GetComponent<Weapon>(), 1);
                    player.GetComponent<CharacterWeaponTracker>().quaternaryWeapon = w.GetComponent<Weapon>();
                    PrepareBackupWeapon(w);
                }

                if (shield != null) {
                    cHelper.PickupShield(shield);
                }

                // Ammo capacity is adjusted from the backpack after its weapon slots are filled.
                player.GetComponent<CharacterWeaponTracker>().ModifyAmmoCapacity(backpack);

                
            }
        }
        #endregion

        #region Vehicles
        GameObject rideable = null;
        // If both flags are set, the horse wins over the elephant, so at most one rideable is
        // created.
        if(data.horse) {
            rideable = Object.Instantiate(GameManager.HorsePrefab);
        }
        else if(data.elephant) {
            rideable = Object.Instantiate(GameManager.ElephantPrefab);
        }

        if (rideable != null) {
            rideable.transform.position = player.transform.position;
            rideable.GetComponent<Animal>().SetRider(player.GetComponent<Unit>());
            // Only the yaw is copied from the player; pitch and roll keep the prefab's values.
            // This runs before the offset step because the rider point moves when the animal
            // turns.
            rideable.transform.rotation = Quaternion.Euler(rideable.transform.eulerAngles.x, player.transform.rotation.eulerAngles.y, rideable.transform.eulerAngles.z);
            // The animal's origin already sits on the player, so shifting it by the gap between
            // that origin and the world point of riderPos brings riderPos onto the player's
            // position.
            rideable.transform.position = player.transform.position + (rideable.transform.position - rideable.GetComponent<Animal>().riderPos.TransformPoint(Mathp.zeroVector));

            // Parenting to the player means that moving the returned object also moves the mount.
            rideable.transform.SetParent(player.transform);
        }

        // A nonzero siege id is resolved through EquipmentPanel. The siege weapon is aligned like
        // the mount, with unitSpawnPos as the point that must land on the player.
        if(data.siegeWeapon != 0) {
            GameObject siegePrefab = EquipmentPanel.GetSiegeWeapon(data.siegeWeapon);
            if (siegePrefab != null) {
                GameObject siege = Object.Instantiate(siegePrefab);
                siege.transform.position = player.transform.position;
                siege.GetComponent<SiegeWeapon>().SetControlUnit(player.GetComponent<Unit>());
                siege.transform.rotation = Quaternion.Euler(siege.transform.eulerAngles.x, player.transform.rotation.eulerAngles.y, siege.transform.eulerAngles.z);
                siege.transform.position = player.transform.position + (siege.transform.position - siege.GetComponent<SiegeWeapon>().unitSpawnPos.TransformPoint(Mathp.zeroVector));

                siege.transform.SetParent(player.transform);
            }
        }

        // GetPrefabInstance returns an already spawned object for this team. The Vehicle,
        // Helicopter and WarPlane checks run in that order, and only the first match is handled.
        if (data.vehicleId > 0) {
            GameObject vehiclePrefab = GameManager.unitDatabase.GetPrefabInstance(data.vehicleId, type);
            if (vehiclePrefab != null) {
                Vehicle vehicle = vehiclePrefab.GetComponent<Vehicle>();
                Helicopter helicopter = vehiclePrefab.GetComponent<Helicopter>();
                WarPlane warplane = vehiclePrefab.GetComponent<WarPlane>();
                if (vehicle != null) {
                    // For a ground vehicle, the AI behaviour is set to Guard and the player is
                    // parented under the vehicle before being seated.
                    vehicle.behaviour = AI.UnitBehaviour.Guard;
                    player.transform.SetParent(vehiclePrefab.transform);
                    if (vehicle.needDriver) {
                        // With a driver seat, the player moves to the seat's spawn point and takes
                        // the seat rotation combined with additionalRotation. Rotate then applies
                        // additionalRotation once more in local space.
                        player.transform.position = vehicle.places[vehicle.driverPlaceIndex].unitSpawnPos.position;
                        player.transform.rotation = vehicle.places[vehicle.driverPlaceIndex].rotationObject.rotation * Quaternion.Euler(vehicle.places[vehicle.driverPlaceIndex].additionalRotation);
                        player.transform.Rotate(vehicle.places[vehicle.driverPlaceIndex].additionalRotation);
                        // The driver seat is marked not to spawn a unit at start, because the
                        // player fills it.
                        vehicle.places[vehicle.driverPlaceIndex].spawnAtStart = false;
                        // At custom battle runtime the player is bound to the seat, reparented to
                        // its spawn point with zero local offset, and the vehicle is flagged as
                        // player controlled.
                        if (GameManager.IsCustomBattleRuntime) {
                            vehicle.places[vehicle.driverPlaceIndex].SetUnit(player);
                            vehicle.isPlayerControlled = true;
                            player.transform.SetParent(vehicle.places[vehicle.driverPlaceIndex].unitSpawnPos);
                            player.transform.localPosition = Vector3.zero;
                            player.transform.rotation = vehicle.places[vehicle.driverPlaceIndex].rotationObject.rotation * Quaternion.Euler(vehicle.places[vehicle.driverPlaceIndex].additionalRotation);
                        }
                        // Layer 0 plays the sitting-legs state for any vehicle with a driver seat,
                        // in editor and runtime alike.
                        player.GetComponent<Animator>().Play("Legs_SittingTight", 0);
                    }
                    else {
                        // Without a driver seat, the player simply sits at the vehicle's origin.
                        player.transform.localPosition = Mathp.zeroVector;
                    }

                    // In the editor the character loses its movement controller and is hidden when
                    // there is no driver seat. From here on, player refers to the vehicle, which
                    // becomes the returned object.
                    if (GameManager.IsCustomBattleEditor) {
                        Object.Destroy(player.GetComponent<CharacterMovementController>());
                        if (!vehicle.needDriver) {
                            foreach (Renderer r in player.GetComponentsInChildren<Renderer>()) {
                                r.enabled = false;
                            }
                        }
                        player = vehiclePrefab;
                    }
                    else {
                        // Outside the editor, the movement controller is told which vehicle it is
                        // in, and the Vehicle component itself is disabled.
                        player.GetComponent<CharacterMovementController>().CurrentVehicle = vehicle;
                        vehicle.enabled = false;
                    }


                    // Because player may now be the vehicle, this turns off the character's
                    // colliders at runtime but the whole vehicle's colliders in the editor. Wheel
                    // colliders are switched back on afterwards.
                    foreach (Collider c in player.GetComponentsInChildren<Collider>()) {
                        c.enabled = false;
                    }
                    // The lambda captures the player variable, so ForceKill targets whatever
                    // player refers to at the moment the vehicle is destroyed.
                    vehicle.onVehicleDestroyed.AddListener(() => {
                        player.GetComponent<HealthComponent>().ForceKill();
                    });
                    foreach (WheelCollider c in vehicle.GetComponentsInChildren<WheelCollider>()) {
                        c.enabled = true;
                    }
                    
                    vehicle.isPlayerControlled = true;
                }
                else if (helicopter != null) {
                    // Start and SpawnUnits are called here directly because the seat loop below
                    // destroys places[i].unit, which must already hold a spawned crew member.
                    helicopter.Start();
                    helicopter.SpawnUnits();
                    player.transform.SetParent(vehiclePrefab.transform);
                    player.transform.localPosition = Mathp.zeroVector;

                    if (GameManager.IsCustomBattleEditor) {
                        Object.Destroy(player.GetComponent<CharacterMovementController>());
                        foreach (Renderer r in player.GetComponentsInChildren<Renderer>()) {
                            r.enabled = false;
                        }
                        player = vehiclePrefab;
                    }
                    else if (GameManager.IsCustomBattleRuntime) {
                        player.GetComponent<CharacterMovementController>().CurrentHelicopter = helicopter;

                        for (int i = 0; i < helicopter.places.Length; i++) {
                            // Only the requiredIndex seat is swapped. Its spawned unit is
                            // destroyed and the player's Unit takes its place, with shields and
                            // weapons hidden, the character controller off and animation layer 13
                            // active.
                            if (i == helicopter.requiredIndex) {
                                Object.Destroy(helicopter.places[i].unit.gameObject);

                                helicopter.places[i].unit = player.GetComponent<Unit>();

                                player.GetComponent<Animator>().Play("Legs_Sitting", 0);
                                player.GetComponent<CharacterAnimationHelper>().ActivateLayer(13);
                                foreach (Shield s in player.GetComponentsInChildren<Shield>()) {
                                    s.gameObject.SetActive(false);
                                }
                                foreach (Weapon w in player.GetComponentsInChildren<Weapon>()) {
                                    w.gameObject.SetActive(false);
                                }
                                player.transform.SetParent(helicopter.places[i].position);
                                player.GetComponent<CharacterController>().enabled = false;

                                // A PlayerHelicopterController is added and stored on the
                                // helicopter before PlayerControlled is called.
                                PlayerHelicopterController phc = helicopter.gameObject.AddComponent<PlayerHelicopterController>();
                                helicopter.phc = phc;
                                helicopter.PlayerControlled(player);
                            }
                        }
                    }

                    // The helicopter keeps its x and z but is lifted to its controller's
                    // defaultHeight, in editor and runtime alike.
                    helicopter.transform.position = new Vector3(helicopter.transform.position.x, helicopter.GetComponent<HelicopterController>().defaultHeight, helicopter.transform.position.z);
                }
                else if (warplane != null) {
                    player.transform.SetParent(vehiclePrefab.transform);
                    player.transform.localPosition = Mathp.zeroVector;

                    if (GameManager.IsCustomBattleEditor) {
                        Object.Destroy(player.GetComponent<CharacterMovementController>());
                        foreach (Renderer r in player.GetComponentsInChildren<Renderer>()) {
                            r.enabled = false;
                        }
                        player = vehiclePrefab;
                    }
                    else if (GameManager.IsCustomBattleRuntime) {
                        player.GetComponent<CharacterMovementController>().CurrentWarPlane = warplane;
                        // The plane is started inside the runtime branch, before its required seat
                        // is swapped for the player in the same way as the helicopter's.
                        warplane.Start();

                        for (int i = 0; i < warplane.places.Length; i++) {
                            if (i == warplane.requiredUnitIndex) {
                                Object.Destroy(warplane.places[i].unit.gameObject);

                                warplane.places[i].unit = player.GetComponent<Unit>();

                                player.GetComponent<Animator>().Play("Legs_Sitting", 0);
                                player.GetComponent<CharacterAnimationHelper>().ActivateLayer(13);
                                foreach (Shield s in player.GetComponentsInChildren<Shield>()) {
                                    s.gameObject.SetActive(false);
                                }
                                foreach (Weapon w in player.GetComponentsInChildren<Weapon>()) {
                                    w.gameObject.SetActive(false);
                                }
                                player.transform.SetParent(warplane.places[i].position);
                                player.GetComponent<CharacterController>().enabled = false;

                                // The AI control component is removed before the player controller
                                // is added and PlayerControlled is called.
                                Object.Destroy(warplane.GetComponent<WarPlaneAIControl>());

                                warplane.gameObject.AddComponent<PlayerWarPlaneController>();
                                warplane.PlayerControlled(player);
                            }
                        }
                    }

                    // Like the helicopter, the plane keeps its x and z and is placed at its
                    // defaultFlyHeight.
                    warplane.transform.position = new Vector3(warplane.transform.position.x, warplane.defaultFlyHeight, warplane.transform.position.z);
                }
            }
        }
        #endregion

        // The caller gets the character, or, in the custom battle editor, the vehicle, helicopter
        // or plane that now parents it.
        return player;
    }

    /// <summary>
    /// Only a Lightsaber is affected; other weapons pass through unchanged. It is called for each
    /// weapon that is stowed on a rest transform or in a backpack slot.
    /// </summary>
    public static void PrepareBackupWeapon(GameObject secondaryWeapon) {
        if (secondaryWeapon.GetComponent<Lightsaber>() != null) {
            secondaryWeapon.GetComponent<Lightsaber>().TurnOff();
        }
    }
}
