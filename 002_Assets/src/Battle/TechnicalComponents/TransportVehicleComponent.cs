/*
 * Carries units inside a vehicle and unloads them onto the ground. SetData spawns units from
 * transport data into the placement points, seated and with their AI and colliders off.
 * ExtractUnits opens the doors, freezes the vehicle and starts a coroutine that sets each unit on
 * a terrain point, re-enables it and registers it, one unit every 1.5 seconds. The coroutine then
 * closes the doors, releases the vehicle and removes this component. SetData must come before
 * ExtractUnits, and extraction runs at most once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransportVehicleComponent : MonoBehaviour
{
    public Transform[] extractionPoints;
    public Transform[] unitPlacementPoints;
    /// <summary>
    /// Each entry pairs a spawned unit with the colliders SetData disabled, so extraction
    /// re-enables exactly those.
    /// </summary>
    private List<(GameObject, Collider[])> unitsInside = new List<(GameObject, Collider[])>();
    public VehicleDoor[] vehicleDoors;
    private bool calledExtraction;
    public bool destroyBehaviourAfterDelivery = true;

    public Vector3 DropPosition { get; set; }
    /// <summary>
    /// Returns the live list itself, not a copy.
    /// </summary>
    public List<(GameObject, Collider[])> UnitsInside
    {
        get
        {
            return unitsInside;
        }
    }

    /// <summary>
    /// Missing or empty data removes this component, so nothing is carried. The vehicle must have a
    /// Unit, and its faction is given to every spawned unit.
    /// </summary>
    public void SetData(CustomBattleData.CustomBattleObject.TransportVehicleData data)
    {
        if (data == null || data.unitPlaceData == null || data.unitPlaceData.Count <= 0)
        {
            Destroy(this);
            return;
        }

        DropPosition = data.dropPosition;
        Unit.UnitType unitType = this.gameObject.GetComponent<Unit>().unitType;

        int index = 0;
        GameObject _instance;
        CustomUnit cu;
        AI ai;
        Collider[] cols;
        // Entries are expanded by their amount and fill the placement points in order; once the
        // points run out the rest are dropped. Example: amounts 3 and 2 with 4 points place three
        // of the first kind and one of the second.
        for (int i = 0; i < data.unitPlaceData.Count; i++)
        {
            for (int n = 0; n < data.unitPlaceData[i].amount; n++)
            {
                if (index >= unitPlacementPoints.Length)
                {
                    return;
                }
                _instance = GameManager.unitDatabase.GetPrefabInstance(data.unitPlaceData[i].id, unitType, data.unitPlaceData[i].customData);
                UnitArmorizer.ArmorizeUnit(_instance);
                cu = _instance.GetComponent<CustomUnit>();
                if (cu != null)
                {
                    // CustomUnit.Start is called directly here, before the unit is parented and
                    // seated.
                    cu.Start();
                }
                _instance.transform.SetParent(unitPlacementPoints[index]);
                _instance.transform.localPosition = Vector3.zero;
                _instance.transform.localRotation = Quaternion.identity;

                // Seated units are not registered with UnitManagerV2 until extraction.
                _instance.GetComponent<Animator>().SetBool("IsSitting", true);
                ai = _instance.GetComponent<AI>();
                ai.enabled = false;
                ai.isInVehicle = true;

                cols = _instance.GetComponentsInChildren<Collider>();
                for (int j = 0; j < cols.Length; j++)
                {
                    cols[j].enabled = false;
                }

                unitsInside.Add((_instance, cols));
                index++;
            }
        }
    }

    /// <summary>
    /// calledExtraction turns later calls into no-ops. Freezing all rigidbody constraints holds the
    /// vehicle still while units leave, and the routine releases them at the end.
    /// </summary>
    public void ExtractUnits()
    {
        if (calledExtraction)
        {
            return;
        }
        calledExtraction = true;

        if (vehicleDoors != null)
        {
            for (int i = 0; i < vehicleDoors.Length; i++)
            {
                vehicleDoors[i].Open();
            }
        }
        StartCoroutine(ExtractionRoutine());

        Rigidbody rb = this.gameObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.constraints = RigidbodyConstraints.FreezeAll;
        }
    }

    private IEnumerator ExtractionRoutine()
    {
        List<Vector3> ep = new List<Vector3>();
        for (int i = 0; i < extractionPoints.Length; i++)
        {
            ep.Add(extractionPoints[i].position);
        }

        Quaternion lookRotation = Quaternion.identity;

        // Subtracting the position again leaves the reversed forward vector; with y cleared, units
        // face away from the vehicle's front on the horizontal plane.
        Vector3 lookAt = this.transform.position - this.transform.forward - this.transform.position;
        lookAt.y = 0;
        lookRotation = Quaternion.LookRotation(lookAt);

        for (int i = 0; i < ep.Count; i++)
        {
            // Each point is dropped onto the TerrainPlane layer by a 10 unit ray starting 5 units
            // above it, so the terrain must lie within 5 units above or below; misses are marked
            // infinite and removed below.
            if (Physics.Raycast(ep[i] + Vector3.up * 5f, Vector3.down, out RaycastHit hit, 10f, LayerMask.GetMask("TerrainPlane")))
            {
                ep[i] = hit.point;
            }
            else
            {
                ep[i] = Vector3.positiveInfinity;
            }
        }
        for (int i = ep.Count - 1; i >= 0; i--)
        {
            if (float.IsInfinity(ep[i].x))
                ep.RemoveAt(i);
        }
        // With no ground point the component is removed and the units stay seated inside.
        if (ep.Count == 0)
        {
            print("Couldn't extract units! (Terrain Error)");
            Destroy(this);
            yield break;
        }

        int epIndex = 0;
        for (int i = 0; i < unitsInside.Count; i++)
        {
            if (unitsInside[i].Item1 != null)
            {
                unitsInside[i].Item1.transform.SetParent(null);
                // Points are used in turn: 5 units with 2 points land on points 0, 1, 0, 1, 0.
                unitsInside[i].Item1.transform.position = ep[epIndex++];
                if (epIndex >= ep.Count)
                {
                    epIndex = 0;
                }
                unitsInside[i].Item1.transform.rotation = lookRotation;

                for (int j = 0; j < unitsInside[i].Item2.Length; j++)
                {
                    if(unitsInside[i].Item2[j] != null)
                        unitsInside[i].Item2[j].enabled = true;
                }
                AI ai = unitsInside[i].Item1.GetComponent<AI>();
                if (ai != null)
                {
                    ai.isInVehicle = false;
                    // The AI gets a land movement agent, all-round field of view and registration
                    // with UnitManagerV2.
                    ai.enabled = true;

                    ai.AddLandMovementAgent();
					ai.An.SetBool("IsSitting", false);
					ai.fieldOfView = 360f;

                    UnitManagerV2.Instance.AddUnit(ai.GetComponent<Unit>());
                }
            }
            // The 1.5 second wait follows every entry, including units that were destroyed.
            yield return new WaitForSeconds(1.5f);
        }

        if (vehicleDoors != null)
		{
			for(int i = 0; i < vehicleDoors.Length; i++)
			{
				vehicleDoors[i].Close();
			}
		}
        // The vehicle's own AI is removed and its Unit unregistered, so it no longer acts or
        // counts in UnitManagerV2.
        if (destroyBehaviourAfterDelivery)
        {
            AI ai = this.gameObject.GetComponent<AI>();
            if (ai != null)
            {
                Destroy(ai);
            }
            UnitManagerV2.Instance.RemoveUnit(this.gameObject.GetComponent<Unit>());
        }

        // The constraints frozen in ExtractUnits are released before the component removes itself.
        Rigidbody rb = this.gameObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.constraints = RigidbodyConstraints.None;
        }

        Destroy(this);

        yield return null;
    }
}
