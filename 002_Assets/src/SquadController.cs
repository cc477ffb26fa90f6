/*
 * Every half second, each living squad member gets a target: the unit the player last hit if it
 * belongs to another side, otherwise a place around the player. Destroyed members are removed from
 * the list as they are found.
 */
using System.Collections.Generic;
using AncientWarfare3.AW3AI;
using UnityEngine;

// Leads the player's squad (units the unit manager leaves alone): they attack what the player last hit, else keep near him.
public class SquadController : MonoBehaviour
{
    private static SquadController instance;
    public static SquadController Instance => instance;

    private const float updateInterval = 0.5f;
    // Members further than this from the player walk back to their place around him.
    private const float followRadius = 6f;
    private const float placeRadius = 3f;

    private Unit player;
    private List<AI> squad = new List<AI>();
    private HealthComponent lastTarget;
    private Unit lastTargetUnit;
    private float timer;

    // What the player hit last (set by his weapons and projectiles).
    public HealthComponent LastTarget
    {
        get { return lastTarget; }
        set
        {
            lastTarget = value;
            // Caches the hit object's Unit so that Update does not look it up; setting null clears
            // both.
            lastTargetUnit = value != null ? value.GetComponent<Unit>() : null;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void Init(Unit player, List<AI> squadUnits)
    {
        this.player = player;
        // Keeps the caller's list rather than a copy, so members that Update removes also
        // disappear from it.
        squad = squadUnits;
    }

    private void Update()
    {
        timer -= Time.deltaTime;
        // The timer counts down every frame and is reset only when a round of orders is given.
        if (player == null || squad.Count == 0 || timer > 0)
            return;
        timer = updateInterval;

        bool attack = lastTargetUnit != null && lastTargetUnit.unitType != player.unitType;
        ITargeting targetInfo = attack ? lastTargetUnit.GetComponent<ITargeting>() : null;
        AI targetAI = attack ? lastTargetUnit.GetComponent<AI>() : null;
        Vector3 playerPos = player.transform.position;

        // Walks backwards so that RemoveAt does not skip the entry after a removed one.
        for (int i = squad.Count - 1; i >= 0; i--)
        {
            AI ai = squad[i];
            if (ai == null)
            {
                squad.RemoveAt(i);
                continue;
            }

            Vector3 pos = ai.transform.position;
            TargetData data = new TargetData();
            if (attack)
            {
                data.SetData(lastTargetUnit, Vector3.Distance(pos, lastTargetUnit.transform.position), Vector3.zero,
                    targetInfo != null ? targetInfo.CurrentClassification : UClassification.Is_On_Terrain, targetAI != null ? targetAI.UnitHeight : 0, null);
            }
            else
            {
                Vector3 place = Vector3.zero;
                if (Vector3.Distance(pos, playerPos) > followRadius)
                    place = playerPos + Quaternion.Euler(0f, 360f * i / squad.Count, 0f) * Vector3.forward * placeRadius;
                data.SetData(null, Vector3.Distance(pos, place), place, UClassification.Is_Waypoint, 0, null);
            }
            ai.SetTarget(data);
        }
    }
}
