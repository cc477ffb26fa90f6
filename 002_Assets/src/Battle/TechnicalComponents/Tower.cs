/*
 * Tower turns a building made of separate parts into something that can be owned, attacked and
 * knocked down, and TowerMeshColliderDestruction kills whatever stays inside its trigger. Start
 * records each part's renderer, rigidbody and collider, optionally combining the parts into single
 * meshes, and it hooks DestroyTower to the HealthComponent's kill event unless destruction is
 * forbidden. During battle setup, PrepareUnitsOnTop marks the units standing on the placement
 * boxes and decides the owner, and GenerateAttackPoints then turns the attack points into
 * targetable units of that owner. DestroyTower later turns the parts into physics bodies, topples
 * the units on top and removes every linked object. DestroyTower relies on the lists Start built,
 * so Start must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(HealthComponent))]
public class Tower : MonoBehaviour
{
    /// <summary>
    /// When true, Start merges the parts through DynamicMeshCombiner. Start also forces this true
    /// whenever combined objects exist, and DestroyTower reads it to decide whether to show each
    /// part's renderer again.
    /// </summary>
    public bool combineObjects = false;
    public bool ignoreTerrainCollider = false;
    public GameObject[] parts; 
    /// <summary>
    /// Index into parts of the one piece that stays in place as a kinematic, unparented body when
    /// the tower falls; -1 matches no index, so every part falls.
    /// </summary>
    public int basePart = -1;
    /// <summary>
    /// Areas checked for units on the tower; PrepareUnitsOnTop and DestroyUnitsOnTop read their
    /// transform, center and size, and Start switches their objects off outside the custom battle
    /// editor.
    /// </summary>
    public Collider[] placementColliders;
    /// <summary>
    /// Read with the same index as placementColliders, so it needs at least as many entries; the
    /// value is added to the attack range of units found on that collider.
    /// </summary>
    public float[] placementCollidersHeight;
    public GameObject[] placementBanners;
    /// <summary>
    /// Per-part lists filled by Start in the same order as parts, so DestroyTower can index them
    /// with the same i it uses for parts.
    /// </summary>
    private List<Renderer> partRenderer = new List<Renderer>();
    private List<Collider> partCollider = new List<Collider>();
    private List<Rigidbody> partRigidbody = new List<Rigidbody>();
    private HealthComponent hc;
    public GameObject[] combinedObjects;
    /// <summary>
    /// Set by DestroyTower so that a second call returns at once.
    /// </summary>
    private bool isDestroyed = false;
    public GameObject[] otherObjectsToDestroy;
    public Component[] otherComponentsToDestroy;
    /// <summary>
    /// Faction decided by PrepareUnitsOnTop; it stays None until then, and GenerateAttackPoints
    /// copies it onto the units it creates.
    /// </summary>
    private Unit.UnitType owner = Unit.UnitType.None;
    public bool deactivatePartColliders = false;

    /// <summary>
    /// Prepare hides these and Start shows them again, so they stay hidden only between those two
    /// calls.
    /// </summary>
    public GameObject[] objectsToStartDeactivated;
    /// <summary>
    /// Hidden by Start after the objects above have been shown again.
    /// </summary>
    public GameObject[] objectsToDeactivateOnStart;

    public Unit.UnitType Owner
    {
        get
        {
            return owner;
        }
    }

    public delegate void TowerDestruction();
    public event TowerDestruction onTowerDestruction;

    public Transform[] attackPoints;
    public GlassWindow[] glassWindows;
    public BoxCollider[] unitDestructionBounds;
    /// <summary>
    /// forceDestruction wins: Start clears forbitDestruction when it is set.
    /// </summary>
    public bool forceDestruction = false;
    public bool forbitDestruction = false;
    [HideInInspector]
    public CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction buildingFaction;

    [SerializeField]
    public bool isClimbable;

    /// <summary>
    /// Hides objectsToStartDeactivated; Start shows them again, so calling this after Start leaves
    /// them hidden for good.
    /// </summary>
    public void Prepare()
    {
        if (objectsToStartDeactivated != null)
        {
            for (int i = 0; i < objectsToStartDeactivated.Length; i++)
            {
                objectsToStartDeactivated[i].SetActive(false);
            }
        }
    }
    void Start()
    {
        hc = this.gameObject.GetComponent<HealthComponent>();
        if (forceDestruction)
        {
            forbitDestruction = false;
        }
        if (hc != null)
        {
            if (!forbitDestruction)
            {
                // The handler stays on the HealthComponent after this component is removed, so it
                // checks Unity's destroyed-object null before calling DestroyTower.
                HealthComponent.Kill d = new HealthComponent.Kill(() => { if (this != null) { DestroyTower(); } });
                hc.onKill += d;
            }
        }
        if (combineObjects)
        {
            combinedObjects = DynamicMeshCombiner.CombineObjects(parts, this.gameObject, false, false, true, false, false, true);
        }

        // With combined objects present, whether just created or assigned beforehand, renderers
        // and rigidbodies are recorded per part. Renderers are switched off only when combining
        // did not run in this call, and colliders are recorded and disabled only with
        // deactivatePartColliders, so partCollider stays empty otherwise.
        if(combinedObjects != null && combinedObjects.Length > 0)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                partRenderer.Add(parts[i].GetComponent<Renderer>());
                if (!combineObjects)
                    partRenderer[partRenderer.Count - 1].enabled = false;

                partRigidbody.Add(parts[i].GetComponent<Rigidbody>());

                if (deactivatePartColliders)
                {
                    partCollider.Add(parts[i].GetComponent<Collider>());
                    if (partCollider[partCollider.Count - 1] != null && partCollider[partCollider.Count - 1].enabled)
                    {
                        partCollider[partCollider.Count - 1].enabled = false;
                    }
                }
            }
            // Marks the tower as combined so DestroyTower shows the part renderers again when the
            // combined meshes are removed.
            combineObjects = true;

            if (GameManager.IsCustomBattleRuntime)
            {
                for (int i = 0; i < combinedObjects.Length; i++)
                {
                    if (combinedObjects[i].GetComponent<MeshRenderer>() != null)
                    {
                        combinedObjectsAreCombined = true;
                    }
                }
            }
        }
        else if(!combineObjects)
        {
            // Without combining, all three lists get one entry per part, which is null where a
            // part lacks that component.
            for (int i = 0; i < parts.Length; i++)
            {
                partRenderer.Add(parts[i].GetComponent<Renderer>());
                partRigidbody.Add(parts[i].GetComponent<Rigidbody>());
                partCollider.Add(parts[i].GetComponent<Collider>());
            }
        }

        if (objectsToStartDeactivated != null)
        {
            for (int i = 0; i < objectsToStartDeactivated.Length; i++)
            {
                objectsToStartDeactivated[i].SetActive(true);
            }
        }
        if(objectsToDeactivateOnStart != null)
        {
            for (int i = 0; i < objectsToDeactivateOnStart.Length; i++)
            {
                objectsToDeactivateOnStart[i].SetActive(false);
            }
        }
        // Set Tower Unbreakable
        if (forbitDestruction && this.gameObject.GetComponent<MeshCollider>() == null)
        {
            for (int i = 0; i < combinedObjects.Length; i++)
            {
                if (combinedObjects[i] != null && combinedObjects[i].GetComponent<MeshCollider>() == null && !combinedObjects[i].name.Contains("LOD") && combinedObjects[i].GetComponent<MeshFilter>() != null)
                    combinedObjects[i].AddComponent<MeshCollider>().sharedMesh = combinedObjects[i].GetComponent<MeshFilter>().sharedMesh;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                Destroy(parts[i]);
            }
        }

        // Outside the custom battle editor the placement objects are switched off; the later
        // overlap queries only read their transform, center and size, so they still work.
        if (!GameManager.IsCustomBattleEditor && placementColliders != null)
        {
            for (int i = 0; i < placementColliders.Length; i++)
            {
                placementColliders[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ownership goes through four steps, and each later step overrides the earlier one: first the
    /// red/blue majority on top, then on a tie the nearest unit, then the building faction setting,
    /// then a Unit on the tower object itself.
    /// </summary>
    public void PrepareUnitsOnTop(Unit[] allUnits)
    {
        Modern_AI charAI = null;
        Unit unit = null;
        Collider[] hit;
        int redUnits = 0;
        int blueUnits = 0;

        for (int i = 0; i < placementColliders.Length; i++)
        {
            // Only BoxColliders are scanned. The query box is centered at the collider's world
            // origin plus its center offset, added without rotation and lifted 0.1 units, with
            // half extents of size times local scale, and it finds only the
            // Character_MovementCollider layer.
            if (placementColliders[i].GetType() == typeof(BoxCollider))
            {
                // Place Units On Top
                hit = Physics.OverlapBox(placementColliders[i].transform.TransformPoint(Vector3.zero) + ((BoxCollider)placementColliders[i]).center + Vector3.up * 0.1f, Vector3.Scale(((BoxCollider)placementColliders[i]).size, placementColliders[i].transform.localScale) * 0.5f, placementColliders[i].transform.rotation, LayerMask.GetMask("Character_MovementCollider"));
                for (int j = 0; j < hit.Length; j++)
                {
                    unit = null;
                    // Anchient AI
                    charAI = hit[j].GetComponent<Modern_AI>();
                    if (charAI != null)
                    {
                        // Example: on a collider with height 8, both attack distances grow by 13,
                        // and the follow distance is then raised so it is never below the new
                        // attack distance.
                        charAI.attackDistance += placementCollidersHeight[i] + 5f;
                        charAI.minAttackDistance += placementCollidersHeight[i] + 5f;
                        if (charAI.followDistance < charAI.attackDistance)
                        {
                            charAI.followDistance = charAI.attackDistance;
                        }

                        charAI.isOnTower = true;
                        if (isClimbable)
                        {
                            charAI.isOnClimbableTower = true;
                        }
                        // unit is kept so that the newer AI check below does not count the same
                        // character twice.
                        unit = charAI.GetComponent<Unit>();
                        if (unit != null)
                        {
                            if (unit.unitType == Unit.UnitType.Red)
                                redUnits++;
                            else if (unit.unitType == Unit.UnitType.Blue)
                                blueUnits++;
                        }

                        charAI = null;
                    }
                    // New AI
                    AI charAI2 = hit[j].GetComponent<AI>();
                    if (charAI2 != null)
                    {
                        charAI2.isOnTower = true;
                        if (isClimbable)
                        {
                            charAI2.isOnClimbableTower = true;
                        }

                        // The unit is counted here only when the Modern_AI branch found no Unit
                        // for this hit.
                        if (unit == null)
                        {
                            unit = charAI2.GetComponent<Unit>();
                            if (unit != null)
                            {
                                if (unit.unitType == Unit.UnitType.Red)
                                    redUnits++;
                                else if (unit.unitType == Unit.UnitType.Blue)
                                    blueUnits++;
                            }
                        }
                    }
                }
            }
        }
        // Set Ownership
        if (redUnits > blueUnits)
        {
            // Example: 3 red and 1 blue unit on top make the owner Red.
            owner = Unit.UnitType.Red;
        }
        else if (blueUnits > redUnits)
        {
            owner = Unit.UnitType.Blue;
        }
        else
        {
            // On a tie, including no units at all, the closest unit whose type is not None wins,
            // measured from the first placement collider's origin or from the tower when there is
            // none. Units 10000 or more away are ignored, and owner keeps its previous value when
            // no unit qualifies.
            float distance = 10000f;
            int index = -1;

            Vector3 placeholder = Vector3.zero;

            if (this.placementColliders != null && this.placementColliders.Length > 0)
            {
                placeholder = this.placementColliders[0].transform.TransformPoint(Vector3.zero);
            }
            else { placeholder = gameObject.transform.position; }

            for (int i = 0; i < allUnits.Length; i++)
            {
                if (allUnits[i].unitType != Unit.UnitType.None)
                {
                    float calcDistance = Vector3.Distance(allUnits[i].transform.position, placeholder);
                    if (calcDistance < distance)
                    {
                        distance = calcDistance;
                        index = i;
                    }
                }
            }
            if (index != -1)
            {
                owner = allUnits[index].unitType;
            }
        }

        // Override Ownership
        switch (buildingFaction)
        {
            // Auto keeps the result above; the other labels replace it outright.
            case CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Auto:
                break;
            case CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Blue:
                owner = Unit.UnitType.Blue;
                break;
            case CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Red:
                owner = Unit.UnitType.Red;
                break;
            case CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.None:
                owner = Unit.UnitType.None;
                break;
            default:
                print("Missing switch label!");
                break;
        }
        // Override 2
        if (this.gameObject.GetComponent<Unit>() != null)
        {
            // A Unit on the tower object itself decides ownership over everything above.
            owner = this.gameObject.GetComponent<Unit>().unitType;
        }
        // Update Banners
        if (placementBanners != null)
        {
            for (int i = 0; i < placementBanners.Length; i++)
            {
                // Each banner must carry a MaterialChanger; it is recoloured for the final owner,
                // None included.
                placementBanners[i].GetComponent<MaterialChanger>().AdjustMaterials(owner);
            }
        }
    }

    /// <summary>
    /// Makes each attack point a targetable unit of the current owner, so it should follow
    /// PrepareUnitsOnTop; towers that cannot be destroyed get none.
    /// </summary>
    public void GenerateAttackPoints()
    {
        if (forbitDestruction)
        {
            return;
        }

        List<GameObject> units = new List<GameObject>();

        for (int i = 0; i < attackPoints.Length; i++)
        {
            attackPoints[i].gameObject.AddComponent<TargetableBuilding>();
            Unit unit = attackPoints[i].gameObject.AddComponent<Unit>();
            unit.unitType = owner;
            // Registered here; DestroyTower removes them again.
            UnitManagerV2.Instance.AddUnit(unit);
            units.Add(unit.gameObject);
        }
        try
        {
            // Appending the attack point objects to otherObjectsToDestroy lets DestroyTower remove
            // them with the tower. A null otherObjectsToDestroy makes Concat throw; the exception
            // is logged, loading continues, and the points are left out of the list.
            this.otherObjectsToDestroy = this.otherObjectsToDestroy.Concat(units).ToArray<GameObject>();
        }
        catch (Exception ex)
        {
            print("Exception occured while loading a battle! The loading will continue!\n" + ex.Message + "\n" + ex.StackTrace);
        }
    }

    bool combinedObjectsAreCombined = false;
    /// <summary>
    /// Breaks the tower apart. Listeners are told first, the attack point units are unregistered,
    /// parts become physics bodies, units on top are toppled, and each linked object is removed. It
    /// can also be run from the Inspector context menu.
    /// </summary>
    [ContextMenu("DestroyTower")]
    public void DestroyTower()
    {
        if (isDestroyed)
        {
            return;
        }
        if(onTowerDestruction != null)
        {
            onTowerDestruction();
        }

        // Delete Attack Points
        for (int i = 0; i < attackPoints.Length; i++)
        {
            // Each removal is wrapped on its own, so a failing point is skipped without stopping
            // the rest.
            try
            {
                Unit u = attackPoints[i].gameObject.GetComponent<Unit>();
                if (u != null)
                {
                    UnitManagerV2.Instance.RemoveUnit(u);
                }
            }
            catch { }
        }

        Collider terrainCollider = null;
        if (ignoreTerrainCollider && CustomTerrain.Instance != null)
        {
            terrainCollider = CustomTerrain.Instance.worldCollider;
        }
        // Set only after the listeners and the unit removal above have run.
        isDestroyed = true;

        // Create Single Parts
        Rigidbody rb = null;
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] != null)
            {
                if (deactivatePartColliders)
                {
                    // Under this flag Start filled partCollider with one entry per part; the
                    // colliders it disabled are switched back on, optionally made to pass through
                    // the terrain collider.
                    if (partCollider[i] != null)
                    {
                        if (ignoreTerrainCollider && terrainCollider != null)
                        {
                            Physics.IgnoreCollision(partCollider[i], terrainCollider, true);
                        }
                        partCollider[i].enabled = true;
                    }
                }
                // Uses the rigidbody recorded by Start, falls back to a fresh lookup, and adds one
                // if the part has none, so every remaining part ends with a Rigidbody.
                if (partRigidbody[i] != null)
                {
                    rb = partRigidbody[i];
                }
                else
                {
                    rb = parts[i].GetComponent<Rigidbody>();
                }
                if (rb == null)
                {
                    rb = parts[i].AddComponent<Rigidbody>();
                }
                // Every part except basePart becomes a free, gravity-driven body with continuous
                // detection; the base part stays kinematic and is detached from the tower's
                // hierarchy.
                if (i != basePart)
                {
                    rb.useGravity = true;
                    rb.isKinematic = false;
                    rb.constraints = RigidbodyConstraints.None;
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                }
                else
                {
                    rb.useGravity = false;
                    rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                    rb.isKinematic = true;

                    parts[i].transform.SetParent(null);
                }
                // The combined meshes hid the parts. Showing them here while the combined objects
                // are destroyed below swaps the static mesh for the loose pieces.
                if (combineObjects && partRenderer[i] != null)
                {
                    partRenderer[i].enabled = true;
                }

                // Falling parts despawn after a random time between DespawnData.minObjectTime and
                // maxObjectTime; the base part is kept.
                if (i != basePart)
                    Destroy(parts[i], UnityEngine.Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
            }
        }
        DestroyUnitsOnTop();
        // Destroy Collider
        for (int i = 0; i < placementColliders.Length; i++)
        {
            // Mesh placement colliders are left in place; all other types are removed.
            if ((placementColliders[i] != null && placementColliders[i].GetType() != typeof(MeshCollider)))
            {
                Destroy(placementColliders[i]);
            }
        }
        // Destroy Gates
        if (this.gameObject.GetComponent<CastleGate>() != null)
        {
            // DestroyTower is called on the gate of every CastleGate on this object; an exception
            // stops the remaining gates silently.
            try
            {
                CastleGate[] allCastleGates = this.gameObject.GetComponents<CastleGate>();

                for (int i = 0; i < allCastleGates.Length; i++)
                {
                    allCastleGates[i].gate.DestroyTower();
                }
            }
            catch { }
        }

        // Destroy Other Objects
        if (otherObjectsToDestroy != null)
        {
            for (int i = 0; i < otherObjectsToDestroy.Length; i++)
            {
                Destroy(otherObjectsToDestroy[i]);
            }
        }
        if (otherComponentsToDestroy != null)
        {
            for (int i = 0; i < otherComponentsToDestroy.Length; i++)
            {
                Destroy(otherComponentsToDestroy[i]);
            }
        }

        // Destroy Combined Objects
        if (combinedObjects != null)
        {
            for (int i = 0; i < combinedObjects.Length; i++)
            {
                Destroy(combinedObjects[i]);
            }
        }

        // Destroy Windows
        if (glassWindows != null)
        {
            for (int i = 0; i < glassWindows.Length; i++)
            {
                if (glassWindows[i] != null)
                {
                    glassWindows[i].DestroyWindow();
                }
            }
        }

        // Destroy Flags
        if (placementBanners != null)
        {
            for (int i = 0; i < placementBanners.Length; i++)
            {
                Destroy(placementBanners[i]);
            }
        }

        // Remove LMSO
        LandMovementSurfaceObject lmso = this.gameObject.GetComponent<LandMovementSurfaceObject>();
        if (lmso != null)
        {
            Destroy(lmso);
        }

        // Only this component is destroyed; the GameObject and anything not listed above remain.
        Destroy(this);
    }

    /// <summary>
    /// Runs the same box query as PrepareUnitsOnTop on each placement collider and knocks down what
    /// it finds. A null entry ends the whole scan, so later colliders are skipped.
    /// </summary>
    private void DestroyUnitsOnTop()
    {
        BoxCollider bc = null;
        Collider[] hit;
        CharacterBodyParts cbp = null;

        for (int i = 0; i < placementColliders.Length; i++)
        {
            if (placementColliders[i] == null)
            {
                return;
            }
            if (placementColliders[i].GetType() == typeof(BoxCollider))
            {
                // Half extents are size times local scale per axis, matching PrepareUnitsOnTop.
                Vector3 scale = new Vector3(((BoxCollider)placementColliders[i]).size.x * placementColliders[i].transform.localScale.x, ((BoxCollider)placementColliders[i]).size.y * placementColliders[i].transform.localScale.y, ((BoxCollider)placementColliders[i]).size.z * placementColliders[i].transform.localScale.z);

                // Destroy Units On Top
                hit = Physics.OverlapBox(placementColliders[i].transform.TransformPoint(Vector3.zero) + ((BoxCollider)placementColliders[i]).center + Vector3.up * 0.1f, scale * 0.5f, placementColliders[i].transform.rotation, LayerMask.GetMask("Character_MovementCollider"));
                for (int j = 0; j < hit.Length; j++)
                {
                    if (hit[j] != null)
                    {
                        cbp = hit[j].GetComponent<CharacterBodyParts>();
                        // Characters become full ragdolls. Objects tagged SiegeWeapon have their
                        // rigidbody released to fall, and their mesh colliders are made convex
                        // because Unity allows only convex mesh colliders on non-kinematic
                        // rigidbodies.
                        if (cbp != null)
                        {
                            cbp.CreateCompleteRagdoll();
                            cbp = null;
                        }
                        else if (hit[j].tag == "SiegeWeapon")
                        {
                            Rigidbody rb = hit[j].GetComponent<Rigidbody>();
                            if (rb != null)
                            {
                                MeshCollider[] mcs = rb.GetComponentsInChildren<MeshCollider>();
                                for (int k = 0; k < mcs.Length; k++)
                                {
                                    mcs[k].convex = true;
                                }
                                rb.isKinematic = false;
                                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                                rb.useGravity = true;
                            }
                        }
                    }
                }
            }
            else
            {
                if (placementColliders[i].GetType() == typeof(MeshCollider))
                {
                    // For mesh placement colliders no overlap query runs; each
                    // unitDestructionBounds object is switched on and then destroyed 0.75 seconds
                    // later.
                    for (int j = 0; j < unitDestructionBounds.Length; j++)
                    {
                        unitDestructionBounds[j].gameObject.SetActive(true);
                        Destroy(unitDestructionBounds[j].gameObject, 0.75f);
                    }
                }

                print("Collider type not supported!");
            }
        }
    }
}

/// <summary>
/// Force-kills each object whose collider has a HealthComponent and stays inside this object's
/// trigger, once per physics step for as long as it overlaps.
/// </summary>
public class TowerMeshColliderDestruction : MonoBehaviour {
    private HealthComponent hc;
    private void OnTriggerStay(Collider other)
    {
        if((hc = other.GetComponent<HealthComponent>()) != null)
        {
            hc.ForceKill();
        }
    }
}
