/*
 * Builds a combat test scene from Inspector settings. Awake instantiates the HUD, optionally
 * spawns the player at playerSpawnPoint, sets audio volume and gravity, and hides the weapon
 * adjuster. Start sets up lighting, passes the player to the HUD, builds Unit-layer navigation
 * data and registers it, and optionally spawns one enemy per spawn point. At the end of Start,
 * useWeaponAdjuster decides whether the adjuster is shown. Backspace loads the MainMenu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using AncientWarfare3.ShipMovement;
using System;

public class TestingScene : MonoBehaviour
{
    [Header("Player")]
    public bool spawnPlayer = true;
    public Transform playerSpawnPoint;
    GameObject player;

    [Header("Enemies")]
    public bool spawnEnemies = true;
    public int enemyId;
    public Transform[] enemySpawnPoints;
    public Material enemyMaterial;

    [Header("Environment")]
    [Range(0f, 1f)] public float time = 0.675f;

    public bool useCustomGravity;
    public float customGravity = -9.81f;

    [Header("Other Systems")]
    public bool useWeaponAdjuster;
    public TestingSceneWeaponAdjuster weaponAdjuster;

    void Awake()
    {
        Instantiate(Resources.Load("Prefabs/HUD"));
        GameManager.SimulateCustomBattleRuntime();

        if (spawnPlayer)
        {
            // If spawnPlayer is false, player stays null, and Start still passes that null to
            // HUD.SetPlayer.
            player = Armorizer.CreatePlayer(Unit.UnitType.Blue, new EquipmentPanel.EquipmentPanelData());
            player.transform.position = playerSpawnPoint.position;
            player.transform.rotation = playerSpawnPoint.rotation;
        }

        AudioListener.volume = 0.35f;

        if (useCustomGravity)
            Physics.gravity = new Vector3(Physics.gravity.x, customGravity, Physics.gravity.z);

        // weaponAdjuster must be assigned even when useWeaponAdjuster is false, because it is
        // dereferenced here and again in Start.
        weaponAdjuster.gameObject.SetActive(false);

    }

    // Start is called before the first frame update
    void Start()
    {
        RandomEnvironmentGenerator.Instance.SetupLighting(time, FogAmount.Light, false);
        HUD.Instance.SetPlayer(player);
        GameManager.SimulateCustomBattleRuntime();
        CustomBattleRuntime.SimulateLoaded();

        // The generator yields (float, data) pairs. It is drained synchronously within this frame,
        // and Item2 of the final Current is taken as the navigation data built from an empty
        // heightmap.
        IEnumerator<(float, LandMovementSystemData)> navDesEnum = LandMovementSystemGenerator.GenerateNavigationData(LandMovementSystemLayer.Unit, 1f, new TerrainHeightmap(new List<Vector3>(0), 0), 0f, 0.5f, 3.5f, 55f, null, 0.1f);
        while (navDesEnum.MoveNext()) { }
        // Requires a LandMovementSystemManager in the scene; otherwise lmsm is null and the next
        // line throws.
        LandMovementSystemManager lmsm = FindObjectOfType<LandMovementSystemManager>();
        lmsm.AddData(LandMovementSystemLayer.Unit, navDesEnum.Current.Item2);

        if (spawnEnemies)
            for(int i = 0; i < enemySpawnPoints.Length; i++)
            {
                // Every enemy is of type enemyId on the Red side. Its AI attack and follow
                // distances are set to 0, it gets a land movement agent, and enemyMaterial
                // replaces its combined body material.
                GameObject unit = GameManager.unitDatabase.GetPrefabInstance(enemyId, Unit.UnitType.Red);
                UnitArmorizer.ArmorizeUnit(unit);
                unit.transform.position = enemySpawnPoints[i].position;
                unit.transform.rotation = enemySpawnPoints[i].rotation;
                AI ai = unit.GetComponent<AI>();
                ai.attackDistance = 0;
                ai.followDistance = 0;
                ai.AddLandMovementAgent();
                ai.GetComponent<LandMovementAgent>().fastNodeDetectionMode = false;
                unit.GetComponent<CharacterBodyParts>().combinedRenderer.sharedMaterial = enemyMaterial;
            }

        weaponAdjuster.gameObject.SetActive(useWeaponAdjuster);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            SceneManager.LoadScene("MainMenu");
        }
    }
}
