/*
 * Runs one ship in each frame of a running custom battle. It ticks the four side cooldowns and
 * takes over a path that MovementGrid2D's worker delivered through UpdatePath. Then it follows
 * player input or runs AIUpdate, and finally sets the wave height and passes the pose to its
 * cannons. AIUpdate fights the Ship behind the Transform given to UpdateTarget: it fires the side
 * that ship lies on, ropes the two together when boarding is on, and otherwise closes in or turns
 * broadside. Without an enemy, once crew and a coast node are set, it sails to the coast and
 * ShipLanded puts the crew ashore.
 */
using System.Collections.Generic;
using AncientWarfare3.ShipMovement;
using UnityEngine;
using ShipBehaviour = CustomBattleData.CustomBattleObject.ShipBehaviour;

// A sailing ship. It sails the paths MovementGrid2D finds for it, fights the enemy ship ShipTargetManager hands it
// with the cannons on the side facing it, boards it over ropes, and brings the units on its deck to the coast.
public class Ship : MonoBehaviour
{
    // also the index into cooldown and lastCooldown
    public enum CannonDirection
    {
        Front,
        Left,
        Right,
        Back
    }

    public static List<Ship> AllShips = new List<Ship>();
    /// <summary>
    /// Hands out Priority in creation order; nothing here resets it, so values keep growing across
    /// scenes.
    /// </summary>
    private static int priorityCounter;

    [Header("Parts")]
    public ShipCannon[] cannons;
    public ShipJumpOffPoint[] jumpOffPoints;
    public Transform frontEndTransform;
    public Transform backEndTransform;
    public LineRenderer ropePrefab;

    [Header("Movement")]
    public float rotationRadius = 15f;
    public float speed = 4f;
    public float rotationSpeed = 10f;

    [Header("Waves")]
    public float wave_defaultYPos;
    public float waveHeight = 0.25f;
    public float waveSpeed = 0.5f;

    [Header("Combat")]
    public float attackRange = 80f;
    // reload time with full and with no experience
    public Vector2 reloadTimeRange = new Vector2(8f, 16f);
    public float boardingDistance = 6f;
    public float ropeDuration = 2f;

    [HideInInspector] public Unit unit;
    [HideInInspector] public bool isLoadingMode;
    /// <summary>
    /// Lerp factor for the reload time in Fire: at 0.5, with the default range (8, 16), a side
    /// reloads in Lerp(16, 8, 0.5) = 12 seconds.
    /// </summary>
    [HideInInspector] public float experience = 0.5f;
    [HideInInspector] public ShipBehaviour.ShipBehaviourType behaviourType;
    [HideInInspector] public ShipBehaviour.ProjectileType projectileType;
    [HideInInspector] public ShipBehaviour.BoardingBehaviourType boardingType;
    /// <summary>
    /// Set in each running Update to the move since the last one, wave bob included.
    /// </summary>
    [HideInInspector] public Vector3 positionDelta;
    /// <summary>
    /// Seconds until each side may fire again, indexed by CannonDirection; lastCooldown keeps the
    /// full reload last set for each side, starting at 1.
    /// </summary>
    [HideInInspector] public float[] cooldown = new float[4];
    [HideInInspector] public float[] lastCooldown = { 1f, 1f, 1f, 1f };
    [HideInInspector] public GameObject playerCaptain;

    private MovementGrid grid;
    private Vector3 currentPos, lastPos;
    private Node2D coastTarget;
    private Transform target;
    /// <summary>
    /// The path worker writes newPath under pathLock; path is only read and trimmed on the main
    /// thread.
    /// </summary>
    private List<Vector3> path, newPath;
    private readonly object pathLock = new object();
    private bool hasNewPath, registered, landed, pathfindingEnabled;
    /// <summary>
    /// Seconds until SailTo asks for a new path; 0 makes the next call ask at once.
    /// </summary>
    private float pathTimer;
    private readonly List<MovementAgent> crew = new List<MovementAgent>();

    private ShipRopeAnimator rope;
    private Ship ropeShip;
    private Transform ropeStart, ropeEnd;
    private readonly List<GameObject> ropes = new List<GameObject>();

    public int Priority { get; private set; }
    /// <summary>
    /// Only gates forward motion in Steer: the AI still turns, and player input moves the ship
    /// regardless.
    /// </summary>
    public bool MovementAllowed { get; set; } = true;
    // cached, read by the path finding thread
    public Vector3 CurrentPos => currentPos;
    public bool HasCoastTarget => coastTarget != null;
    public Node2D CoastTargetNode => coastTarget;
    public bool IsPlayerControlled => playerCaptain != null;

    private void Awake()
    {
        unit = gameObject.GetComponent<Unit>();
        grid = gameObject.GetComponent<MovementGrid>();
        // Priority is also the phase of the wave bob in Update, so ships created one after another
        // bob out of step.
        Priority = priorityCounter++;
        currentPos = lastPos = transform.position;
        AllShips.Add(this);
    }

    private void Start()
    {
        Material material = unit.unitType == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
        for (int i = 0; i < cannons.Length; i++)
        {
            cannons[i].Init();
            cannons[i].PrepareControlUnit(material, unit.unitType);
        }
    }

    // Called by MovementGrid2D's worker thread; the path is taken over in Update.
    public void UpdatePath(List<Vector3> path)
    {
        lock (pathLock)
        {
            newPath = path;
            hasNewPath = true;
        }
    }

    public void SetCoastTarget(Node2D node)
    {
        // Resetting the timer makes the next SailTo request a path to the new node at once.
        coastTarget = node;
        pathTimer = 0f;
    }

    public void UpdateTarget(Transform target)
    {
        this.target = target;
    }

    // A unit's agent was set on this ship's grid: the ship has units to bring to the coast.
    public void EnablePathfindingIfNotEnabled(MovementAgent agent)
    {
        // Each agent is kept only once. pathfindingEnabled is never cleared here, so the coast run
        // stays on once any unit has been set on the grid.
        if (!crew.Contains(agent))
        {
            crew.Add(agent);
        }
        pathfindingEnabled = true;
    }

    // The ship reached the coast: it stops and its units leave it over the jump off points facing land.
    public void ShipLanded()
    {
        // Runs once: after landing, Update no longer calls AIUpdate.
        if (landed)
        {
            return;
        }
        landed = true;
        path = null;

        List<Vector3> groundPoints = new List<Vector3>();
        for (int i = 0; i < jumpOffPoints.Length; i++)
        {
            ShipJumpOffPoint p = jumpOffPoints[i];
            // Casts straight down onto the TerrainPlane layer from a point raised by height and
            // pushed forward by forwardDistance; a point with no ground below it is marked
            // unavailable.
            p.available = Physics.Raycast(p.transform.position + p.transform.up * p.height + p.transform.forward * p.forwardDistance, Vector3.down, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane"));
            if (p.available)
            {
                p.groundPoint = hit.point;
                groundPoints.Add(hit.point);
            }
        }

        for (int i = 0; i < crew.Count; i++)
        {
            if (crew[i] == null)
            {
                continue;
            }
            crew[i].enabled = false;
            AI ai = crew[i].GetComponent<AI>();
            if (ai != null)
            {
                ai.isOnShip = false;
            }

            // Picks the ground point nearest to the unit. If no point found ground, the unit stays
            // where it is, with its agent still disabled.
            int nearest = -1;
            for (int j = 0; j < groundPoints.Count; j++)
            {
                if (nearest == -1 || Vector3.Distance(crew[i].transform.position, groundPoints[j]) < Vector3.Distance(crew[i].transform.position, groundPoints[nearest]))
                {
                    nearest = j;
                }
            }
            if (nearest != -1)
            {
                crew[i].transform.position = groundPoints[nearest];
            }
        }
        crew.Clear();
    }

    public void ResetPlayerCaptain()
    {
        playerCaptain = null;
        if (HUD.Instance != null)
        {
            HUD.Instance.HideShipPanel();
        }
    }

    private void Update()
    {
        // Outside a running custom battle, or while loading, only the cached positions follow the
        // transform: there is no cooldown, movement or cannon update.
        if (!GameManager.IsCustomBattleRuntime || isLoadingMode)
        {
            currentPos = lastPos = transform.position;
            return;
        }

        // One-time setup on the first running frame; without a grid it is still marked done and is
        // not retried.
        if (!registered)
        {
            registered = true;
            if (grid != null)
            {
                for (int i = 0; i < cannons.Length; i++)
                {
                    cannons[i].RegisterControlUnit(grid);
                }
                for (int i = 0; i < jumpOffPoints.Length; i++)
                {
                    jumpOffPoints[i].Init(grid);
                }
            }
        }

        // Cooldowns run on scaled game time.
        float t = Time.deltaTime;
        for (int i = 0; i < cooldown.Length; i++)
        {
            cooldown[i] = Mathf.Max(0f, cooldown[i] - t);
        }

        lock (pathLock)
        {
            if (hasNewPath)
            {
                path = newPath;
                hasNewPath = false;
            }
        }

        if (IsPlayerControlled)
        {
            // Under player control, Horizontal turns the ship and Vertical only drives it forward,
            // because Clamp01 drops reverse; Q and E fire the left and right sides.
            transform.Rotate(0f, Input.GetAxis("Horizontal") * rotationSpeed * t, 0f, Space.World);
            transform.position += FlatForward * (Mathf.Clamp01(Input.GetAxis("Vertical")) * speed * t);
            if (Input.GetKeyDown(KeyCode.Q)) Fire(CannonDirection.Left);
            if (Input.GetKeyDown(KeyCode.E)) Fire(CannonDirection.Right);
            if (HUD.Instance != null) HUD.Instance.ShowShipPanel(this);
        }
        else if (!landed)
        {
            AIUpdate(t);
        }

        Vector3 pos = transform.position;
        // The height is rewritten every frame, so no movement changes it; with waveHeight 0.25 the
        // ship stays within 0.25 of wave_defaultYPos.
        pos.y = wave_defaultYPos + Mathf.Sin(Time.time * waveSpeed + Priority) * waveHeight;
        transform.position = pos;
        positionDelta = pos - lastPos;
        currentPos = lastPos = pos;

        for (int i = 0; i < cannons.Length; i++)
        {
            if (cannons[i] != null)
            {
                cannons[i].PositionChanged(pos);
                cannons[i].RotationChanged(transform.eulerAngles);
            }
        }
    }

    private void AIUpdate(float t)
    {
        // An enemy exists only under the Attack behaviour and when the target has a Ship;
        // otherwise the coast run below is used.
        Ship enemy = target != null && behaviourType == ShipBehaviour.ShipBehaviourType.Attack ? target.GetComponent<Ship>() : null;
        if (enemy != null)
        {
            Vector3 local = transform.InverseTransformPoint(enemy.transform.position);
            float dist = Mathp.FlatDistance(transform.position, enemy.transform.position);
            if (dist <= attackRange)
            {
                // Fires the side the enemy lies on in local space: at local (-10, 0, 4), |x| >=
                // |z| and x < 0 give Left, and ties go to Left or Right. Fire itself rejects a
                // side that is still reloading.
                Fire(Mathf.Abs(local.x) >= Mathf.Abs(local.z) ? (local.x < 0f ? CannonDirection.Left : CannonDirection.Right) : (local.z > 0f ? CannonDirection.Front : CannonDirection.Back));
            }

            // boarding holds the ships together
            if (boardingType == ShipBehaviour.BoardingBehaviourType.On && Board(enemy, dist))
            {
                return;
            }

            // Closes in beyond half the attack range (40 with the default 80) and turns broadside
            // inside it.
            if (dist > attackRange * 0.5f)
            {
                SailTo(enemy.transform.position, t);
            }
            else
            {
                // turn the broadside to the enemy
                Vector3 side = Vector3.Cross(Vector3.up, enemy.transform.position - transform.position);
                // Of the two perpendiculars, keeps the one ahead of the current heading, so the
                // ship turns the short way.
                if (Vector3.Dot(side, transform.forward) < 0f) side = -side;
                Steer(transform.position + side, t);
            }
        }
        else if (coastTarget != null && pathfindingEnabled)
        {
            // Counts as landed within half the rotationRadius, 7.5 with the default 15.
            if (Mathp.FlatDistance(transform.position, coastTarget.GlobalPosition) < rotationRadius * 0.5f)
            {
                ShipLanded();
            }
            else
            {
                SailTo(coastTarget.GlobalPosition, t);
            }
        }
    }

    // Follows the path to goal, asking MovementGrid2D for a new one every two seconds.
    private void SailTo(Vector3 goal, float t)
    {
        pathTimer -= t;
        if (pathTimer <= 0f && MovementGrid2D.Instance != null)
        {
            pathTimer = 2f;
            // The job starts at currentPos, the cached position the worker thread reads.
            MovementGrid2D.Instance.AddJob(new MovementGrid2D.MovementGrid2DJob(this, currentPos, goal));
        }

        Vector3 pos = transform.position;
        // drop the points reached and those behind the ship (a path may start where the ship was)
        while (path != null && path.Count > 0 &&
            (Mathp.FlatDistance(pos, path[0]) < 3f || (path.Count > 1 && Mathp.FlatDistance(pos, path[1]) < Mathp.FlatDistance(path[0], path[1]))))
        {
            path.RemoveAt(0);
        }
        // Heads for the goal itself until a path arrives, and again once the path is used up.
        Steer(path != null && path.Count > 0 ? path[0] : goal, t);
    }

    private void Steer(Vector3 point, float t)
    {
        Vector3 dir = point - transform.position;
        dir.y = 0f;
        // Skips a point under 0.1 units away, where LookRotation would get a zero vector.
        if (dir.sqrMagnitude < 0.01f)
        {
            return;
        }
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), rotationSpeed * t);
        if (MovementAllowed)
        {
            // Speed scales with how well the ship faces the point, never below 20%: facing 90
            // degrees off gives a dot of 0, clamped to 0.2 × speed.
            transform.position += FlatForward * (Mathf.Clamp(Vector3.Dot(FlatForward, dir.normalized), 0.2f, 1f) * speed * t);
        }
    }

    private Vector3 FlatForward
    {
        get
        {
            Vector3 f = transform.forward;
            f.y = 0f;
            return f.normalized;
        }
    }

    private void Fire(CannonDirection side)
    {
        int index = (int)side;
        if (cooldown[index] > 0f)
        {
            return;
        }

        bool fired = false;
        for (int i = 0; i < cannons.Length; i++)
        {
            // Only prepared cannons on that side fire, each after a random delay of up to half a
            // second.
            if (cannons[i] != null && cannons[i].direction == side && cannons[i].IsPrepared)
            {
                cannons[i].projectileType = projectileType;
                cannons[i].ShootDelayed(Random.Range(0f, 0.5f));
                fired = true;
            }
        }
        // The cooldown starts only if some cannon fired, so a side with none ready tries again
        // next frame.
        if (fired)
        {
            lastCooldown[index] = cooldown[index] = Mathf.Lerp(reloadTimeRange.y, reloadTimeRange.x, experience);
        }
    }

    // Throws a rope from the closest pair of jump off points and links both grids once it lands.
    // Returns true while the ships are tied together.
    private bool Board(Ship enemy, float dist)
    {
        // A rope thrown to another ship is given up; its line object stays in ropes.
        if (rope != null && ropeShip != enemy)
        {
            rope = null;
        }
        if (grid == null || enemy.grid == null)
        {
            return false;
        }
        if (rope == null)
        {
            // Already linked: the ships stay tied.
            if (MovementGrid.GridsConnected(grid, enemy.grid))
            {
                return true;
            }
            // Gives up if the ships are too far apart (15 + 15 + 6 = 36 with the defaults) or the
            // enemy is already throwing its rope to this ship, so the two never rope each other at
            // once.
            if (dist > rotationRadius + enemy.rotationRadius + boardingDistance || enemy.ropeShip == this)
            {
                return false;
            }

            float best = float.PositiveInfinity;
            for (int i = 0; i < jumpOffPoints.Length; i++)
            {
                for (int j = 0; j < enemy.jumpOffPoints.Length; j++)
                {
                    float d = Vector3.Distance(jumpOffPoints[i].transform.position, enemy.jumpOffPoints[j].transform.position);
                    // Only pairs whose points both have a node on their grid can be linked.
                    if (d < best && jumpOffPoints[i].OwnNode != null && enemy.jumpOffPoints[j].OwnNode != null)
                    {
                        best = d;
                        ropeStart = jumpOffPoints[i].transform;
                        ropeEnd = enemy.jumpOffPoints[j].transform;
                    }
                }
            }
            if (float.IsPositiveInfinity(best))
            {
                return false;
            }

            LineRenderer lr = ropePrefab != null ? Instantiate(ropePrefab) : new GameObject("ShipRope").AddComponent<LineRenderer>();
            ropes.Add(lr.gameObject);
            rope = new ShipRopeAnimator(lr, ropeDuration);
            ropeShip = enemy;
        }

        // Each frame the rope follows both moving ends. At full progress, each grid gets a link to
        // the other and the pair is recorded as connected.
        rope.Update(ropeStart.position, ropeEnd.position);
        if (rope.Progress >= 1f)
        {
            Node a = ropeStart.GetComponent<ShipJumpOffPoint>().OwnNode;
            Node b = ropeEnd.GetComponent<ShipJumpOffPoint>().OwnNode;
            grid.AddInterGridLink(new InterGridLink { originGrid = grid, targetGrid = enemy.grid, originNode = a, targetNode = b });
            enemy.grid.AddInterGridLink(new InterGridLink { originGrid = enemy.grid, targetGrid = grid, originNode = b, targetNode = a });
            MovementGrid.connectedGrids.Add((grid, enemy.grid));
            // Clearing the rope makes the next call find the grids connected and return true at
            // once.
            rope = null;
            ropeShip = null;
        }
        return true;
    }

    private void OnDestroy()
    {
        AllShips.Remove(this);
        if (grid != null)
        {
            MovementGrid.RemoveConnectedGrid(grid);
        }
        for (int i = 0; i < ropes.Count; i++)
        {
            if (ropes[i] != null)
            {
                Destroy(ropes[i]);
            }
        }
    }
}
