/*
 * Runs a round-based arena survival mode. Start builds navigation data, lighting and a crowd of
 * fans. PrepareGame then picks the enemy units and support items the chosen era allows, spawns the
 * player, and wires up the menus and the kill counter. EndRound fills a queue of random enemy ids
 * and scales gates, wave size and spawn interval from per-difficulty tables, and Update spawns
 * that queue one unit per interval through a random open gate. Once the queue is empty and no
 * enemies remain, Update calls EndRound again, so rounds repeat.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

public class GladiatorArena : MonoBehaviour {


    [Header ("Environment")]
    public RandomEnvironmentGenerator environmentGenerator;
    public GladiatorArenaEndGamePanel endGamePanel;

    public HUD hud;

    [Header ("OwnComponents")]
    public MeshFilter placesMeshFilter;
    public GladiatorArenaGate[] gates;
    public Transform[] dropSpawnPoints;

    [Header ("Prefab")]
    public GameObject[] fanPrefabs;

    /// <summary>
    /// World-space seat positions taken from the places mesh, each position stored once; CreateFans
    /// removes one for every fan it places.
    /// </summary>
    private List<Vector3> places = new List<Vector3> ();
    /// <summary>
    /// Filled by PrepareGame; EndRound picks random entries from it, so it must hold at least one
    /// id before the first EndRound.
    /// </summary>
    private List<int> allowedUnitIds = new List<int> ();
    private List<int> allowedSupportIds = new List<int> ();

    /// <summary>
    /// Enemy ids still to spawn in the current round; Update dequeues one per spawn interval.
    /// </summary>
    private Queue<int> unitsToSpawnThisRound = new Queue<int>();

    /// <summary>
    /// Each fan takes a distinct seat, so the places mesh must yield at least this many unique
    /// vertex positions.
    /// </summary>
    private const int fanAmount = 1500;

    /// <summary>
    /// Set by PrepareGame from the equipment entries named Medikit and Ammokit; they stay 0 if no
    /// entry matches.
    /// </summary>
    private int medPackId;
    private int ammoPackId;
    private int kills;
    private float spawnTimer;
    private int round;
    private int unitSpawnAmount;
    private int openGates;
    /// <summary>
    /// Positive while waiting between rounds; spawning is paused until it counts down to zero.
    /// </summary>
    private float nextRoundTimer;
    public int Kills => kills;
    public int Round => round;

    private float currentSpawnRate;
    private int difficulty;

    /// <summary>
    /// Per-difficulty tables, each indexed by the difficulty cast to int. Example for index 1: 2
    /// gates at start with one more every 3 rounds up to 4, and 3 units per round growing by 2 to a
    /// cap of 25. The spawn interval starts at 2 s and shrinks by 0.1 to 0.5 s, with 6 s between
    /// rounds.
    /// </summary>
    private int[] startGates = new int[] { 1, 2, 3, 4 };
    private int[] openGateEveryXRounds = new int[] { 5, 3, 3, 1 };
    private int[] startUnitSpawnAmount = new int[] { 2, 3, 4, 5 };
    private int[] unitAmountIncreaseEachRound = new int[] { 1, 2, 3, 4 };
    private int[] unitLimit = new int[] { 15, 25, 30, 50 };
    private float[] startSpawnRate = new float[] { 3F, 2F, 1.2F, 1.0F };
    private float[] spawnRateDecreaseEachRound = new float[] { 0.1F, 0.1F, 0.1F, 0.1F };
    private float[] minSpawnRate = new float[] { 0.5F, 0.5F, 0.5F, 0.5F };
    private float[] timeBetweenRounds = new float[] { 7.5F, 6F, 5F, 5F };

    private void Start () {
        // Without settings from a menu, it falls back to Medium difficulty, a 0.5 fan balance and
        // the Medieval era.
        if (ArenaGameSettings.Current == null) {
            print("ArenaGameSettings.Current == null");
            ArenaGameSettings.Current = new ArenaGameSettings(ArenaGameSettings.ArenaDifficulty.Medium, 0.5F, Unit.UnitEra.Medieval, null);
        }

        new GameObject("LandMovementSystemManager").AddComponent<LandMovementSystemManager>();
        // GenerateNavigationData is an enumerator; the empty loop drives it to completion in this
        // frame, after which Current holds the result whose Item2 is registered for the unit
        // layer.
        var data = LandMovementSystemGenerator.GenerateNavigationData(LandMovementSystemLayer.Unit, 1f, new TerrainHeightmap(new List<Vector3>(), 0), 0f, 0.5f, 3.5f, 55);
        while (data.MoveNext());
        LandMovementSystemManager.Instance.AddData(LandMovementSystemLayer.Unit, data.Current.Item2);

        environmentGenerator.SetupLighting(0.65f, FogAmount.None, false);
        CreateFans (ArenaGameSettings.Current.fanBalance);
        // PrepareGame fills allowedUnitIds, which EndRound reads below, so this order must stay.
        PrepareGame ();

        difficulty = (int)ArenaGameSettings.Current.difficulty;
        currentSpawnRate = startSpawnRate[difficulty];
        openGates = startGates[difficulty];
        unitSpawnAmount = startUnitSpawnAmount[difficulty];

        // The first EndRound starts round 1 with the between-round countdown; no scaling happens
        // yet because round is not above 1.
        EndRound ();
    }

    private void Update () {
        // Between rounds the countdown runs, and when it crosses zero the player is told the round
        // is on.
        if (nextRoundTimer > 0F) {
            nextRoundTimer += -Time.deltaTime;
            if (nextRoundTimer <= 0F) {
                hud.ShowInfoMessage("Kill all units to end this round!", 2F);
            }
        } else {
            if (spawnTimer > 0F) {
                spawnTimer += -Time.deltaTime;
            } else if(unitsToSpawnThisRound.Count > 0) {
                int randomGate = UnityEngine.Random.Range(0, openGates);
                Vector3 spawnPoint = gates[randomGate].spawnPoints[UnityEngine.Random.Range(0, gates[randomGate].spawnPoints.Length)].position;

                GameObject newUnit = GameManager.unitDatabase.GetPrefabInstance(unitsToSpawnThisRound.Dequeue(), (int)Settings.playerType == (int)Unit.UnitType.Blue ? Unit.UnitType.Red : Unit.UnitType.Blue);
                newUnit.transform.position = spawnPoint;

                // Widens the AI's view and follow distance; a unit without an AI component is
                // still armed and registered below.
                try {
                    var unitAi = newUnit.GetComponent<AI>();
                    unitAi.fieldOfView = 360F;
                    unitAi.followDistance = 300F;
                } catch { }

                UnitArmorizer.ArmorizeUnit(newUnit);
                UnitManagerV2.Instance.AddUnit(newUnit.GetComponent<Unit>());
                // Resets the interval so the next unit waits currentSpawnRate seconds.
                spawnTimer = currentSpawnRate;
            } else {
                // With the queue empty, the round ends only once the enemy count reported by
                // UnitManagerV2 drops to zero or below.
                if (((int)Settings.playerType == 0 ? UnitManagerV2.Instance.RedAmount : UnitManagerV2.Instance.BlueAmount) <= 0) { //if all enemy's died
                    EndRound();
                }
            }
        }
    }

    private void EndRound () {
        // Starts the pause before the next round; the info message is deferred by SuperInvoke with
        // a delay of 2.
        nextRoundTimer = timeBetweenRounds[difficulty];
        this.SuperInvoke(() => hud.ShowInfoMessage("Next round will start in " + Mathf.RoundToInt(nextRoundTimer) + " seconds!", 2f), 2);
        round += 1;

        // The queue is filled with the current unitSpawnAmount before it grows below, so growth
        // shows one round later. With index 1, rounds 1 and 2 each get 3 units, round 3 gets 5 and
        // round 4 gets 7.
        unitsToSpawnThisRound.Clear();
        for (int i = 0; i < unitSpawnAmount; i++) {
            unitsToSpawnThisRound.Enqueue(allowedUnitIds[UnityEngine.Random.Range(0, allowedUnitIds.Count)]);
        }

        // Scaling and supply drops start from round 2.
        if (round > 1) {

            // Opens one more gate on rounds divisible by the table value, never past 4. With index
            // 1 starting at 2 gates, round 3 gives 3 and round 6 gives 4.
            if (openGates < 4 && (round % openGateEveryXRounds[difficulty] == 0)) {
                openGates++;
            }

            unitSpawnAmount += unitAmountIncreaseEachRound[difficulty];
            if (unitSpawnAmount > unitLimit[difficulty]) {
                unitSpawnAmount = unitLimit[difficulty];
            }

            currentSpawnRate -= spawnRateDecreaseEachRound[difficulty];
            if (currentSpawnRate < minSpawnRate[difficulty]) {
                currentSpawnRate = minSpawnRate[difficulty];
            }

            try {
                DropSupport();
            } catch { }

        }

        // Delays the first spawn of the new round by one interval after the countdown.
        spawnTimer = currentSpawnRate;

        // gates must hold at least openGates entries, at most 4; Activate leaves an already open
        // gate as it is.
        for (int i = 0; i < openGates; i++) {
            gates[i].Activate();
        }

        // Round progress is reported as a stat only for difficulty index 2 and above.
        if (difficulty >= 2) {
            SteamAchievements.Instance.MaxStat("ArenaRound", round);
            if (SteamAchievements.Instance.UpdateRequired) SteamAchievements.Instance.Store();
        }
    }

    private void DropSupport () {
        // Each drop delivers one ammo pack and one med pack, then an item from the era's support
        // list when that list has any.
        DropItem(ammoPackId);
        DropItem(medPackId);

        if (allowedSupportIds.Count > 0) {
            int amount = UnityEngine.Random.Range(1, 2);
            for (int i = 0; i < amount; i++) {
                DropItem(allowedSupportIds[UnityEngine.Random.Range(0, allowedSupportIds.Count)]);
            }
        }
    }

    private void DropItem (int id) {
        // The launch direction points horizontally from the drop point toward the arena's
        // transform, then gets an upward y of 0.25 to 0.35 and a speed factor of 10 to 15.
        // Example: a point at (10,0,0) relative to the arena gives (-1,0,0); with y 0.3 and force
        // 12 the velocity is (-12,3.6,0).
        Vector3 spawnPoint = dropSpawnPoints[UnityEngine.Random.Range(0, dropSpawnPoints.Length)].position;


        Vector3 diff = transform.position - spawnPoint;
        diff.y = 0F;
        diff.Normalize();

        diff.y = UnityEngine.Random.Range(0.25F, 0.35F);

        float force = UnityEngine.Random.Range(10F, 15F);

        GameObject support = UnityEngine.Object.Instantiate(GameManager.equipmentDatabase.GetPrefab(id));

        SupportEquipment itemUsedToArenaDrop = support.GetComponent<SupportEquipment>();
        Rigidbody itemRigidBody = support.GetComponent<Rigidbody>();

        // An item without a Rigidbody cannot be thrown, so it is discarded.
        if (itemRigidBody == null) {
            UnityEngine.Object.Destroy(support);
            return;
        }

        // SupportEquipment items reset themselves through ResetSupport; other items get their
        // physics set here to a free, gravity-driven state.
        if (itemUsedToArenaDrop != null) {
            itemUsedToArenaDrop.ResetSupport();
        } else {
            itemRigidBody.isKinematic = false;
            itemRigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            itemRigidBody.useGravity = true;
            itemRigidBody.constraints = RigidbodyConstraints.None;
        }

        itemRigidBody.position = spawnPoint;
        itemRigidBody.velocity = diff * force;
    }

    private void PrepareGame () {
        UnitEquipment.UnitEquipmentData weapons = null;
        // Keeps units in the selected era that have a prefab and equipment data and use no horse,
        // elephant or siege weapon. They must also carry none of the excluded AI or vehicle
        // components and not be blacklisted; in melee-only mode only those with Ancient_AI are
        // kept.
        foreach (UnitDatabase.UD_Unit unit in GameManager.unitDatabase.units) {
            if (unit.Prefab != null) {
                weapons = unit.equipmentData;
                if (unit.area == ArenaGameSettings.Current.unitEra &&
                   weapons != null && !weapons.useElephant && !weapons.useHorse && weapons.siegeWeaponPrefab == 0 &&
                   unit.Prefab != null &&
                   unit.Prefab.GetComponent<Zombie_AI>() == null &&
                   unit.Prefab.GetComponent<Vehicle>() == null &&
                   unit.Prefab.GetComponent<AirVehicle>() == null &&
                   unit.Prefab.GetComponent<Ladder_AI>() == null &&
                   unit.Prefab.GetComponent<Ship>() == null &&
                   unit.Prefab.GetComponent<Grenade_AI>() == null &&
                   unit.Prefab.GetComponent<Advanced_AI>() == null &&
                   !unit.blackListed) {

                    if (!ArenaGameSettings.Current.meleeOnly) {
                        allowedUnitIds.Add(unit.id);
                    } else if (unit.Prefab.GetComponent<Ancient_AI>() != null) {
                        allowedUnitIds.Add(unit.id);
                    }
                }
            }
        }

        // The player spawns at a fixed point with a 90° yaw and becomes the camera and HUD target.
        GameObject player = Armorizer.CreatePlayer(Settings.playerType, ArenaGameSettings.Current.equipmentData);
        player.transform.position = new Vector3(130, 3, 130);
        player.transform.rotation = Quaternion.Euler(0F, 90F, 0F);
        player.AddComponent<CameraTarget> ();
        hud.SetPlayer (player);

        // The HUD refresh from the player's weapon state is deferred by SuperInvoke with a delay
        // of 2.
        this.SuperInvoke(() => {
            var cht = player.GetComponent<CharacterHelpComponent>();
            player.GetComponent<CharacterHelpComponent>().UpdateHud(cht.currentModernWeapon, player.GetComponent<CharacterWeaponTracker>().support);
        }, 2);

        if (PauseMenu.Instance != null) {
            // Pause menu options: resume, reload this scene, or load the main menu.
            PauseMenu.Instance.Init(new Tuple<string, Action>[] {
                new Tuple<string, Action> ("Continue", () => {
                    PauseMenu.Instance.ShowHide ();
                }),
                new Tuple<string, Action> ("Retry", () => {
                    SceneManager.LoadScene ("GladiatorArena");
                }),
                new Tuple<string, Action> ("Main Menu", () => {
                    SceneManager.LoadScene ("MainMenu");
                })
            });
        }

        // Registers the player with the end-game panel, which offers a retry or a return to the
        // main menu.
        EndGamePanel.Instance.Init(player.GetComponent<Unit>(), false, 0, null, null, false, null, null, null, new Tuple<string, Sprite, Action, bool>[] {
            new Tuple<string, Sprite, Action, bool>("Retry", GameManager.ResourceReferences.eg_RetrySprite, () => {
                SceneManager.LoadScene ("GladiatorArena");
            }, true),
            new Tuple<string, Sprite, Action, bool>("Main Menu", GameManager.ResourceReferences.eg_HomeSprite, () => {
                SceneManager.LoadScene ("MainMenu");
            }, true)
        });
        // The player is registered with UnitManagerV2 before StartWork; enemies are added later in
        // Update.
        UnitManagerV2.Instance.AddUnit (player.GetComponent<Unit>());
        UnitManagerV2.Instance.gameType = UnitManagerV2.GameType.Default;
        UnitManagerV2.Instance.StartWork ();

        // Every killed unit not on the player's team raises kills, which the end-game panel shows.
        GameManager.Instance.onUnitKilled += (Unit.UnitType type) => {
            if (type != Settings.playerType) {
                kills++;
            }
        };

        // Scans the equipment once. Medikit and Ammokit record their ids, and Support or Grenade
        // items of this era or of all eras become candidates for random drops.
        foreach (EquipmentDatabase.ED_Object obj in GameManager.equipmentDatabase.objects) {
            if (obj.name == "Medikit") {
                medPackId = obj.id;
            } else if (obj.name == "Ammokit") {
                ammoPackId = obj.id;
            } else if (obj.era == ArenaGameSettings.Current.unitEra || obj.era == Unit.UnitEra.All) {
                if (obj.type == EquipmentDatabase.EquipmentType.Support || obj.type == EquipmentDatabase.EquipmentType.Grenade)
                    allowedSupportIds.Add(obj.id);
            }
        }
    }

    private void CreateFans (float balance) {
        // Seats are the vertices of the places mesh, moved to world space; identical positions are
        // added only once.
        Mesh meshData = placesMeshFilter.sharedMesh;

        var objectMatrix = placesMeshFilter.transform.localToWorldMatrix;

        Vector3[] vertices = meshData.vertices;
        for (int i = 0; i < vertices.Length; i++) {
            if (!places.Contains(objectMatrix.MultiplyPoint3x4(vertices[i]))) {
                places.Add(objectMatrix.MultiplyPoint3x4(vertices[i]));
            }
        }

        List<GameObject> redFans = new List<GameObject>();
        List<GameObject> blueFans = new List<GameObject>();

        // Each fan takes a random seat, which is then removed so no two fans share one; a jitter
        // of up to 0.2 on x and z offsets each fan from its seat.
        for (int i = 0; i < fanAmount; i++) {
            GameObject fan = Instantiate(fanPrefabs[UnityEngine.Random.Range(0, fanPrefabs.Length)]);
            int gI = UnityEngine.Random.Range(0, places.Count);
            Vector3 newPos = places[gI];
            newPos.x += UnityEngine.Random.Range(-0.2f, 0.2f);
            newPos.z += UnityEngine.Random.Range(-0.2f, 0.2f);

            fan.transform.position = newPos;
            places.RemoveAt(gI);

            // Faces the arena centre, then overrides x with -90° and adds 90° to the yaw.
            fan.transform.LookAt(gameObject.transform.position);
            fan.transform.rotation = Quaternion.Euler(-90F, fan.transform.rotation.eulerAngles.y + 90F, fan.transform.rotation.eulerAngles.z);

            // balance is the chance of a blue fan: with 0.5 about half are red, and with 0.8 about
            // 20% are red and 80% blue.
            Unit.UnitType type = UnityEngine.Random.value < 1 - balance ? Unit.UnitType.Red : Unit.UnitType.Blue;

            fan.GetComponent<MeshRenderer>().sharedMaterial = type == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
            fan.transform.SetParent(gameObject.transform);

            if (type == Unit.UnitType.Blue) {
                blueFans.Add(fan);
            } else {
                redFans.Add(fan);
            }
        }

        // Each team's fans are merged into combined objects, and each combined object gets its own
        // ArenaFanAnimation.
        var redCrowds = DynamicMeshCombiner.CombineObjects(redFans.ToArray(), gameObject, true, false, false, false, false, true);
        foreach (var combinedRedFans in redCrowds) {
            combinedRedFans.AddComponent<ArenaFanAnimation>();
        }

        var blueCrowds = DynamicMeshCombiner.CombineObjects(blueFans.ToArray(), gameObject, true, false, false, false, false, true);
        foreach (var combinedBlueFans in blueCrowds) {
            combinedBlueFans.AddComponent<ArenaFanAnimation>();
        }
    }
}
