/*
 * Runs one endless coroutine that, spread over frames, gives each ship a target. Landing ships get
 * a coast node. Other ships chase the nearest ship of a different unit type, or fall back to a
 * coast node if there is none. The same pass makes lower-priority ships give way where turning
 * circles overlap. Create builds the host object, and Awake starts the loop.
 */
using UnityEngine;
using System.Collections;
using AncientWarfare3.ShipMovement;

public class ShipTargetManager : MonoBehaviour
{
    void Awake()
    {
        StartCoroutine(ShipTargetUpdate());
    }

    public static void Create()
    {
        GameObject obj = new GameObject("ShipTargetManager");
        obj.AddComponent<ShipTargetManager>();
    }

    IEnumerator ShipTargetUpdate()
    {
        while (true)
        {
            int shipCount = Ship.AllShips.Count;
            // With no ships this waits a frame, and the outer yield waits another, so the loop
            // never spins without yielding.
            if (shipCount == 0) yield return null;
            for (int i = shipCount - 1; i >= 0; --i)
            {
                // Movement is allowed again on every pass and is withdrawn below only if an
                // overlap is found.
                Ship.AllShips[i].MovementAllowed = true;
                int foundEnemyShipIndex = -1;
                float foundEnemyShipDist = 0;
                if (Ship.AllShips[i].behaviourType == CustomBattleData.CustomBattleObject.ShipBehaviour.ShipBehaviourType.Landing)
                {
                    if (!Ship.AllShips[i].HasCoastTarget)
                    {
                        // A landing ship asks for a coast node only once. The following yield
                        // spreads these lookups over frames.
                        Ship.AllShips[i].SetCoastTarget(MovementGrid2D.Instance.GetCoastNode(Ship.AllShips[i].CurrentPos, Ship.AllShips[i], Ship.AllShips));
                        yield return null;
                    }
                }
                else
                {
                    for (int j = Ship.AllShips.Count - 1; j >= 0; --j)
                    {
                        if (Ship.AllShips[i] == null || Ship.AllShips[j] == null) continue;
                        float dist = Vector3.Distance(Ship.AllShips[i].CurrentPos, Ship.AllShips[j].CurrentPos);
                        // Ships count as enemies when their unit types differ. A ship paired with
                        // itself has distance 0 but the same type and priority, so it affects
                        // neither this check nor the overlap check.
                        if (Ship.AllShips[i].unit.unitType != Ship.AllShips[j].unit.unitType)
                        {
                            if (foundEnemyShipIndex == -1)
                            {
                                foundEnemyShipIndex = j;
                                foundEnemyShipDist = dist;
                            }
                            else if (dist < foundEnemyShipDist)
                            {
                                foundEnemyShipIndex = j;
                                foundEnemyShipDist = dist;
                            }
                        }

                        // When turning circles overlap and either ship lacks a coast target, ship
                        // i is blocked if its Priority is lower, so the higher-priority ship goes
                        // first.
                        if (dist < Ship.AllShips[i].rotationRadius + Ship.AllShips[j].rotationRadius)
                        {
                            if (Ship.AllShips[i].HasCoastTarget == false || Ship.AllShips[j].HasCoastTarget == false)
                            {
                                if (Ship.AllShips[i].Priority < Ship.AllShips[j].Priority)
                                {
                                    Ship.AllShips[i].MovementAllowed = false;
                                }
                            }
                        }

                    }

                    if (foundEnemyShipIndex != -1)
                    {
                        Ship.AllShips[i].UpdateTarget(Ship.AllShips[foundEnemyShipIndex].transform);
                    }
                    else
                    {
                        // With no enemy found, the ship drops its target and heads for a coast
                        // node.
                        Ship.AllShips[i].UpdateTarget(null);
                        if (!Ship.AllShips[i].HasCoastTarget)
                        {
                            Ship.AllShips[i].SetCoastTarget(MovementGrid2D.Instance.GetCoastNode(Ship.AllShips[i].CurrentPos, Ship.AllShips[i], Ship.AllShips));
                        }
                    }
                    // Each non-landing ship costs one frame, so a full pass over n such ships
                    // takes about n frames.
                    yield return null;
                }
            }
            yield return null;
        }
    }
}
