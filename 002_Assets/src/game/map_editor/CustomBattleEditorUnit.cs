/*
 * Keeps a static list of every enabled editor unit: OnEnable adds the unit and OnDisable removes
 * it. The static Raycast scans that list to pick units by their renderers instead of their
 * colliders. Each unit also carries its AI ranges for the markers, its placement links (the object
 * it depends on and the units it rests on), a raycast mask cached while it is a preview, and the
 * settings blocks that are saved with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The editor's record of a placed unit or object: what it is and the settings it will be saved with.
public class CustomBattleEditorUnit : MonoBehaviour, IPlacementDependency
{
    public struct RendererHit
    {
        public Transform transform;
        public float distance;
    }

    /// <summary>
    /// Only OnEnable and OnDisable change this list, so disabled or destroyed units drop out of
    /// Raycast's search.
    /// </summary>
    public static List<CustomBattleEditorUnit> Instances { get; } = new List<CustomBattleEditorUnit>();

    public int id;
    public int variantIndex = -1;
    public Unit.UnitType unitType;
    public Unit.UnitEra unitArea;
    public bool isPlayer;
    public bool isObject;
    public bool isEquipment;
    public bool isEnvironment;
    public bool dontCount;

    //AI values of the unit, for the range and angle markers
    public Type aiType;
    public float attackDistance;
    public float followDistance;
    public Vector2 attackAngle;
    public RangeCircle rangeCircle;
    public RangeCircle followRangeCircle;
    public AttackAngleArc attackAngleArc;

    //placement
    public Vector3 lastPosition;
    public GameObject dependsOn;
    public float dependsOnOffset;
    public bool dependsOnTerrain;
    public List<CustomBattleEditorUnit> placedOn = new List<CustomBattleEditorUnit>();
    /// <summary>
    /// A LayerMask of -1 has every bit set, so it matches all layers. Placed resets the mask to
    /// this value.
    /// </summary>
    public LayerMask cachedRaycastMask = -1;
    public List<Collider> cachedObstacleColliders = new List<Collider>();

    //settings that are saved
    public CustomBattleData.CustomBattleObject.UnitBehaviour behaviour;
    public CustomBattleData.CustomBattleObject.ShipBehaviour shipBehaviour;
    public CustomBattleData.CustomBattleObject.ObjectTargetBehaviour objectTargetBehaviour;
    public CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour buildingBehaviour;
    public CustomBattleData.CustomBattleObject.DropPlaneData dropPlaneData;
    public CustomBattleData.CustomBattleObject.WarPlaneData warPlaneData;
    public CustomBattleData.CustomBattleObject.HostageData hostageData;
    public CustomBattleData.CustomBattleObject.HelicopterData helicopterData;
    public CustomBattleData.CustomBattleObject.TransportVehicleData transportVehicleData;
    public CustomBattleData.CustomBattleObject.SignSettings signSettings;
    public CustomBattleData.CustomBattleObject.VehicleColorSettings vehicleColorSettings;
    public CustomBattleData.CustomBattleObject.ModernWeaponSettings modernWeaponSettings;
    public CustomBattleData.CustomBattleObject.ShieldFieldSettings shieldFieldSettings;
    public CustomBattleData.CustomBattleObject.ObjectColorSettings objectColorSettings;
    public CustomBattleData.CustomBattleObject.FlagSettings flagSettings;

    public GameObject GO => gameObject;

    private void OnEnable()
    {
        Instances.Add(this);
    }

    private void OnDisable()
    {
        Instances.Remove(this);
    }

    // Called when the preview became a placed object: the mask cached while previewing no longer holds.
    public void Placed()
    {
        cachedRaycastMask = -1;
    }

    public void AddPlacedOn(GameObject obj)
    {
        // A null object, or an object without this component, leaves the list unchanged. The
        // Contains check means adding the same object twice still leaves one entry.
        CustomBattleEditorUnit unit = obj == null ? null : obj.GetComponent<CustomBattleEditorUnit>();
        if (unit != null && !placedOn.Contains(unit))
            placedOn.Add(unit);
    }

    public void SetDependsOn(GameObject obj, bool isTerrain = false, float offset = 0f)
    {
        dependsOn = obj;
        // The terrain flag holds only when an object is given, so SetDependsOn(null, true) clears
        // both fields. The offset is stored as given either way.
        dependsOnTerrain = obj != null && isTerrain;
        dependsOnOffset = offset;
    }

    // Finds the nearest editor unit whose renderers the ray hits (editor units keep few colliders).
    public static bool Raycast(Ray ray, out RendererHit hit)
    {
        // Starting at positive infinity lets any finite hit count as closer. When nothing is hit,
        // transform stays null, the method returns false and distance stays infinite.
        hit = new RendererHit { distance = float.PositiveInfinity };
        foreach (CustomBattleEditorUnit unit in Instances)
        {
            foreach (Renderer renderer in unit.GetComponentsInChildren<Renderer>())
            {
                // This tests each renderer's axis-aligned world bounds, not its mesh. The parent
                // check skips renderers that belong to an editor unit nested under this one, so
                // each renderer is credited only to its nearest owning unit. For example, with
                // unit A's box at 5 and unit B's at 3, B wins because 3 < 5.
                if (renderer.enabled && renderer.bounds.IntersectRay(ray, out float distance) && distance < hit.distance
                    && renderer.GetComponentInParent<CustomBattleEditorUnit>() == unit)
                {
                    hit.transform = unit.transform;
                    hit.distance = distance;
                }
            }
        }
        return hit.transform != null;
    }
}
