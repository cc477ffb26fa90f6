/*
 * Runs one aircraft, either a plane or a zeppelin: it seats crew units, loads bombs, steers toward
 * the target chosen by one required crew AI, makes attack and escape runs, drops bombs, fires guns
 * at air targets and breaks apart when killed or on collision. Awake switches rotors, editor
 * trails and the camera target off, and Start (guarded so it runs once) finds the sibling
 * controllers and spawns the crew. Init loads the bomb data once and fills the bombDropJobs queue,
 * which DropBomb and DropAllBombs consume from the front. Update does nothing until
 * EnableForRuntime has switched on physics and rotors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using AncientWarfare3.AW3Aero;
using AncientWarfare3.AW3AI;

public class WarPlane : MonoBehaviour
{
    [Header("Object")]
    public AirVehicle.UnitPlace[] places;
    /// <summary>
    /// Index into places of the crew seat the aircraft depends on; -1 skips all crew-driven
    /// behaviour in Update, leaving only the timers running.
    /// </summary>
    public int requiredUnitIndex;

    public PlaneRotor[] rotors;
    public ModernWeapon[] modernWeapons;
    public AudioSource planeAudioSource;
    public TrailRenderer[] trails;

    public Collider[] collidersToDestroyOnExplode;

    [Header("Bombs")]
    public Transform[] bombSpawnPoints;
    public Transform invisibleBombPoint;
    public int invisibleBombCapacity;
    /// <summary>
    /// Visible slots plus hidden ones, e.g. 4 spawn points and invisibleBombCapacity 6 give 10.
    /// </summary>
    public int TotalBombCapacity { get { return bombSpawnPoints.Length + invisibleBombCapacity; } }
    /// <summary>
    /// Bomb instances parented under the spawn points; SpawnBombs destroys and rebuilds them each
    /// time it runs.
    /// </summary>
    List<GameObject> visibleBombs = new List<GameObject>();
    /// <summary>
    /// FIFO drop queue. SpawnBombs adds the visible bombs first, then Init appends the hidden ones,
    /// so visible bombs drop before hidden ones.
    /// </summary>
    public List<BombDropJob> bombDropJobs = new List<BombDropJob>();

    [Header("Settings")]
    public float defaultFlyHeight = 35f;
    public float flyHeightVariance = 5f;
    public float attackRange;

    /// <summary>
    /// Indexed by the integer value of the battle data's target mode when crew AIs are created.
    /// </summary>
    public PriorityQueue[] priorityQueues;

    Unit unit;

    CustomBattleData.CustomBattleObject.WarPlaneData data;

    [HideInInspector] public WarPlaneController wpController;
    [HideInInspector] public WarPlaneAIControl wpAIControl;
    [HideInInspector] public PlayerWarPlaneController playerWpController;
    [HideInInspector] public ZeppelinController zController;
    Rigidbody rb;
    List<Collider> colliderToEnableOnExplode = new List<Collider>();
    Collider[] ownColliders;
    bool init;
    bool runtimeEnabled;

    Vector3 currentTargetPos;
    bool attackTarget;
    /// <summary>
    /// Set to 5 seconds when an attack run ends; while it is above zero, Update neither re-targets
    /// nor ends another run, so the escape course is kept.
    /// </summary>
    float targetCooldown;
    bool isGroundTarget;
    bool isAirTarget;

    /// <summary>
    /// Spacing between single drops: 0.1 s for planes, 6.5 s for zeppelins.
    /// </summary>
    float bombDropTimer;

    /// <summary>
    /// Touching anything with one of these tags destroys the aircraft through ExplodePlane.
    /// </summary>
    string[] collisionTags = { "TerrainPlane", "Tree", "Concrete", "Wood", "Metal", "AirVehicle" };

    bool immobilized;

    [HideInInspector] public AirVehicleCameraTarget vct;

    /// <summary>
    /// Looked up with GetComponent on every access, not cached.
    /// </summary>
    public CustomBattleEditorUnit CurrentCustomBattleEditorUnit { get { return gameObject.GetComponent<CustomBattleEditorUnit>(); } } 

    bool isZeppelin;

    /// <summary>
    /// The fly height before Start adds the random offset.
    /// </summary>
    public float OriginalDefaultHeight
    {
        get;
        private set;
    }
    public bool IsZeppelin => isZeppelin;




    void Awake()
    {
        // OnCollisionEnter of other aircraft relies on this tag to detect plane-on-plane hits.
        gameObject.tag = "WarPlane";
        for (int i = 0; i < rotors.Length; i++)
        {
            // Rotors stay off until EnableForRuntime and are turned off again by Immobilize.
            rotors[i].enabled = false;
        }
        if (trails != null && trails.Length > 0 && GameManager.IsCustomBattleEditor)
        {
            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].enabled = false;
            }
        }
        // The camera target stays disabled until PlayerControlled is called, or until Update finds
        // the required seat has no AI.
        vct = gameObject.GetComponent<AirVehicleCameraTarget>();
        if (vct != null) vct.enabled = false;
        // Cached here for DropBomb, which makes released bombs ignore every collider of the
        // aircraft.
        ownColliders = gameObject.GetComponentsInChildren<Collider>();

    }

    bool started;

    public void Start()
    {
        if (started) return;
        started = true;

        unit = gameObject.GetComponent<Unit>();
        wpController = gameObject.GetComponent<WarPlaneController>();
        wpAIControl = gameObject.GetComponent<WarPlaneAIControl>();
        playerWpController = gameObject.GetComponent<PlayerWarPlaneController>();
        zController = gameObject.GetComponent<ZeppelinController>();
        isZeppelin = zController != null;

        rb = gameObject.GetComponent<Rigidbody>();

        Collider[] ownCols = gameObject.GetComponentsInChildren<Collider>();

        if (places != null)
        {
            for (int i = 0; i < places.Length; i++)
            {
                GameObject unitVehicle = Instantiate(places[i].unitPrefab);
                unitVehicle.transform.SetParent(places[i].position);
                unitVehicle.transform.localPosition = new Vector3(0, 0, 0);
                unitVehicle.transform.localRotation = Quaternion.identity;
                places[i].unit = unitVehicle.GetComponent<Unit>();
                places[i].unit.unitType = unit.unitType;
                places[i].unitAI = unitVehicle.GetComponent<AI>();
                places[i].unitAI.isInVehicle = true;
                places[i].unitAI.isInAirVehicle = true;

                // The queue depends on data, so it matters whether Init ran before Start; with
                // data null, the Automatic mode's index is used.
                places[i].unitAI.priorityQueue = this.priorityQueues[
                        (int)(this.data == null ? CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneTargetMode.Automatic : this.data.warPlaneTargetMode)
                    ];


                UnitArmorizer.ArmorizeUnit(unitVehicle);
                // Crew renderers take the team material matching this aircraft's team.
                foreach (var renderer in places[i].unit.GetComponentsInFirstChildRow<Renderer>())
                {
                    renderer.sharedMaterial = this.unit.unitType == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
                }
                // Includes inactive colliders, so seated crew never collide with the hull they sit
                // in.
                Collider[] unitcols = unitVehicle.GetComponentsInChildren<Collider>(true);
                for (int j = 0; j < unitcols.Length; j++)
                {
                    for (int k = 0; k < ownCols.Length; k++)
                    {
                        Physics.IgnoreCollision(unitcols[j], ownCols[k], true);
                    }

                }
                // Crew are registered with the unit manager only at custom battle runtime.
                if ( GameManager.IsCustomBattleRuntime)
                {
                    UnitManagerV2.Instance.AddUnit(places[i].unit);
                }
            }
        }

        
        OriginalDefaultHeight = defaultFlyHeight;

        // randomize height so planes dont fly in neat lines
        defaultFlyHeight += Random.Range(-flyHeightVariance, flyHeightVariance);
        HealthComponent hp = gameObject.GetComponent<HealthComponent>();
        // Killing the aircraft through its health component breaks it apart the same way a crash
        // does.
        hp.onKill += delegate () 
        {
            ExplodePlane();
        };
    }

    /// <summary>
    /// Runs once. Bombs are counted in bombList order, and the first ones up to the number actually
    /// spawned as visible get no job here. Example: 3 spawn points and a list of A×2, B×3 give
    /// visible A, A, B and two hidden B jobs.
    /// </summary>
    public void Init(CustomBattleData.CustomBattleObject.WarPlaneData data)
    {
        if (init) return;
        init = true;

        this.data = data;

        SpawnBombs();

        int count = 0;
        int totalVisibleBombCount = visibleBombs.Count;

        if (data == null || data.bombList == null) return; // for playtesting purpose only
        for (int i = 0; i < data.bombList.Count; i++)
        {
            for (int j = 0; j < data.bombList[i].amount; j++)
            {
                // add the bombs to the redrop list if the visible bombs are out (meaning the rest will be invisible)
                if (count >= totalVisibleBombCount)
                {
                    // A hidden job holds the prefab and its id, to be instantiated at
                    // invisibleBombPoint when dropped.
                    BombDropJob job = new BombDropJob(
                        true,
                        GameManager.bombDatabase.GetPrefab(data.bombList[i].id),
                        data.bombList[i].id,
                        GameManager.bombDatabase.GetName(data.bombList[i].id));
                    bombDropJobs.Add(job);
                }
                count++;
            }
        }
    }

    /// <summary>
    /// Rebuilds the visible bombs from new editor data; the Init guard stops hidden jobs from being
    /// rebuilt.
    /// </summary>
    public void EDITOR_StateChanged(CustomBattleData.CustomBattleObject.WarPlaneData data)
    {
        this.data = data;
        SpawnBombs();
    }






    public void PlayerControlled(GameObject player)
    {
        if(vct != null) vct.enabled = true;
    }


    /// <summary>
    /// Places bombs on spawn points in list order, one per point, and queues each as an
    /// already-spawned drop job.
    /// </summary>
    void SpawnBombs()
    {
        // first we have to clear the currently spawned ones
        for (int i = 0; i < visibleBombs.Count; i++)
        {
            if (visibleBombs[i] != null) Destroy(visibleBombs[i]);
        }
        visibleBombs.Clear();

        // spawn
        if (data == null || data.bombList == null || bombSpawnPoints == null || bombSpawnPoints.Length == 0) return; // for playtesting purpose only
        int k = 0;

        Collider[] cols = gameObject.GetComponentsInChildren<Collider>();
        for (int i = 0; i < data.bombList.Count; i++)
        {
            for (int j = 0; j < data.bombList[i].amount; j++)
            {
                // k counts every bomb in the list, so bombs past the last spawn point are skipped
                // here; Init turns them into hidden jobs.
                if (k < bombSpawnPoints.Length)
                {
                    GameObject baseBombPrefab = GameManager.bombDatabase.GetPrefab(data.bombList[i].id);
                    // continue skips k++, so the next bomb tries the same spawn point.
                    if (baseBombPrefab == null) continue; // if we couldn't find it, well too bad

                    GameObject bomb = Instantiate(baseBombPrefab);
                    
                    bomb.transform.SetParent(bombSpawnPoints[k]);
                    bomb.transform.localPosition = Vector3.zero;
                    bomb.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
                    visibleBombs.Add(bomb);
                    // A visible job carries the placed instance with id -1; DropBomb just detaches
                    // it.
                    bombDropJobs.Add(new BombDropJob(
                        false,
                        bomb, 
                        -1,
                        GameManager.bombDatabase.GetName(data.bombList[i].id)));

                    // Without this the attached bomb would collide with the aircraft's own
                    // colliders.
                    Collider bombCol = bomb.GetComponent<Collider>();
                    if (bombCol != null)
                    {
                        for (int s = 0; s < cols.Length; s++)
                        {
                            Physics.IgnoreCollision(bombCol, cols[s]);
                        }
                    }
                }
                k++;
            }
        }
    }


    /// <summary>
    /// Switches from placed object to flying vehicle. A zeppelin's rigidbody settings are left
    /// unchanged, so only planes get gravity and dynamic physics here.
    /// </summary>
    public void EnableForRuntime()
    {
        runtimeEnabled = true;
        Rigidbody rb = gameObject.GetComponent<Rigidbody>();
        if(!isZeppelin)
        {
            rb.isKinematic = false;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            rb.useGravity = true;
        }
     

        for (int i = 0; i < rotors.Length; i++)
        {
            rotors[i].enabled = true;
        }
        if (planeAudioSource != null) planeAudioSource.Play();

        if (wpAIControl != null)
        {
            // Until the crew picks a target, the AI flies straight ahead 500 units.
            wpAIControl.SetTarget(transform.position + transform.forward * 500);
        }
        if (wpController != null) wpController.QuickStart();
    }




    void Update()
    {
        // Carpet bombing sets flyOffMap, which stops all further logic while the aircraft leaves
        // and waits to be destroyed.
        if (!runtimeEnabled) return;
        if (flyOffMap) return;
        if (targetCooldown > 0f) targetCooldown -= Time.deltaTime;

        // bomb drop timer
        if (bombDropTimer > 0f) bombDropTimer -= Time.deltaTime;

        if(requiredUnitIndex != -1)
        {
            // if the unit we rely on to function is not there, immobilize the aircraft
            if (places[requiredUnitIndex].unit == null)
            {
                Immobilize();
                return;
            }



            // if the specific unit is not ai, he is player controlled
            if (places[requiredUnitIndex].unitAI == null)
            {
                if (vct != null && !vct.enabled) vct.enabled = true;
                return;
            }

            // Cooldown stays 0 during an approach, so the target position is refreshed every frame
            // and follows a moving target; targets without ITargeting are ignored.
            if (places[requiredUnitIndex].unitAI.Target != null && targetCooldown <= 0f)
            {
                ITargeting targetInfo = places[requiredUnitIndex].unitAI.Target.GetComponent<ITargeting>();
                if(targetInfo != null)
                {
                    if(!isZeppelin)
                    {
                        if (!UClassificationHelper.HasFlag(targetInfo.CurrentClassification, UClassification.Is_Air_Vehicle))
                        {
                            // Ground targets are approached at fly height above the target's own
                            // height.
                            currentTargetPos = places[requiredUnitIndex].unitAI.Target.transform.position + Vector3.up * defaultFlyHeight;
                            wpAIControl.SetTarget(currentTargetPos);
                            attackTarget = true;
                            targetCooldown = 0f;

                            isGroundTarget = true;
                            isAirTarget = false;
                        }
                        else
                        {
                            // Air targets are chased at their actual position.
                            currentTargetPos = places[requiredUnitIndex].unitAI.Target.transform.position; ;
                            wpAIControl.SetTarget(currentTargetPos);
                            attackTarget = true;
                            targetCooldown = 0f;
                            isGroundTarget = false;
                            isAirTarget = true;
                        }
                    }
                    else
                    {
                        // A zeppelin treats every target as a ground target, at absolute height
                        // defaultFlyHeight.
                        currentTargetPos = places[requiredUnitIndex].unitAI.Target.transform.position;
                        currentTargetPos.y = defaultFlyHeight;
                        zController.TargetPos = currentTargetPos;
                        attackTarget = true;
                        targetCooldown = 0f;
                        isGroundTarget = true;
                        isAirTarget = false;
                    }

                }
            }



            float dis = Mathp.FlatDistance(currentTargetPos, transform.position);
            if (attackTarget && targetCooldown <= 0f)
            {


                // Ends the run at distance 77 for ground targets or 152 for air targets, then
                // starts the 5-second cooldown.
                if (isGroundTarget ? dis < 77f : dis < 152f)
                {
                    // calc escape vector

                    attackTarget = false;
                    targetCooldown = 5f;
                    if (!isZeppelin)
                    {
                        if (isGroundTarget)
                        {
                            // The escape point lies 1000 units past the target in the flattened
                            // approach direction, at 1.5 times fly height, e.g. 52.5 for 35.
                            Vector3 escapedir = currentTargetPos - transform.position;
                            Vector3 nor = escapedir.normalized;
                            nor.y = 0f;
                            Vector3 getAwayThere = transform.position + nor * 1000f;
                            getAwayThere.y = defaultFlyHeight + defaultFlyHeight * 0.5f;
                            wpAIControl.SetTarget(getAwayThere);

                        }
                        else if (isAirTarget && zController != null)
                        {
                            zController.TargetPos = transform.position + (Random.value < 0.5f ? transform.right : -transform.right) * 1000f;
                        }
                    }

                }
            }




            // Drops bombs within 15 units (planes) or 7.5 (zeppelins). The distance uses the last
            // stored target point, so drops can continue during the escape cooldown.
            if (isGroundTarget && dis < (!isZeppelin ? 15f : 7.5f) && bombDropTimer <= 0f)
            {
                if(data != null && data.dropCarpet)
                {
                    // Carpet mode: drop everything, fly 2000 units ahead and destroy the aircraft
                    // 15 s later.
                    flyOffMap = true;
                    StartCoroutine(DropAllBombs());
                    if (wpAIControl != null)
                    {
                        wpAIControl.SetTarget(transform.position + transform.forward * 2000f);
                    }

                    this.SuperInvoke(delegate
                    {
                        if (this.gameObject != null)
                        {
                            Destroy(this.gameObject);
                        }
                    }, 15f);
                    return;
                }




                bombDropTimer = !isZeppelin ? 0.1f : 6.5f;
                DropBomb(this.currentTargetPos);
            }
            // Guns fire only within 300 units and when the target is less than 25 degrees off the
            // nose.
            if(isAirTarget && dis < 300f)
            {
                Vector3 dir = (currentTargetPos - transform.position);
                bool aimingAt = Vector3.Angle(dir.normalized, transform.forward) < 25f;
                if(aimingAt)
                {
                    for (int i = 0; i < modernWeapons.Length; i++)
                    {
                        modernWeapons[i].Shoot(false, dir.normalized, Vector3.zero);
                    }
                }
                
            }
        }
    }

    bool flyOffMap;
    /// <summary>
    /// The count is taken once, then one bomb drops each time after one frame plus about 0.1 s.
    /// </summary>
    IEnumerator DropAllBombs()
    {        
        int total = bombDropJobs.Count;
        for(int i = 0; i < total; i++)
        {
            DropBomb();
            yield return null;

            float waitTime = 0.1f;
            while (waitTime > 0f)
            {
                waitTime -= Time.deltaTime;
                yield return null;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Takes the front job even if its bomb can no longer be produced, so such a job is simply
    /// lost.
    /// </summary>
    public void DropBomb(Vector3 currentTarget = default(Vector3))
    {

        if (bombDropJobs.Count == 0) return;
        BombDropJob job = bombDropJobs[0];
        bombDropJobs.RemoveAt(0);
        if (job != null)
        {
            GameObject bomb = null;

            // check if we need to spawn, otherwhise its already spawned
            if (job.needToSpawn && job.bomb != null)
            {
                // Hidden bombs are created from the prefab at invisibleBombPoint.
                bomb = Instantiate(job.bomb);
                bomb.transform.position = invisibleBombPoint.position;
            }
            else if (!job.needToSpawn)
            {
                bomb = job.bomb;
                // Visible bombs are detached from their spawn point so they fall freely.
                if (bomb != null) bomb.transform.SetParent(null);
            }
            if (bomb == null) return;

            Collider bombCol = bomb.GetComponent<Collider>();
            for (int j = 0; j < ownColliders.Length; j++)
            {
                Physics.IgnoreCollision(ownColliders[j], bombCol, true);
            }

            Rigidbody bombRb = bomb.GetComponent<Rigidbody>();
            bombRb.isKinematic = false;
            bombRb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            bombRb.useGravity = true;
            // After 0.25 s a Grenade is armed, and any other bomb gets a Drop message with the
            // aircraft's velocity.
            this.SuperInvoke(delegate {

                if (bomb.GetComponent<Grenade>() != null)
                {
                    bomb.GetComponent<Grenade>().deactivated = false;
                }
                else 
                {
                    bomb.SendMessage("Drop", this.gameObject.GetComponent<Rigidbody>().velocity);
                }
            }, 0.25f);
        }
    }

    /// <summary>
    /// Stops motion and sound by disabling every controller, rotor and the engine audio; components
    /// are disabled, not removed.
    /// </summary>
    [ContextMenu("Immobilize")]
    public void Immobilize()
    {
        if (wpController)
        {
            wpController.Immobilize();
            wpController.enabled = false;
        }
        if (wpAIControl)
        {
            wpAIControl.enabled = false;
        }
        if (zController)
        {
            zController.enabled = false;
        }
        for (int i = 0; i < rotors.Length; i++)
        {
            rotors[i].enabled = false;
        }
        if (planeAudioSource != null) planeAudioSource.Stop();
    }

    /// <summary>
    /// Frees the first seat whose unit is tagged ControlledPlayer; if it was the required seat,
    /// Update then immobilizes the aircraft.
    /// </summary>
    public void RemovePlayer()
    {
        for (int i = 0; i< places.Length; i++)
        {
            if(places[i].unit != null && places[i].unit.CompareTag("ControlledPlayer"))
            {
                places[i].unit = null;
                places[i].unitAI = null;
                break;
            }
        }
    }



    void OnCollisionEnter(Collision col)
    {
        // Hits with another aircraft explode this one only when the other has a different root,
        // which excludes its own parts.
        if (!immobilized && col.transform.tag == "WarPlane" && col.transform.root != transform.root)
        {
            ExplodePlane();
        }

        if (System.Array.IndexOf(this.collisionTags, col.transform.tag) != -1)
        {
            ExplodePlane();
        }
    }

    /// <summary>
    /// Breaks the aircraft apart: kills the crew, turns collider-bearing children into timed
    /// physics debris and destroys the root.
    /// </summary>
    void ExplodePlane()
    {
        // Read before any part is detached, so all debris inherits the aircraft's velocity.
        Vector3 force = gameObject.GetComponent<Rigidbody>().velocity;

        if (collidersToDestroyOnExplode != null)
        {
            for (int i = 0; i < collidersToDestroyOnExplode.Length; i++)
            {
                if (collidersToDestroyOnExplode[i] != null)
                {
                    collidersToDestroyOnExplode[i].enabled = false;
                    Destroy(collidersToDestroyOnExplode[i]);
                }
            }
        }

        // detach children with collider and add rigidbody

        for (int i = 0; i < places.Length; i++)
        {
            if (places[i].unit != null)
            {
                // Crew are detached first so destroying the aircraft does not destroy them with
                // it.
                places[i].unit.transform.SetParent(null);
                HealthComponent h = places[i].unit.GetComponent<HealthComponent>();
                if(h != null)
                {
                    h.ForceKill();
                }
            }
        }


        int totalChildren = transform.childCount;
        Transform child = null;
        // Goes backwards because SetParent(null) removes a child and shifts the indices of later
        // ones.
        for (int i = totalChildren - 1; i >= 0; i--)
        {
            child = transform.GetChild(i);
            // Only direct children with a collider of their own become debris; the rest are
            // destroyed with the aircraft.
            if (child.GetComponent<Collider>() != null)
            {
                Rigidbody childRb = child.gameObject.AddComponent<Rigidbody>();
                childRb.velocity = force;
                childRb.interpolation = RigidbodyInterpolation.Interpolate;

                if(isZeppelin && child.name == "Zeppelin")
                {
                    // The zeppelin hull gets a heavy mass and strong damping.
                    childRb.mass = 2000f;
                    childRb.drag = 3f;
                    childRb.angularDrag = 5f;
                }

                child.SetParent(null);
                Destroy(child.gameObject, Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
            }
        }
        Destroy(gameObject);
        
    }



    /// <summary>
    /// One queued drop. With needToSpawn true, bomb is a prefab to instantiate; otherwise it is the
    /// instance already on a spawn point.
    /// </summary>
    public class BombDropJob
    {
        public bool needToSpawn;

        public GameObject bomb;
        public int id;
        public string name;

        public BombDropJob(bool needToSpawn, GameObject bomb, int id, string name)
        {
            this.needToSpawn = needToSpawn;
            this.bomb = bomb;
            this.id = id;
            this.name = name;

        }
    }
}
