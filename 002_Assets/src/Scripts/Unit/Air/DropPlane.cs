/*
 * Flies an aircraft that carries units to a drop point and releases them, by parachute from a
 * hatch when isPlane is set, or down ropes otherwise. PrepareDropUnits spawns the cargo and seats
 * it at the local spawn points. EnableForRuntime then sets the flight target and the distance at
 * which dropping starts, and OnUpdate checks the flat distance to the target every frame. Near the
 * point it starts the hatch and drop coroutines, each guarded to run once, and retargets about
 * 2000 units onward; reaching that second point destroys the aircraft. DestroyVehicle removes the
 * ropes and any units still seated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DropPlane : AirVehicle, IDropAirVehicle
{
    [Header("Drop Plane")]
    public bool isPlane = true;
    public float dropRadius;

    [Header("Unit Spawn Points")]
    public Vector3[] localUnitSpawnPoints;
    public Vector3[] localUnitSpawnRotations;

    [Header("Hatch Data")]
    public Transform hatch;
    public Vector3 defaultHatchRotation;
    public Vector3 targetHatchRotation;
    public float hatchSpeed;

    /// <summary>
    /// Full width of the hatch opening; plane drops scatter units up to half of this to either side
    /// of the hatch centre.
    /// </summary>
    public float hatchWidth;
    public Vector3 unitDropRotation;

    [Header("Spawn Data")]
    public GameObject parachutePrefab;
    /// <summary>
    /// Used only when isPlane is false; units are handed to the ropes in round robin order.
    /// </summary>
    public HelicopterRope[] ropes;

    /// <summary>
    /// Flat distance from the target at which dropping begins; EnableForRuntime sets it and
    /// OnUpdate reads it every frame.
    /// </summary>
    private float dropStartDistance;

    private DropPlaneController dpc;

    private List<Unit> unitsInPlane = new List<Unit>();
    private List<GameObject> unitsInPlaneAsGO = new List<GameObject>();

    /// <summary>
    /// The helicopter's reference point for the distance check in OnUpdate: first the drop position
    /// at ground level, later the exit point about 2000 units beyond it.
    /// </summary>
    private Vector3 originalTargetPos;

    /// <summary>
    /// Set after the first arrival, so that the next arrival, at the retargeted point, destroys the
    /// aircraft.
    /// </summary>
    private bool destroyOnNextLimit = false;

    private EquipmentPanel.EquipmentPanelData currentPlayerEquipmentData;

    /// <summary>
    /// One-shot guards: OnUpdate calls OpenHatch and DropAllUnits every frame while in range, but
    /// each coroutine starts only once.
    /// </summary>
    private bool hatchOpened = false;
    private bool droppedAllUnits = false;

    public CustomBattleData.CustomBattleObject.DropPlaneData dropData;



    /// <summary>
    /// There is one seat per spawn point, so capacity equals localUnitSpawnPoints.Length.
    /// </summary>
    public int UnitTransportSpace
    {
        get
        {
            return localUnitSpawnPoints.Length;
        }
    }

    int IDropAirVehicle.UnitTransportSpace
    {
        get
        {
            return UnitTransportSpace;
        }
    }

    Unit.UnitType IDropAirVehicle.CurrentUnitType
    {
        get
        {
            // In the editor the unit type is stored on CustomBattleEditorUnit; at runtime it comes
            // from the inherited unit.
            if (GameManager.IsCustomBattleEditor)
                return gameObject.GetComponent<CustomBattleEditorUnit>().unitType;
            else
                return unit.unitType;
        }
    }

    CustomBattleEditorUnit IDropAirVehicle.CurrentCustomBattleEditorUnit
    {
        get
        {
            return gameObject.GetComponent<CustomBattleEditorUnit>();
        }
    }

    /// <summary>
    /// Callers set this before EnableForRuntime and PrepareDropUnits; when it is null the first
    /// creates a default and the second loads nothing.
    /// </summary>
    CustomBattleData.CustomBattleObject.DropPlaneData IDropAirVehicle.CurrentDropPlaneData
    {
        set
        {
            this.dropData = value;
        }
    }

    /// <summary>
    /// Must be set before PrepareDropUnits for the player seat to use it; otherwise the player gets
    /// default equipment data.
    /// </summary>
    public EquipmentPanel.EquipmentPanelData CurrentPlayerEquipmentData
    {
        set
        {
            this.currentPlayerEquipmentData = value;
        }
    }

    /// <summary>
    /// Caches the controller so that EnableForRuntime can read its speed; EnableForRuntime fetches
    /// it again if it is still null.
    /// </summary>
    protected override void OnAwake()
    {
        dpc = gameObject.GetComponent<DropPlaneController>();
    }

    protected override void OnStart()
    {

    }

    protected override void OnUpdate()
    {
        float d = isPlane ? Mathp.FlatDistance(transform.position, airVehicleController.Target) : Mathp.FlatDistance(transform.position, originalTargetPos);
        // The hatch starts opening 20 units before drop range, for example at 50 when
        // dropStartDistance is 30.
        if (d < dropStartDistance + 20)
        {
            OpenHatch();
        }

        if (d < dropStartDistance)
        {
            // This is true only after an earlier arrival, so here the exit point has been reached.
            if (destroyOnNextLimit)
            {
                Destroy(gameObject);
            }

            DropAllUnits();

            // Retargeting about 2000 units away moves d out of range, so this block runs again
            // only on reaching that exit point.
            if(isPlane)
            {
                airVehicleController.Target = transform.position + transform.forward * 2000f;
            }
            else
            {
                // The helicopter's controller target stays on the drop point; only
                // originalTargetPos moves to the exit point, and DropAllUnitsSlow assigns it once
                // the ropes are empty.
                Vector3 targetDirection = new Vector3(dropData.dropPosition.x, transform.position.y, dropData.dropPosition.z) - transform.position;
                targetDirection.Normalize();

                originalTargetPos = transform.position + targetDirection * 2000f;
                originalTargetPos.y = 0;
            }
            
            // Through SuperInvoke with a delay of 7.5, this removes the unit of each inherited
            // places entry from UnitManagerV2.
            this.SuperInvoke(() =>
            {
                for (int i = 0; i < places.Length; i++)
                {
                    UnitManagerV2.Instance.RemoveUnit(places[i].unit);
                }
            }, 7.5f);
            
            destroyOnNextLimit = true;
        }
    }

    public void PrepareDropUnits()
    {
        if(dropData == null || dropData.dropPlaneUnitData == null)
        {
            return;
        }

        Collider[] planeColliders = gameObject.GetComponentsInChildren<Collider>();

        int spawnCounter = 0;
        // Each entry adds amount units, and spawnCounter fills the seats one after another; for
        // example, amounts 2 and 3 fill seats 0 to 4.
        for (int i = 0; i < dropData.dropPlaneUnitData.Count; i++)
        {
            for (int n = 0; n < dropData.dropPlaneUnitData[i].amount; n++)
            {
                GameObject unitObject;
                // Id -1 marks the player, who is built from the supplied equipment data, or from a
                // default one when none was set.
                if(dropData.dropPlaneUnitData[i].id == -1)
                {
                    unitObject = Armorizer.CreatePlayer(
                        unit.unitType,
                        currentPlayerEquipmentData != null? currentPlayerEquipmentData : new EquipmentPanel.EquipmentPanelData()
                        );
                } 
                else
                {
                    unitObject = GameManager.unitDatabase.GetPrefabInstance(
                        dropData.dropPlaneUnitData[i].id,
                        unit.unitType,
                        dropData.dropPlaneUnitData[i].customData
                        );

                    UnitArmorizer.ArmorizeUnit(unitObject);
                }

                // AI units ride flagged as in a vehicle and turn passive after a delay of 3.
                // Zombies keep their animator pose, while other AI units and non-AI units are set
                // to sit.
                AI ai = unitObject.GetComponent<AI>();
                if(ai != null)
                {
                    ai.isInVehicle = true;
                    this.SuperInvoke(() => ai.passiveMode = true, 3);

                    if(ai.GetType() != typeof(Zombie_AI))
                    {
                        unitObject.GetComponent<Animator>().SetBool("IsSitting", true);
                    }
                }
                else
                {
                    unitObject.GetComponent<Animator>().SetBool("IsSitting", true);
                }

                unitObject.transform.SetParent(gameObject.transform);
                unitObject.transform.localPosition = localUnitSpawnPoints[spawnCounter];
                unitObject.transform.localRotation = Quaternion.Euler(localUnitSpawnRotations[spawnCounter]);

                unitsInPlane.Add(unitObject.GetComponent<Unit>());
                unitsInPlaneAsGO.Add(unitObject);

                // Every plane collider ignores every unit collider, so seated units do not collide
                // with the hull; this makes one call per pair of colliders.
                Collider[] unitColliders = unitObject.GetComponentsInChildren<Collider>();
                for (int j = 0; j < planeColliders.Length; j++)
                {
                    for (int k = 0; k < unitColliders.Length; k++)
                    {
                        Physics.IgnoreCollision(planeColliders[j], unitColliders[k], true);
                    }
                }

                AIWeaponSlot weaponSlot = unitObject.AddComponent<AIWeaponSlot>();
                CharacterBodyParts bodyParts = unitObject.GetComponentInChildren<CharacterBodyParts>();
                // The weapon slot is added to every unit, but it is initialised only when the unit
                // has CharacterBodyParts.
                if (bodyParts != null)
                {
                    weaponSlot.Init(bodyParts.middleBone, bodyParts.GetComponentInChildren<Weapon>());
                }

                spawnCounter++;
            }
        }
    }

    private void OpenHatch()
    {
        if (hatchOpened)
        {
            return;
        }

        hatchOpened = true;
        StartCoroutine(OpenHatchSlow());
    }

    private void DropAllUnits()
    {
        if (droppedAllUnits)
        {
            return;
        }

        droppedAllUnits = true;
        StartCoroutine(DropAllUnitsSlow());
    }

    private System.Collections.IEnumerator OpenHatchSlow()
    {
        // t grows by deltaTime times hatchSpeed, so the swing takes about 1/hatchSpeed seconds,
        // for example 2 s at a speed of 0.5.
        Quaternion defaultRot = Quaternion.Euler(defaultHatchRotation);
        Quaternion targetRot = Quaternion.Euler(targetHatchRotation);
        float t = 0;

        while (t < 1)
        {
            hatch.localRotation = Quaternion.Slerp(defaultRot, targetRot, t);
            t += Time.deltaTime * hatchSpeed;
            yield return 0;
        }
    }

    /// <summary>
    /// Releases the seated units one at a time, spaced GetDropOffset seconds apart; helicopters
    /// first lower and size their ropes.
    /// </summary>
    private System.Collections.IEnumerator DropAllUnitsSlow()
    {
        //Wait for expanding ropes
        yield return null;

        if (!isPlane)
        {
            // Helicopters wait 4 seconds, then size each rope to the ground below it.
            yield return new WaitForSeconds(4);

            for (int i = 0; i < ropes.Length; i++)
            {
                float terrainHeight = 0f;
                RaycastHit[] hits = Physics.RaycastAll(ropes[i].transform.position, Vector3.down, Mathf.Infinity);
                // Hits are sorted highest first. The top hit is the fallback ground height, but
                // the highest hit that maps to a unit movement node takes precedence.
                hits = hits.OrderByDescending(n => n.point.y).ToArray();

                if (hits.Length > 0)
                {
                    terrainHeight = hits[0].point.y;
                }

                LandMovementSystemData movementData = LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit);
                LandMovementSystemNode node = null;

                for (int j = 0; j < hits.Length; j++)
                {
                    if ((node = movementData.GetNodeFromWorldPosApprox(hits[j].point)) != null)
                    {
                        terrainHeight = hits[j].point.y;
                        break;
                    }
                }

                // The rope length is the height from the rope down to that ground; with no node
                // found, the target passed is Vector3.zero.
                ropes[i].Init(ropes[i].transform.position.y - terrainHeight, node != null ? node.worldPos : Vector3.zero);
            }

            //Wait for ropes
            while (!ropes.All(n => n.IsExpanded))
            {
                yield return null;
            }
        }

        int index = 0;
        float t = 0;
        int ropeIndex = 0;

        float dropOffset = GetDropOffset();

        // t collects deltaTime until it reaches dropOffset, then one unit is released and t
        // resets. A null (destroyed) unit is skipped without resetting t.
        while(index < unitsInPlane.Count)
        {
            if (t < dropOffset)
            {
                t += Time.deltaTime;
                yield return null;
            }
            else
            {
                if (unitsInPlane[index] == null)
                {
                    index++;
                    yield return null;
                    continue;
                }
                    
                t = 0f;
                unitsInPlane[index].transform.SetParent(null);

                if (isPlane)
                {
                    // The unit is placed along the hatch's right axis within ±hatchWidth/2, so a
                    // width of 4 gives up to 2 units to either side.
                    unitsInPlane[index].transform.position = hatch.transform.position + (hatch.transform.right * UnityEngine.Random.Range(-1f, 1f) * (hatchWidth * 0.5f));
                    unitsInPlane[index].transform.LookAt(transform.position + transform.forward);
                    unitsInPlane[index].transform.Rotate(unitDropRotation);

                    GameObject parachute = Instantiate(parachutePrefab);
                    parachute.transform.SetParent(unitsInPlane[index].transform);


                    // AI units get the AI parachute setup and other units the player setup. Both
                    // receive the plane's last velocity, a sideways spread of up to 1.5 hatch
                    // widths, and the drop target location.
                    if (unitsInPlane[index].GetComponent<AI>() != null)
                    {
                        parachute.GetComponent<Parachute>()
                            .SetToAI(unitsInPlane[index].GetComponent<AI>(), airVehicleController.LastVelocity
                              , hatch.transform.right * UnityEngine.Random.Range(-1f, 1f) * hatchWidth * 1.5f, dropData.dropTargetLocation);
                    }
                    else
                    {
                        parachute.GetComponent<Parachute>()
                            .SetToPlayer(unitsInPlane[index].gameObject, airVehicleController.LastVelocity
                            , hatch.transform.right * UnityEngine.Random.Range(-1f, 1f) * hatchWidth * 1.5f, dropData.dropTargetLocation);
                    }
                }
                else
                {
                    // The unit is first placed behind the rope only so that LookAt faces it along
                    // the flight direction; it is then lowered 3 units onto the rope.
                    unitsInPlane[index].transform.position = ropes[ropeIndex].transform.position - transform.forward * 0.5f;
                    unitsInPlane[index].transform.LookAt(transform.position + transform.forward);

                    unitsInPlane[index].transform.position = ropes[ropeIndex].transform.position
                        + Vector3.down * 3 - transform.forward * 0.5f;
                    ropes[ropeIndex].AddUnit(unitsInPlane[index]);

                    // Ropes are used in round robin order, so 5 units on 2 ropes go to ropes 0, 1,
                    // 0, 1, 0.
                    ropeIndex++;
                    if (ropeIndex >= ropes.Length)
                    {
                        ropeIndex = 0;
                    }
                }

                index++;
                yield return null;
            }
        }

        // Helicopters wait until every rope is empty, remove the ropes, and only then head for the
        // exit point set in OnUpdate.
        if(!isPlane)
        {
            if(ropes != null)
            {
                while(!ropes.All(n => n.UnitAmount == 0))
                {
                    yield return null;
                }

                for (int i = 0; i < ropes.Length; i++)
                {
                    Destroy(ropes[i].gameObject);
                }
            }

            airVehicleController.Target = originalTargetPos;
        }



        yield return null;
        yield break;
    }

    /// <summary>
    /// Returns the seconds between drops. Helicopters always get 1.0. Planes get 0.2 scaled by
    /// dropSpeed: 0 gives 0.2, 1 gives 0.15, 2 gives 0.1, and any other value keeps 0.2 and logs a
    /// message.
    /// </summary>
    private float GetDropOffset()
    {
        float multiplier = 0.2f;
        if(!isPlane)
        {
            multiplier *= 5;
            return multiplier;
        }

        if(dropData == null)
        {
            return multiplier;
        }

        switch (dropData.dropSpeed)
        {
            case 1:
                multiplier *= 0.75f;
                break;
            case 2:
                multiplier *= 0.5f;
                break;
            case 0:
                break;
            default:
                print("Switch label missing!");
                break;
        }

        return multiplier;
    }

    public void EnableForRuntime()
    {
        try
        {
            if (dropData == null)
            {
                dropData = new CustomBattleData.CustomBattleObject.DropPlaneData();
            }

            // Helicopter drop points are clamped to at least 50 inside the x/z range, from 0 up to
            // the terrain renderer's bounds max; with max.x 500, x=480 becomes 450 and x=20
            // becomes 50.
            if (!isPlane)
            {
                Bounds mapBounds = CustomTerrain.Instance.GetComponent<MeshRenderer>().bounds;

                if (dropData.dropPosition.x < 50)
                {
                    dropData.dropPosition = new SerializableVector3(50, dropData.dropPosition.y, dropData.dropPosition.z);
                }

                if (dropData.dropPosition.z < 50)
                {
                    dropData.dropPosition = new SerializableVector3(dropData.dropPosition.x, dropData.dropPosition.y, 50);
                }

                if (dropData.dropPosition.x > mapBounds.max.x - 50)
                {
                    dropData.dropPosition = new SerializableVector3(mapBounds.max.x - 50, dropData.dropPosition.y, dropData.dropPosition.z);
                }

                if (dropData.dropPosition.z > mapBounds.max.z - 50)
                {
                    dropData.dropPosition = new SerializableVector3(dropData.dropPosition.x, dropData.dropPosition.y, mapBounds.max.z - 50);
                }
            }

            float dropOffset = GetDropOffset();
            if (dpc == null)
            {
                dpc = gameObject.GetComponent<DropPlaneController>();
            }

            // For planes the start distance is half the distance flown while all units drop, at
            // least 15; for example 0.2 s × 10 units × speed 30 = 60 gives 30, which centres the
            // drop on the target. Helicopters use a fixed 10.
            float dropTotalTime = dropOffset * unitsInPlane.Count * (isPlane ? dpc.speed : 0);
            dropStartDistance = dropTotalTime / 2;

            if (!isPlane)
            {
                dropStartDistance = 10;
            }
            else
            {
                if (dropStartDistance < 15)
                {
                    dropStartDistance = 15;
                }
            }

            // Helicopters aim 20 units past the drop point at ground height, while
            // originalTargetPos is pulled back to the point itself, so the distance check still
            // measures to the drop position.
            float addDistance = isPlane ? 0 : 20;
            Vector3 direction = (Vector3)(dropData.dropPosition - (SerializableVector3)transform.position);
            direction.Normalize();
            direction.y = 0;

            if (airVehicleController == null)
            {
                airVehicleController = gameObject.GetComponent<IAirVehicleController>();
            }

            airVehicleController.Target = new Vector3(dropData.dropPosition.x, isPlane ? transform.position.y : 0, dropData.dropPosition.z) + direction * addDistance;
            originalTargetPos = airVehicleController.Target;

            if (!isPlane)
            {
                originalTargetPos -= direction * addDistance;
            }
        }
        catch (Exception e)
        {
            // Any failure during setup is logged and swallowed, so fields assigned after the
            // failing step keep their earlier values.
            print("The following exception was catched:");
            print(e.Message + "\n" + e.StackTrace);
        }
    }

    protected override void DestroyVehicle()
    {
        if (ropes != null)
        {
            for (int i = ropes.Length - 1; i >= 0; i--)
            {
                if (ropes[i] != null)
                {
                    Destroy(ropes[i].gameObject);
                }
            }
        }


        // unitsInPlane and unitsInPlaneAsGO are filled together, so their indices match. Only
        // units still parented under this aircraft, that is, not yet dropped, are destroyed with
        // it.
        for (int i = unitsInPlane.Count - 1; i >= 0; i--)
        {
            if(unitsInPlaneAsGO[i] != null && unitsInPlaneAsGO[i].transform.root == transform)
            {
                Destroy(unitsInPlaneAsGO[i]);
            }   
        }

        base.DestroyVehicle();
    }
}
