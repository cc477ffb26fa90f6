/*
 * Runs target selection for every registered unit on a background thread and hands each unit's
 * choice back through its ITargeting component. Update on the main thread refreshes unit positions
 * and health, then wakes the worker through an AutoResetEvent. Each pass of the worker drops
 * destroyed units, counts units per faction, builds a distance matrix and an elevation-angle
 * matrix, and walks each unit's priority queue through FindUnitsInRange. It then applies queued
 * removals and additions. The workerThreadFinished flag hands the units list back and forth so
 * that only one thread works on it at a time. Units added before StartWork go straight into the
 * list; later ones wait in a queue until the end of the next pass.
 */
using UnityEngine;
using AncientWarfare3.AW3AI;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Debug = UnityEngine.Debug;
using AncientWarfare3.ShipMovement;

public class UnitManagerV2 : MonoBehaviour
{
    // Public access to instance
    private static UnitManagerV2 instance;
    /// <summary>
    /// Set in Awake, so it stays null until this component has awoken, and the last instance to
    /// awake replaces any earlier one.
    /// </summary>
    public static UnitManagerV2 Instance { get { return instance; } }

    public delegate void AllUnitsHaveBeenAdded();
    /// <summary>
    /// Raised from the worker thread at the end of every completed pass, not once, so handlers run
    /// off the main thread and should not touch Unity objects directly.
    /// </summary>
    public event AllUnitsHaveBeenAdded OnAllUnitsHaveBeenAdded;

    /// <summary>
    /// AI ids the worker skips entirely; the concurrent set lets other threads add or remove ids
    /// while a pass is running.
    /// </summary>
    public ConcurrentHashSet<int> forbittenAIs = new ConcurrentHashSet<int>();

    /// <summary>
    /// Per-faction switches read by the worker each pass; a deactivated faction keeps its units in
    /// the matrices as targets but picks no targets of its own.
    /// </summary>
    public bool blueActivated = true;
    public bool redActivated = true;
    public bool noneActivated = true;

    /// <summary>
    /// Overwritten by the worker after each removal sweep with the number of living Blue units
    /// whose countAsUnit flag is set.
    /// </summary>
    [Readonly, SerializeField]
    private int blueAmount;
    public int BlueAmount { get { return blueAmount; } }
    /// <summary>
    /// When set, Blue units skip every far-range priority entry and only search within their follow
    /// distance, as decided in AllowFarDistanceSearch.
    /// </summary>
    public bool blueDefendOnly;

    [Readonly, SerializeField]
    private int redAmount;
    public int RedAmount { get { return redAmount; } }
    public bool redDefendOnly;

    [Readonly, SerializeField]
    private int noneAmount;
    public int NoneAmount { get { return noneAmount; } }
    public bool noneDefendOnly;

    public int TotalUnitAmount 
    {
        // Adds the counted faction totals to units still waiting in the add queue, so a unit
        // registered mid-pass is included before the worker has merged it.
        get 
        {
            int i = blueAmount + redAmount + noneAmount;
            lock(unitsToAddLock) { i += unitsToAdd.Count; }
            return i;
        }
    }

    /// <summary>
    /// Running id handed to each new UnitData; the worker later overwrites UnitData.index with the
    /// unit's list position, so this value only lasts until the first pass.
    /// </summary>
    private static int unitIndex = 0;

    /// <summary>
    /// Incremented once per pass that reaches the end of the unit loop; a pass that bails out after
    /// a distance-matrix failure is not counted.
    /// </summary>
    [Readonly, SerializeField]
    private long successfulIterations;
    public long SuccessfulIterations { get { return successfulIterations; } }

    [Readonly, SerializeField]
    private double iterationTime;
    /// <summary>
    /// Returns threadTime, the last pass duration in milliseconds, including any sleep used to hold
    /// the pass rate.
    /// </summary>
    public float ThreadTime { get { return (float)threadTime; } }

    [Readonly, SerializeField]
    private double fps;

    [Readonly, SerializeField]
    private int currentCPU;


    /// <summary>
    /// Owned by the worker while a pass runs; Update reads it only after workerThreadFinished is
    /// true and before it signals the next pass.
    /// </summary>
    [SerializeField]
    private List<UnitData> units = new List<UnitData>();
    private object unitsToAddLock = new object();
    /// <summary>
    /// Units registered after StartWork wait here under unitsToAddLock until the worker merges them
    /// at the end of its current pass.
    /// </summary>
    private Queue<UnitData> unitsToAdd = new Queue<UnitData>();
    private object unitsToRemoveLock = new object();
    /// <summary>
    /// Units to drop, matched by reference to UnitData.source when the worker processes this queue
    /// after its unit loop.
    /// </summary>
    private Queue<Unit> unitsToRemove = new Queue<Unit>();

    public object coverPointLock = new object();
    [SerializeField]
    private List<CoverPointData> coverPoints = new List<CoverPointData>();
    private Queue<CoverPointData> coverPointsToRemove = new Queue<CoverPointData>();

    [HideInInspector]
    public GameType gameType = GameType.Default;

    private GamemodeModule module;
    public GamemodeModule ModuleBase { get { return module; } }

    /// <summary>
    /// This and KingOfTheHillModule share the module field, so the getter throws an
    /// InvalidCastException if the stored module is of the other type.
    /// </summary>
    public ConquestModule ConquestModule { get { return (ConquestModule)module; } set { module = value; } }

    public KingOfTheHillModule KingOfTheHillModule { get { return (KingOfTheHillModule)module; } set { module = value; } }

    /// <summary>
    /// Guards workerThreadFinished; true means the worker is idle and the main thread may read
    /// units and start another pass.
    /// </summary>
    private object workerThreadSyncLock = new object();
    [NonSerialized]
    private bool workerThreadFinished = true;
    private bool started = false;
    private float threadTime = 0;

    /// <summary>
    /// Static, so setting it affects whatever worker thread is current; the worker reads it only
    /// right after it wakes from the wait handle.
    /// </summary>
    private static bool stopWorkerThread = false; //Should be true when the worker is not supposed to be running
    /// <summary>
    /// Caps passes at 10 per second: Run sleeps out the rest of each 100 ms slot.
    /// </summary>
    private const int targetIterationsPerSecond = 10;
    private static Thread workerThread;
    /// <summary>
    /// AutoResetEvent releases exactly one WaitOne per Set and then resets itself, so each handoff
    /// from Update yields one pass.
    /// </summary>
    private AutoResetEvent workerWaitHandle = new AutoResetEvent(false);
    /// <summary>
    /// Distance matrix from the last pass: dm[i, j] is the distance from unit i to unit j,
    /// flattened to the XZ plane when unit i uses flat distance.
    /// </summary>
    private float[,] dm;
    /// <summary>
    /// Elevation-angle matrix from the last pass in degrees; am[i, j] is the pitch from unit i
    /// toward unit j, or 0 when unit i does not use angle detection.
    /// </summary>
    private float[,] am;

    private void Awake()
    {
        // Static unitIndex is reset here so a newly loaded manager starts numbering from 0 again.
        instance = this;
        unitIndex = 0;

        // Faction counts start at 1 and stay there until the worker's first sweep writes the real
        // totals.
        blueAmount = 1;
        redAmount = 1;
        noneAmount = 1;

        blueActivated = true;
        redActivated = true;
        noneActivated = true;
    }

    private void Update()
    {
        // The game mode module updates every frame, even before StartWork has been called.
        if(module != null) { module.Update(); }

        if (!started) { return; }

        int count;
        UnitData data;

        // If the worker is still busy, this frame neither touches units nor signals; the worker
        // gets at most one pending pass at a time.
        lock (workerThreadSyncLock) { if (workerThreadFinished == false) { return; } }

        count = units.Count;

        // Runs on the main thread before the handoff, so the targeting components and health
        // values the worker reads are refreshed between passes rather than during one.
        for (int i = 0; i < count; i++)
        {
            data = units[i];

            if (data.targeting != null && data.source != null && !data.source.nativeIsDestroyed)
            {
                // Units with a full 360 degree field of view use UpdatePos; any other value goes
                // through UpdatePosFor.
                if (data.fov == 360)
                { 
                    data.targeting.UpdatePos();
                }
                else
                {
                    data.targeting.UpdatePosFor();
                }
            }

            // Health is cached into lastNormalizedHealth because FindUnitsInRange reads it on the
            // worker thread when it applies lowest-health priority.
            if (data.hc != null && !data.hc.nativeIsDestroyed) { data.lastNormalizedHealth = data.hc.NormalizedHealth; }
        }

        // The flag is cleared before Set so the worker cannot finish and set it to true before
        // this thread marks it busy.
        lock (workerThreadSyncLock) { workerThreadFinished = false; }
        workerWaitHandle.Set();
    }

    public void SetUnitAmountToOne()
    {
        blueAmount = 1;
        redAmount = 1;
    }

    /// <summary>
    /// Units added before this call are placed directly in the list; from here on AddUnit queues
    /// them, and SetCoverPoints refuses changes. Calling it twice would start a second thread that
    /// shares the same static fields.
    /// </summary>
    public void StartWork()
    {
        stopWorkerThread = false;
        workerThread = new Thread(Run);
        workerThread.IsBackground = transform;
        workerThread.Name = "UnitManager_Thread";
        workerThread.Start();
        started = true;
    }

    /// <summary>
    /// Builds a UnitData snapshot of the unit's targeting settings so the worker reads plain
    /// fields. Units tagged Animal, vehicles with no faction, and units without an ITargeting
    /// component are not registered.
    /// </summary>
    public void AddUnit(Unit unit)
    {
        if (unit == null) { return; }
        if (unit.tag == "Animal") { return; }
        if (unit.tag == "Vehicle" && unit.unitType == Unit.UnitType.None) { return; }

        UnitData data = new UnitData();

        data.source = unit;
        data.index = unitIndex;

        // unitIndex also advances for units that the missing-ITargeting check below then discards.
        unitIndex++;

        data.noTarget = unit.nonTargetable;

        data.ai = unit.GetComponent<AI>();

        data.targeting = unit.GetComponent<ITargeting>();

        // Returns before any data is stored, so a unit without targeting never enters the list or
        // queue.
        if (data.targeting == null) { return; }

        data.unitType = unit.unitType;
        data.targetOwnFaction = data.targeting.TargetOwnFaction;
        data.prioritizeLowestHealth = data.targeting.PrioritizeLowestHealth;
        data.alsoTargetFullHealthTargets = data.targeting.AlsoPrioritizeFullHealthTargets;
        data.isFlagBearer = data.targeting.IsFlagBearer;

        data.hc = unit.GetComponent<HealthComponent>();

        data.targetData = new TargetData();

        data.priorityQueue = data.targeting.GetPriorityQueue();
        data.useMinAttackRange = data.targeting.UseMinAttackRange;
        data.minAttackDistance = data.targeting.MinAttackDistance;
        data.attackDistance = data.targeting.AttackDistance;
        data.followDistance = data.targeting.FollowDistance;

        // Units without an AI component behave as STAY_PUT for the idle-target logic in Run.
        data.behaviour = data.ai != null ? data.ai.behaviour : AI.UnitBehaviour.STAY_PUT;

        // Only counted units add to the per-faction totals; PositionThreadSync AIs and units
        // flagged dontCount are left out even when targeting asks to count them.
        data.countAsUnit = data.targeting.CountAsUnit && (data.ai == null || data.ai.GetType() != typeof(PositionThreadSync)) && !unit.dontCount;

        data.fov = data.targeting.FieldOfView;

        data.classification = data.targeting.CurrentClassification;
        data.isTargetOnly = data.targeting.IsTargetOnly;
        data.useFlatDistance = data.targeting.UseFlatDistanceDetection;
        data.useAngleDetection = data.targeting.UseAngleDetection;
        data.angleRangeMin = data.targeting.AngleRange.x;
        data.angleRangeMax = data.targeting.AngleRange.y;

        // Units using angle detection receive an explicit empty terrain target when they have
        // nothing to shoot, instead of keeping the previous target data.
        data.setNoneTarget = data.useAngleDetection;
        // When on, a candidate already picked by three or more other units this pass is passed
        // over; Modern_AI turns this off below.
        data.doTargetAmountTest = true;

        data.shipMovementAgent = unit.GetComponent<IShipAgentTargeting>();

        //Addition to support player targeting
        data.isPlayer = UClassificationHelper.HasFlag(data.classification, UClassification.Is_Player);

        if(data.ai != null)
        {
            data.aiId = data.ai.Id;
            data.isSquadUnit = data.ai.isSquadUnit;

            data.unitHeight = data.ai.UnitHeight;
            // The exact-type check means subclasses of Modern_AI do not get canFindCoverPoint,
            // while the is-check below does apply to them.
            data.canFindCoverPoint = data.ai.GetType() == typeof(Modern_AI);
            data.isVehicle = data.ai.GetComponent<Vehicle>() != null;
                        
            if(data.ai is Modern_AI)
            {
                data.doTargetAmountTest = false;
            }
        }

        // A CharacterMovementController overrides any height taken from the AI with a fixed 3.
        if (unit.GetComponent<CharacterMovementController>() != null)
        {
            data.unitHeight = 3f;
        }

        // Before StartWork no worker exists, so the list can be appended directly; afterwards the
        // worker owns the list and additions go through the locked queue.
        if (started == false)
        {
            units.Add(data);
        }
        else
        {
            lock (unitsToAddLock) { unitsToAdd.Enqueue(data); }
        }
    }

    /// <summary>
    /// Remove is queued while add may be immediate. After StartWork the worker processes removals
    /// before additions in the same pass, so the new entry survives and the old one is dropped.
    /// </summary>
    public void UpdateUnit(Unit unit)
    {
        RemoveUnit(unit);
        AddUnit(unit);
    }

    public void RemoveUnit(Unit unit)
    {
        // Removal is deferred to the worker even before StartWork, so a unit removed before
        // starting stays in the list until the first pass processes this queue.
        if (unit != null) { lock (unitsToRemoveLock) { unitsToRemove.Enqueue(unit); } }
    }

    /// <summary>
    /// Replaces the list reference; the caller's list is shared from now on and is read by
    /// GetCoverPoint.
    /// </summary>
    public void SetCoverPoints(List<CoverPointData> coverPoints)
    {
        if (started)
        {
            Debug.LogWarning("Setting cover points while the manager is working is NOT thread safe!");
            return;
        }
            

        this.coverPoints = coverPoints;
    }

    public void RemoveCoverPoint(CoverPointData coverPoint)
    {
        coverPointsToRemove.Enqueue(coverPoint);
    }

    /// <summary>
    /// Worker loop: it blocks until Update signals, runs one full targeting pass, then sets
    /// workerThreadFinished so the next Update can hand it another pass. Any exception outside the
    /// inner catches ends the thread.
    /// </summary>
    private void Run()
    {
        List<Vector3> positions = new List<Vector3>();
        List<Vector3> forwards = new List<Vector3>();

        Stopwatch sw = new Stopwatch();
        // Milliseconds per iteration: 1000 / 10 = 100.
        int mspi = 1000 / targetIterationsPerSecond;

        while (true)
        {
            workerWaitHandle.WaitOne();

            try
            {
                // The stop flag is checked only after a signal arrives, so a stopped worker exits
                // on the next Set from Update.
                if (stopWorkerThread) { break; }

                sw.Start();

                try
                {
                    //Remove units deleted in main thread
                    int faction1 = 0; int faction2 = 0; int faction3 = 0;
                    positions.Clear();
                    forwards.Clear();
                    // Walks backwards so RemoveAt does not shift the entries not yet visited.
                    // Positions are therefore collected in reverse and flipped after the loop.
                    for (int i = units.Count - 1; i >= 0; i--)
                    {
                        // A null source here means the Unity object was destroyed on the main
                        // thread; the == comparison on a Unity object treats destroyed instances
                        // as null.
                        if (units[i].source == null)
                        {
                            units.RemoveAt(i);

                            // Every stored target index above the removed slot moves down by one,
                            // and any unit that was targeting it loses its target index. Example:
                            // removing index 2 turns lastTargetIndex 5 into 4 and 2 into -1.
                            for (int u = 0; u < units.Count; u++)
                            {
                                if (units[u].lastTargetIndex == i)
                                {
                                    units[u].lastTargetIndex = -1;
                                }
                                else if (units[u].lastTargetIndex > i)
                                {
                                    units[u].lastTargetIndex--;
                                }
                            }
                        }
                        else
                        {
                            if (units[i].countAsUnit)
                            {
                                switch (units[i].unitType)
                                {
                                    case Unit.UnitType.Blue:
                                        faction1++;
                                        break;
                                    case Unit.UnitType.Red:
                                        faction2++;
                                        break;
                                    case Unit.UnitType.None:
                                        faction3++;
                                        break;
                                }
                            }

                            // Reset each pass because targetedAmount counts only picks made in the
                            // current pass, which FindUnitsInRange compares with its limit of 3.
                            units[i].targetData.targetedAmount = 0;
                            // index now matches the unit's list slot, and so its row and column in
                            // dm and am.
                            units[i].index = i;

                            try
                            {
                                positions.Add(units[i].targeting.CurrentPos);
                                forwards.Add(units[i].targeting.CurrentForward);
                            }
                            catch
                            {
                                // A failed read places the unit far away so it still holds a
                                // matrix slot, keeping positions and units aligned by index.
                                positions.Add(new Vector3(100000, 100000, 100000));
                                forwards.Add(Mathp.zeroVector);
                            }

                            #region CacheParams
                            try
                            {
                                units[i].lastNoiseTimer = units[i].targeting.LastNoiseTimer;
                                units[i].lastNoiseRange = units[i].targeting.LastNoiseRange;
                                units[i].lastDamageTimer = units[i].targeting.LastDamageTimer;
                            }
                            catch { }

                            try
                            {
                                if (units[i].targeting.ClassificationChanged)
                                {
                                    units[i].classification = units[i].targeting.CurrentClassification;
                                }
                                units[i].nodeArea = units[i].targeting.NodeArea;
                            }
                            catch { }
                            #endregion
                        }
                    }

                    blueAmount = faction1;
                    redAmount = faction2;
                    noneAmount = faction3;

                    // The backwards walk collected surviving units from last to first, so
                    // reversing puts positions[k] in line with units[k] after all removals.
                    positions.Reverse();
                    forwards.Reverse();
                }
                catch { }

                try
                {
                    // If this throws, the pass is abandoned without targeting or queue processing,
                    // and the worker marks itself finished and waits for the next signal.
                    var result = CalcDistanceMatrix(ref units, ref positions);
                    dm = result.Item1;
                    am = result.Item2;
                }
                catch
                {
                    sw.Reset();
                    lock (workerThreadSyncLock) { workerThreadFinished = true; }
                    continue;
                }

                // Units earlier in the list choose first, so their picks raise targetedAmount
                // before later units run the three-targeter test.
                for (int i = 0; i < units.Count; i++)
                {
                    #region UnitCall
                    try
                    {
                        // Target-only units appear in the matrices as candidates but never choose
                        // targets themselves.
                        if (units[i].isTargetOnly) { continue; }
                        if (units[i].unitType == Unit.UnitType.Blue && blueActivated == false) { continue; }
                        if (units[i].unitType == Unit.UnitType.Red && redActivated == false) { continue; }
                        if (units[i].unitType == Unit.UnitType.None && noneActivated == false) { continue; }
                        if (units[i].ai != null && forbittenAIs.Contains(units[i].aiId)) { continue; }

                        // Priority entries are tried in order and the first that yields a target
                        // wins; later entries are skipped.
                        int targetIndex = -1;
                        if (units[i].priorityQueue != null)
                        {
                            for (int q = 0; q < units[i].priorityQueue.Length; q++)
                            {
                                bool doTargetAmountTest = units[i].doTargetAmountTest;
                                int timeout = 0;
                                bool targetAmountLimitOccurred = false;
                                // Runs at most twice per entry. If the first search finds nothing
                                // only because candidates hit the three-targeter limit, it repeats
                                // once with the limit off. Example: first pass timeout becomes 1
                                // and the limit was hit, so it retries; second pass timeout
                                // becomes 2 and it stops.
                                while (true)
                                {
                                    switch (units[i].priorityQueue[q])
                                    {
                                        case TClassification.Units_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_In_Far_Range:
                                            // A disallowed far search leaves targetIndex at -1 and
                                            // targetAmountLimitOccurred unchanged, so the retry
                                            // logic below ends the loop.
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            // Far range is a fixed 5000 units instead of the
                                            // unit's follow distance.
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Buildings_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Buildings, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Buildings_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Buildings, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Ground_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Ground, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Ground_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Ground, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Vehicles_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Vehicles, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Vehicles_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Vehicles, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Ground_Vehicles_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Ground_Vehicles, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Ground_Vehicles_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Ground_Vehicles, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Air_Vehicles_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Air_Vehicles, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Air_Vehicles_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Air_Vehicles, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Ship_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Ship, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Ship_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Ship, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.All_Units_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_All_Units, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.All_Units_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_All_Units, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Climbable_Objects_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Climbable_Objects, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Climbable_Objects_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Climbable_Objects, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Ladder_Attach_Points_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Ladder_Attach_Points, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Ladder_Attach_Points_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Ladder_Attach_Points, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Walkable_Surface_In_Follow_Range:
                                            targetIndex = FindUnitsInRange(units[i], i, units[i].followDistance, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Walkable_Surface, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                        case TClassification.Units_On_Walkable_Surface_In_Far_Range:
                                            if (!AllowFarDistanceSearch(units[i])) { break; }
                                            targetIndex = FindUnitsInRange(units[i], i, 5000, units[i].fov, ref dm, ref am, ref positions, ref forwards, TClassificationFuncs.TC_Units_On_Walkable_Surface, doTargetAmountTest, out targetAmountLimitOccurred);
                                            break;
                                    }
                                    if (targetIndex != -1)
                                    {
                                        break;
                                    }

                                    timeout++;
                                    if (timeout > 1 || !targetAmountLimitOccurred) break;

                                    doTargetAmountTest = false;
                                }

                                if (targetIndex != -1)
                                {
                                    break;
                                }
                            }
                        }

                        //Targeting code is written inside here
                        bool canSetTargetData = true;

                        // No target from any entry: patrol units advance along their waypoints,
                        // and STAY_PUT units in Conquest or King of the Hill get a waypoint from
                        // the game mode module.
                        if (targetIndex == -1)
                        {
                            #region Patrol
                            if (units[i].behaviour == AI.UnitBehaviour.Patrol)
                            {
                                try
                                {
                                    // UnitData is a reference type (its fields are written through
                                    // the list indexer), so this copy shares its targetData with
                                    // units[i].
                                    UnitData dataCopy = units[i];
                                    UpdatePatrolUnit(ref dataCopy, units[i].ai);
                                }
                                catch { }
                            }
                            #endregion

                            #region AI behaviour
                            switch (units[i].behaviour)
                            {
                                case AI.UnitBehaviour.STAY_PUT:
                                    if (gameType == GameType.Conquest || gameType == GameType.KingOfTheHill)
                                    {
                                        try
                                        {
                                            // A unit without an AI throws on ai.Id here, and the
                                            // catch leaves its target data as it was.
                                            units[i].targetData.SetData(null, 0, module.GetTargetPoint(units[i].unitType, units[i].ai.Id, positions[i]), UClassification.Is_Waypoint, 0, null);
                                        }
                                        catch { }
                                    }
                                    else if (units[i].setNoneTarget) //Fix for the unit that's staying put having a target on it's back
                                    {
                                        try
                                        {
                                            units[i].targetData.SetData(null, 0, Vector3.zero, UClassification.Is_On_Terrain, 0, null);
                                        }
                                        catch { }
                                    }

                                    break;

                                default:
                                    if (units[i].setNoneTarget)
                                    {
                                        try
                                        {
                                            units[i].targetData.SetData(null, 0, Vector3.zero, UClassification.Is_On_Terrain, 0, null);
                                        }
                                        catch { }
                                    }
                                    break;

                            }
                            #endregion

                            // Clearing this means a target found on a later pass is not exempt
                            // from the field-of-view test in FindUnitsInRange.
                            units[i].lastTargetIndex = -1;
                        }
                        else
                        {
                            CoverPointData coverPoint = null;

                            // Within follow distance the target's Unit object is passed; beyond it
                            // only its position is sent. Both cases count toward targetedAmount.
                            if (dm[i, targetIndex] < units[i].followDistance)
                            {
                                units[i].targetData.SetData(units[targetIndex].source, dm[i, targetIndex], Mathp.zeroVector, units[targetIndex].classification, units[targetIndex].unitHeight, coverPoint);
                                units[targetIndex].targetData.targetedAmount++;
                            }
                            else
                            {
                                units[i].targetData.SetData(null, dm[i, targetIndex], positions[targetIndex], units[targetIndex].classification, 0, coverPoint);
                                units[targetIndex].targetData.targetedAmount++;
                            }

                            // Remembering the target lets FindUnitsInRange skip the field-of-view
                            // check for it next pass, so a unit keeps a target that moves out of
                            // its view cone.
                            units[i].lastTargetIndex = targetIndex;
                            if (UClassificationHelper.HasFlag(units[i].classification, UClassification.Is_On_Ship | UClassification.Is_Ancient_AI))
                            {
                                units[i].targetData.shipAgentTarget = units[targetIndex].shipMovementAgent;
                            }
                        }

                        try
                        {
                            // Squad units get their targetData filled but not pushed to their
                            // targeting component here.
                            if (canSetTargetData && units[i].isSquadUnit == false) { units[i].targeting.SetTarget(units[i].targetData); }
                        }
                        catch { }

                        // Players refresh their classification again after targeting, in addition
                        // to the refresh in the removal sweep.
                        if (units[i].isPlayer)
                        {
                            try
                            {
                                if (units[i].targeting.ClassificationChanged)
                                {
                                    units[i].classification = units[i].targeting.CurrentClassification;
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                    #endregion
                }

                #region UnitRemovalAndAddition
                // Processed after the unit loop so no index used this pass changes during
                // targeting. Every entry whose source matches the queued unit is removed.
                lock (unitsToRemoveLock)
                {
                    if (unitsToRemove.Count > 0)
                    {
                        Unit u = null;
                        for (int i = 0; i < unitsToRemove.Count; i++)
                        {
                            try
                            {
                                u = unitsToRemove.Dequeue();

                                for (int a = units.Count - 1; a >= 0; a--)
                                {
                                    if (units[a].source == u)
                                    {
                                        units.RemoveAt(a);
                                    }
                                }

                                u = null;
                            }
                            catch { Debug.Log("Error while removing units! Thread is still running!"); }
                        }
                    }
                }

                try
                {
                    lock (unitsToAddLock)
                    {
                        // New units join at the end of the list and take part starting with the
                        // next pass, when the matrices are rebuilt to include them.
                        if (unitsToAdd.Count > 0) { for (int i = 0; i < unitsToAdd.Count; i++) { units.Add(unitsToAdd.Dequeue()); } }
                    }
                }
                catch { Debug.Log("Error while adding units! Thread is still running!"); }
                #endregion

                //Invoke event to notify that all units has been added to the unitmanager.
                try
                {
                    if(OnAllUnitsHaveBeenAdded != null)
                    {
                        OnAllUnitsHaveBeenAdded();
                    }
                }
                catch { }

                successfulIterations++;

                #region FPS
                sw.Stop();
                var iterationMs = (int)sw.ElapsedMilliseconds;

                // Example: a 30 ms pass sleeps 70 ms. The sleep is timed in, so threadTime is
                // usually about 100 ms or more.
                if (iterationMs < mspi) { Thread.Sleep(mspi - iterationMs); }
                threadTime = (float)sw.Elapsed.TotalMilliseconds;
                iterationTime = threadTime;
                fps = 1.0 / iterationTime;
                sw.Reset();
                #endregion
            }
            catch (Exception e)
            {
                Debug.LogError("UnitManager_WorkerThread crashed!");
                Debug.LogError("[UnitManager_WorkerThread] " + e.Message + "\n" + e.StackTrace);
                break;
            }

            // Reached after a normal pass and after a caught error in one step; the outer catch
            // breaks out before this line.
            lock (workerThreadSyncLock) { workerThreadFinished = true; }
        }
    }

    //Performance critical area
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private int FindUnitsInRange(UnitData unit, int i, float range, float fov, ref float[,] dm, ref float[,] am, ref List<Vector3> positions, ref List<Vector3> forwards, Func<UClassification, UClassification, int, int, bool> classificationTest, bool doTargetAmountTest, out bool targetAmountLimitOccurred)
    {
        // Returns the index of the nearest eligible unit closer than range, or -1. Each accepted
        // candidate shrinks minDstOrRange to its distance, so later candidates must be closer
        // still. The out flag reports whether a candidate was skipped only because three units
        // already target it.
        int lastTargetIndex = unit.lastTargetIndex;
        targetAmountLimitOccurred = false;
        
        int targetIndex = -1;
        float minDstOrRange = range;

        for (int u = 0; u < units.Count; u++)
        {
            // Without targetOwnFaction only other factions are candidates; with it, only the
            // unit's own faction, excluding itself.
            if (unit.targetOwnFaction == false)
            {
                if (unit.unitType == units[u].unitType) { continue; }
            }
            else
            {
                if(unit.unitType != units[u].unitType)
                {
                    continue;
                }
                else
                {
                    if(i == u) { continue; }
                }
            }

            // classificationTest decides from both classifications and both node areas whether
            // this kind of target fits the current priority entry.
            if (units[u].noTarget == false && classificationTest(units[u].classification, units[i].classification, units[u].nodeArea, units[i].nodeArea))
            {
                // Candidates inside the minimum attack distance are passed over, not treated as a
                // failure.
                if (unit.useMinAttackRange && dm[i, u] < unit.minAttackDistance) { continue; }

                //Angle detection
                if (unit.useAngleDetection)
                {
                    // am holds pitch in degrees toward the candidate; it must lie within
                    // [angleRangeMin, angleRangeMax]. Example: a range of -10 to 45 skips a target
                    // 60 degrees above.
                    if (am[i, u] < unit.angleRangeMin || am[i, u] > unit.angleRangeMax) { continue; }
                }

                // Two flag bearers never target each other.
                if (unit.isFlagBearer && units[u].isFlagBearer) { continue; }

                if (UClassificationHelper.HasFlag(unit.classification, UClassification.Is_On_Ship) &&
                    UClassificationHelper.HasFlag(units[u].classification, UClassification.Is_On_Ship) &&
                    UClassificationHelper.HasFlag(unit.classification, UClassification.Is_Ancient_AI))
                {
                    try
                    {
                        // An ancient AI on a ship only targets units on ships whose movement grid
                        // is the same or connected to its own; if the check throws, the candidate
                        // is kept.
                        if (unit.shipMovementAgent.CurrentGrid != units[u].shipMovementAgent.CurrentGrid && !MovementGrid.GridsConnected(unit.shipMovementAgent.CurrentGrid, units[u].shipMovementAgent.CurrentGrid))
                        {
                            continue;
                        }
                    }
                    catch { }
                }

                if (dm[i, u] < minDstOrRange)
                {
                    // With lowest-health priority and no full-health targeting, candidates at
                    // exactly full health (1) are skipped.
                    if (unit.prioritizeLowestHealth == false || units[u].lastNormalizedHealth < 1 || unit.alsoTargetFullHealthTargets == true)
                    {
                        // A candidate at the limit is skipped and only raises the flag; the caller
                        // may retry with the test off.
                        if(doTargetAmountTest && units[u].targetData.targetedAmount >= 3)
                        {
                            targetAmountLimitOccurred = true;
                        }
                        else if (dm[i, u] < 5) //Targets closer than 5m are parryable (if can see) or can be sensed even though the target is behind the unit!
                        {
                            minDstOrRange = dm[i, u];
                            targetIndex = u;
                        }
                        else if (units[i].lastDamageTimer > 0) //Can sense attacker within following distance
                        {
                            minDstOrRange = dm[i, u];
                            targetIndex = u;
                        }
                        else if (units[u].lastNoiseTimer > 0 && dm[i, u] < units[u].lastNoiseRange) //Can detect if target has made sounds within the last few seconds!
                        {
                            minDstOrRange = dm[i, u];
                            targetIndex = u;
                        }
                        else
                        {
                            // The cone test compares the angle between the forward vector and the
                            // direction to the candidate with half the FOV. Example: fov 120
                            // accepts up to 60 degrees off the forward vector. The last target and
                            // 360 degree units skip the test.
                            if (fov != 360 && u != lastTargetIndex)
                            {
                                // Clamp keeps rounding from pushing the dot product outside [-1,
                                // 1], where Acos would return NaN.
                                if (Mathf.Acos(Mathp.Clamp(Vector3.Dot((positions[u] - positions[i]).normalized, forwards[i]), -1, 1)) * Mathf.Rad2Deg <= unit.fov * 0.5f)
                                {
                                    minDstOrRange = dm[i, u];
                                    targetIndex = u;
                                }
                            }
                            else
                            {
                                minDstOrRange = dm[i, u];
                                targetIndex = u;
                            }
                        }
                    }
                }
            }
        }

        return targetIndex;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool AllowFarDistanceSearch(UnitData unit)
    {
        // A defend-only faction never searches far range, whatever the unit type.
        if (unit.unitType == Unit.UnitType.Blue && blueDefendOnly) { return false; }
        if (unit.unitType == Unit.UnitType.Red && redDefendOnly) { return false; }
        if (unit.unitType == Unit.UnitType.None && noneDefendOnly) { return false; }

        // Vehicles may search far in any game type unless they guard or patrol; other units also
        // lose far search in Conquest and King of the Hill.
        if (unit.isVehicle)
        {
            return unit.behaviour != AI.UnitBehaviour.Guard && unit.behaviour != AI.UnitBehaviour.Patrol;
        }
        else
        {
            return unit.behaviour != AI.UnitBehaviour.Guard && unit.behaviour != AI.UnitBehaviour.Patrol && gameType != GameType.Conquest && gameType != GameType.KingOfTheHill;
        }
        
    }

    /// <summary>
    /// Moves the AI to the next waypoint once the unit is within 2 units of the current one, then
    /// sets the current waypoint as the target. Without repeat the route reverses at each end; with
    /// repeat it wraps around. Example with 4 waypoints going up: reaching index 3 moves to 4,
    /// which is out of range, so it becomes 2 and heads down.
    /// </summary>
    private void UpdatePatrolUnit(ref UnitData unit, AI ai)
    {
        if(ai == null) { return; }

        if (Vector3.Distance(unit.targeting.CurrentPos, ai.CurrentWaypoint) < 2f)
        {
            if(ai.partolIndexUpwards)
            {
                ai.patrolIndex++;

                if (ai.patrolIndex >= ai.waypoints.Length)
                {
                    if(ai.repeat)
                    {
                        ai.patrolIndex = 0;
                    }
                    else
                    {
                        // Steps back to the second-to-last waypoint, since the last one was just
                        // reached.
                        ai.patrolIndex = ai.waypoints.Length - 2;
                        ai.partolIndexUpwards = false;
                    }
                }
            }
            else
            {
                ai.patrolIndex--;
                
                if(ai.patrolIndex < 0)
                {
                    if (ai.repeat)
                    {
                        ai.patrolIndex = ai.waypoints.Length - 1;
                    }
                    else
                    {
                        // Index 0 was just reached going down, so the route turns upward at 1.
                        ai.patrolIndex = 1;
                        ai.partolIndexUpwards = true;
                    }
                }
            }
        }

        unit.targetData.SetData(null, 0, ai.CurrentWaypoint, UClassification.Is_Waypoint, 0, null);
    }

    /// <summary>
    /// Picks the cover point nearest the unit among those whose facing is within 35 degrees of the
    /// direction to the target, that are closer to the target than targetDst, and that lie between
    /// half of maxTargetDst and maxTargetDst minus 1.25 from it. Example: maxTargetDst 20 gives a
    /// 10 to 18.75 band. Returns null if none fits.
    /// </summary>
    public CoverPointData GetCoverPoint(Vector3 unitPos, Vector3 targetPos, float targetDst, float maxTargetDst, CoverPointData oldCoverPoint)
    {
        int index = -1;
        float minDst = float.MaxValue;

        for (int i = 0; i < coverPoints.Count; i++)
        {
            // Blocked points are skipped except the unit's current one, so a unit can keep the
            // cover it already holds.
            if (coverPoints[i].IsBlocked && coverPoints[i] != oldCoverPoint) { continue; }

            float toPos = Vector3.Distance(unitPos, coverPoints[i].worldPos);
            float dst = targetDst;

            Vector3 targetPointDir = targetPos - coverPoints[i].worldPos;
            float toTarget = targetPointDir.magnitude;
            if (Vector3.Angle(targetPointDir, coverPoints[i].worldDir) > 35) { continue; }

            if (toPos < minDst && toTarget < maxTargetDst - 1.25f && toTarget < dst && toTarget > maxTargetDst * 0.5f)
            {
                minDst = toPos;
                index = i;
            }
        }

        if (index == -1) { return null; }
        return coverPoints[index];
    }

    /// <summary>
    /// Fills both matrices in a single pass over unit pairs (i &lt; i2) and writes the two
    /// directions at once. The diagonal stays 0. The dimensions follow positions.Count, so
    /// positions and units must be index-aligned.
    /// </summary>
    private (float[,], float[,]) CalcDistanceMatrix(ref List<UnitData> units, ref List<Vector3> positions)
    {
        int node_c = positions.Count;
        float[,] results = new float[node_c, node_c];
        float[,] angleResults = new float[node_c, node_c];

        for (int i = 0; i < node_c; i++)
        {
            for (int i2 = i + 1; i2 < node_c; i2++)
            {
                Vector3 dstRay = positions[i2] - positions[i];
                Vector3 flatDstRay = dstRay; flatDstRay.y = 0;

                float dstResult = dstRay.magnitude;
                // Each direction uses the flat-distance setting of the unit in the row, so dm[i,
                // j] and dm[j, i] can differ.
                results[i, i2] = units[i].useFlatDistance ? flatDstRay.magnitude : dstResult;
                results[i2, i] = units[i2].useFlatDistance ? flatDstRay.magnitude : dstResult;

                if (units[i].useAngleDetection || units[i2].useAngleDetection)
                {
                    // Normalizes in place only when the pair is not at the same point, so
                    // coincident units do not divide by zero here.
                    if(dstResult != 0)
                    {
                        dstRay.x /= dstResult;
                        dstRay.y /= dstResult;
                        dstRay.z /= dstResult;
                    }

                    Vector3 flat = dstRay;
                    flat.y = 0;
                    float horizontalDistance = flat.magnitude;
                    //This is the opposite, because rather than "a - b" it's another way around "flipped"
                    float result = Mathf.Atan(dstRay.y / horizontalDistance) * Mathf.Rad2Deg;

                    angleResults[i, i2] = units[i].useAngleDetection ? result : 0;
                    // The reverse direction has the opposite pitch, so the sign is flipped instead
                    // of computing it again.
                    angleResults[i2, i] = units[i2].useAngleDetection ? -result : 0;
                }
            }
        }

        return (results, angleResults);
    }

    public enum GameType { Default, KingOfTheHill, Conquest }

    void OnDestroy()
    {
        // Only raises the stop flag; the worker exits the next time the wait handle is signaled
        // and it wakes.
        if (workerThread != null) { stopWorkerThread = true; }
    }
}
