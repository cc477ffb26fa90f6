/*
 * Lowers units on a rope and releases them on the ground. Init grows the LineRenderer's end point
 * downward and fixes the landing height. AddUnit queues units, and Update slides them down at a
 * fixed speed until they reach that height. A landed unit is placed, given back movement and
 * weapons, re-registered with UnitManagerV2 and dropped from the list. Units still on the rope
 * when it is destroyed are killed.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelicopterRope : MonoBehaviour
{
    public LineRenderer lr;

    /// <summary>
    /// Units still descending; entries leave on landing or once destroyed.
    /// </summary>
    private List<Unit> units = new List<Unit>();
    private bool expand = false;
    public const float expandPerSecond = 5.0f;
    private float expandTime = 0;
    private float expandTimeStep = 0;
    private float expandLength = 0;

    private Vector3 targetNodePos;

    private const float unitSpeed = 4;
    private float targetYPos;
    public bool IsExpanded
    {
        get { return isExpanded; }
    }

    private bool isExpanded = false;

    public int UnitAmount
    {
        get { return units.Count; }
    }

    public float TargetYPos
    {
        get { return targetYPos; }
    }

    public void Init(float length, Vector3 nodePos)
    {
        expand = true;

        expandLength = length;
        targetNodePos = nodePos;

        expandTime = 0;
        // The fraction of the rope grown per second, so the rope grows expandPerSecond units per
        // second: a length of 10 gives 0.5 and finishes in two seconds.
        expandTimeStep = expandPerSecond / expandLength;

        // The landing height is taken from the rope's own position at the time of Init.
        targetYPos = transform.position.y - length;
    }

    public void AddUnit(Unit unit)
    {
        units.Add(unit);

        AIWeaponSlot slot = unit.GetComponent<AIWeaponSlot>();
        
        if (slot != null)
        {
            slot.Hide();
        }

        // Layer 1 carries the drop pose; on landing the same layer is cross-faded to Idle.
        unit.GetComponent<Animator>().Play("Body_HelicopterDrop", 1);
    }

    void Update()
    {
        if (expand)
        {
            Vector3 end = lr.GetPosition(1);
            // The end point stops one unit short of the full length.
            end.y = Mathp.Lerp(0, -expandLength + 1, expandTime);
            lr.SetPosition(1, end);

            expandTime += expandTimeStep * Time.deltaTime;

            // isExpanded stays true from the first frame expandTime reaches 1.
            if (expandTime >= 1)
            {
                isExpanded = true;
            }
        }

        if (units != null && units.Count > 0)
        {
            // Runs backwards so RemoveAt does not shift the entries still to be visited.
            for (int i = units.Count - 1; i >= 0; i--)
            {
                if (units[i] == null)
                {
                    units.RemoveAt(i);
                    continue;
                }

                // Units descend at unitSpeed whether or not the rope has finished growing.
                units[i].transform.position += Vector3.down * unitSpeed * Time.deltaTime;

                // Within the last 1.5 units above the landing height, the unit is taken out of its
                // sitting pose again on every frame.
                if (units[i].transform.position.y < targetYPos + 1.5f)
                {
                    Animator anim = units[i].GetComponent<Animator>();
                    anim.SetBool("IsSitting", false);
                    anim.CrossFade("Idle", 0.25f, 1);
                }

                if (units[i].transform.position.y < targetYPos)
                {
                    // A zero node position means none was given, so only the height is snapped.
                    if (targetNodePos != Vector3.zero)
                    {
                        units[i].transform.position = targetNodePos;
                    }
                    else
                    {
                        units[i].transform.position = new Vector3(units[i].transform.position.x, targetYPos, units[i].transform.position.z);
                    }

                    AI unitAI = units[i].GetComponent<AI>();

                    if (unitAI != null)
                    {
                        unitAI.AddLandMovementAgent();
                        unitAI.passiveMode = false;
                        unitAI.isInVehicle = false;

                        AIWeaponSlot slot = unitAI.GetComponent<AIWeaponSlot>();
                        if (slot != null)
                        {
                            slot.Show();
                        }

                        if (unitAI.agent != null)
                        {
                            unitAI.agent.safeNodeDetectionMode = true;
                            unitAI.agent.Start();

                            // A unit whose agent finds no node where it lands is killed outright.
                            if (unitAI.agent.CurrentNode == null)
                            {
                                HealthComponent hc = unitAI.GetComponent<HealthComponent>();

                                if (hc != null)
                                {
                                    hc.ForceKill();
                                }
                            }
                        }
                    }
                    else
                    {
                        CharacterMovementController cmc = units[i].GetComponent<CharacterMovementController>();

                        if (cmc != null)
                        {
                            cmc.UnFreeze();
                        }
                    }

                    // Removing and then adding the unit registers it with the unit manager again
                    // once it is on the ground.
                    UnitManagerV2.Instance.RemoveUnit(units[i]);
                    UnitManagerV2.Instance.AddUnit(units[i]);

                    units.RemoveAt(i);

                    if (unitAI != null)
                    {
                        unitAI.transform.rotation = Quaternion.Euler(0, unitAI.transform.rotation.eulerAngles.y, 0);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        if (units != null && units.Count > 0)
        {
            for (int i = units.Count - 1; i >= 0; i--)
            {
                if (units[i] == null)
                {
                    units.RemoveAt(i);
                    continue;
                }

                HealthComponent hc = units[i].GetComponent<HealthComponent>();

                if (hc != null)
                {
                    hc.ForceKill();
                }
            }
        }
    }
}
