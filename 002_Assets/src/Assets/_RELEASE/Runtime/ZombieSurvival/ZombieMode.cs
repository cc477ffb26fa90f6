/*
 * Runs a zombie survival round: Init builds the spawn positions, spawns an initial wave of ten and
 * arms an optional countdown, after which Update spawns one zombie every respawnSpeed seconds
 * while UnitManagerV2.NoneAmount stays below 45. Spawn positions come from the given spawn
 * objects, or, when none are given, from 360 points on a circle around (150, 150) dropped onto the
 * TerrainPlane layer. When the countdown reaches zero and a player was set through SetPlayer, the
 * end panel shows a win. Update does nothing until Init has run and the battle has started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Steamworks.Data;

public class ZombieMode : MonoBehaviour
{
    public GameObject[] zombiePrefabs;
    /// <summary>
    /// Checked before each timed spawn; the ten spawns in Init do not check it.
    /// </summary>
    private const int maxZombies = 45;
    [HideInInspector]
    public float respawnSpeed = 3.0f;
    /// <summary>
    /// Filled by Init; SpawnZombie picks one uniformly at random for each zombie.
    /// </summary>
    private Vector3[] zombieSpawnPoints;    
    private Unit player;
    
    public static ZombieMode Instance { get; private set; }

    public const float redZoneRadius = 125f;

    float spawnTimer = 0;

    // end timer
    bool enableTimer;
    public bool EnableTimer => enableTimer;
    float timer;
    public float Timer => timer;
    /// <summary>
    /// Seconds elapsed since the battle started, counted only after Init; the HUD divides the
    /// remaining timer by it.
    /// </summary>
    float durationTime;
    public float DurationTime => durationTime;
    bool init = false;

    private void Awake()
    {
        Instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        if (!init)
            return;

        if (!CustomBattleRuntime.BattleStarted)
            return;

        durationTime += Time.deltaTime;

        // zombie spawning
        if (spawnTimer > 0)
        {
            spawnTimer -= Time.deltaTime;
        }
        else if (UnitManagerV2.Instance != null)
        {
            // The spawn timer resets only when a zombie is spawned, so at the cap this check
            // repeats every frame until the count drops.
            if (UnitManagerV2.Instance.NoneAmount < maxZombies)
            {
                spawnTimer = respawnSpeed;
                SpawnZombie();
            }
        }

        // time limit
        if (enableTimer)
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                // The win needs a registered player and is raised on every frame once the timer is
                // at or below zero.
                if (player != null)
                {
                    if (EndGamePanel.Instance != null)
                        EndGamePanel.Instance.EndGame("You won!", EndGamePanel.Instance.greenMaterial);
                }
            }
        }
    }
    public void Init(bool enableTimer, float time, List<GameObject> spawnPoints)
    {
        init = true;

        #region Zombie spawning based on circle (360) points
        if (spawnPoints == null || spawnPoints.Count == 0)
        {
            zombieSpawnPoints = new Vector3[360];

            // 360 points give one-degree steps; point i is (150 + 125 cos i°, 100, 150 + 125 sin
            // i°), so i = 0 gives (275, 100, 150).
            float angleStep = 360f / zombieSpawnPoints.Length;
            for (int i = 0; i < zombieSpawnPoints.Length; i++)
            {
                zombieSpawnPoints[i] = new Vector3(150f + redZoneRadius * Mathf.Cos(i * angleStep * Mathf.Deg2Rad), 100f, 150f + redZoneRadius * Mathf.Sin(i * angleStep * Mathf.Deg2Rad));

                // to find correct height
                RaycastHit hit;
                // Casts down up to 300 units from height 100 to snap the point onto the terrain; a
                // miss puts it at height 0.
                if (Physics.Raycast(zombieSpawnPoints[i], Vector3.down, out hit, 300f, LayerMask.GetMask("TerrainPlane")))
                {
                    zombieSpawnPoints[i].y = hit.point.y;
                }
                else
                {
                    zombieSpawnPoints[i].y = 0;
                }
            }
        }
        #endregion
        #region Zombie spawning based on points
        else
        {
            zombieSpawnPoints = new Vector3[spawnPoints.Count];
            for (int i = 0; i < spawnPoints.Count; i++)
            {
                // A null entry leaves its slot at Vector3.zero, which stays selectable as a spawn
                // point.
                if (spawnPoints[i] != null)
                {
                    zombieSpawnPoints[i] = spawnPoints[i].transform.position;
                }
            }
        }
        #endregion

        // initial spawn
        for (int i = 0; i < 10; i++)
        {
            SpawnZombie();
        }

        // The timer is armed only after the initial wave has been spawned.
        this.enableTimer = enableTimer;
        timer = time;
    }

    public void SetPlayer(Unit player, bool hungerThirst)
    {
        this.player = player;
        if (hungerThirst)
            player.gameObject.AddComponent<PlayerHungerThirstController>();
    }

    void SpawnZombie()
    {
        var go = Instantiate(zombiePrefabs[UnityEngine.Random.Range(0, zombiePrefabs.Length)]);
        // Prefab and spawn point are chosen independently at random.
        go.transform.position = zombieSpawnPoints[UnityEngine.Random.Range(0, zombieSpawnPoints.Length)];

        // Prefabs without an AI component are skipped by the empty catch; those with one get full
        // 360-degree vision.
        try
        {
            var zombieAI = go.GetComponent<AI>();
            zombieAI.fieldOfView = 360f;
        }
        catch { }

        UnitManagerV2.Instance.AddUnit(go.GetComponent<Unit>());
    }

}
