/*
 * Turns a dropped item into a stationary turret. Drop arms the landing check and schedules a
 * forced kill. Once a second has passed and the body moves slower than 1 unit per second, Update
 * freezes physics and starts the expansion animation. When that animation ends, the turret gains a
 * PositionThreadSync and a HealthComponent and registers its Unit. From then on, Update turns
 * part2 toward the current target and fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AncientWarfare3.Intelligence;
using System;
using AncientWarfare3.AW3AI;


public class ThrowableTurret : SupportEquipment
{
    public GameObject part1, part2;

    SkinnedMeshRenderer smr;
    Rigidbody rb;
    Unit unit;
    /// <summary>
    /// Starts true, so the landing check stays idle until Drop. It is set true again at expansion,
    /// so the check runs once.
    /// </summary>
    bool deactivated = true;
    /// <summary>
    /// Never reset, so the first check comes one second after the first Drop.
    /// </summary>
    float timer = 1f;
    ModernWeapon mw;

    Vector3 currentPos;
    PositionThreadSync pts;
    PriorityQueue pq;

    void Awake()
    {
        smr = gameObject.GetComponent<SkinnedMeshRenderer>();
        smr.SetBlendShapeWeight(0, 100f);
        rb = gameObject.GetComponent<Rigidbody>();
        unit = gameObject.GetComponent<Unit>();
        mw = part2.GetComponent<ModernWeapon>();
        pq = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/FutureTurret_PriorityQueue");
    }


    void Start()
    {
        FindType();
    }

    void FindType()
    {
        // When nested, the turret copies the unitType of the root's Unit, if the root has one.
        if (unit != null && transform.parent != null && transform.root != null)
        {
            Unit root = transform.root.GetComponent<Unit>();
            if (root != null)
                unit.unitType = root.unitType;
        }
    }

    public override void Drop()
    {
        deactivated = false;
        this.SuperInvoke(() =>
        {
            gameObject.GetComponent<HealthComponent>().ForceKill();
        }, 15f);
    }

    protected override void OnUsed()
    {
        FindType();
    }

    void Update()
    {
        currentPos = transform.position;

        if (pts != null && pts.Target != null)
        {
            // Aims at the target raised by 0.8 of its targetHeight, or by 2 units when that height
            // is 0. The pitch is offset by -90 degrees, and the slerp covers about 0.08 of the
            // remaining angle per frame at 60 fps.
            Quaternion aimRotation = Quaternion.LookRotation(pts.Target.transform.position +
                (pts.CurrentTargetData.targetHeight != 0 ? pts.CurrentTargetData.targetHeight * 0.8f : 2f) * Vector3.up - currentPos);
            Vector3 rotation = aimRotation.eulerAngles;
            rotation.x -= 90f;
            aimRotation = Quaternion.Euler(rotation);

            part2.transform.rotation = Quaternion.Slerp(part2.transform.rotation, aimRotation, Time.deltaTime * 5f);
            mw.Shoot(false);
        }


        if(deactivated)
        return;

        timer -= Time.deltaTime;
        if(timer <= 0)
        {
            // Below 1 unit per second; while the body is faster, the check repeats every frame.
            if(rb.velocity.sqrMagnitude < 1)
            {
                rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                rb.useGravity = false;
                rb.isKinematic = true;
                Expand();
                deactivated = true;
            }
        }
    }

    void Expand()
    {
        transform.rotation = Quaternion.Euler(-90f, 0, 0);
        StartCoroutine(AnimateExpand());
    }

    System.Collections.IEnumerator AnimateExpand()
    {
        // v falls by 100 per second, so the unfolding and the 1.1-unit rise share one progress
        // value and take about a second.
        float v = 100f;
        float startHeight = transform.position.y;
        float targetHeight = startHeight + 1.1f;
        while (smr.GetBlendShapeWeight(0) > 0.1f)
        {
            v -= Time.deltaTime * 100f;
            smr.SetBlendShapeWeight(0, v);
            Vector3 pos = transform.position;
            pos.y = Mathp.Lerp(startHeight, targetHeight, (100f - v)/100f);
            transform.position = pos;
            yield return null;
        }

        smr.SetBlendShapeWeight(0, 0f);
        smr.enabled = false;
        part1.SetActive(true);
        part2.SetActive(true);

        // Assigning pts here is what enables the aiming block in Update.
        pts = gameObject.AddComponent<PositionThreadSync>();
        pts.priorityQueue = pq;
        pts.attackDistance = 30;
        pts.followDistance = 30;
        pts.minAttackDistance = 1;
        pts.fieldOfView = 360;
        pts.passiveMode = true;
        pts.SetUnitHeight(1f);

        HealthComponent hc = gameObject.AddComponent<HealthComponent>();
        hc.ForceHealthSet(100, false);
        // On death, part2 is detached and given a Rigidbody so it falls alone and despawns after a
        // random time; the turret itself is destroyed at once.
        hc.onKill += delegate
        {
            part2.transform.SetParent(null);
            part2.AddComponent<Rigidbody>();
            Destroy(part2, UnityEngine.Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
            Destroy(gameObject);
        };
        UnitManagerV2.Instance.AddUnit(unit);
        yield return null;
    }
}
