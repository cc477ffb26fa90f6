/*
 * Base class for game mode logic that owns every unit slot, spawns it, and respawns it after a
 * delay. The constructor expands the unit list into one slot per unit and can replace the spawn
 * points with points generated around team flags. Init must run before Update, because it sizes
 * the per-slot arrays and spawns every slot through RespawnUnit. Update then watches each slot: it
 * starts a timer when the unit dies and respawns the unit when the timer runs out. The player slot
 * (id -1) also waits for the respawn button. Subclasses decide placement through PlaceUnit and can
 * use the round-robin PlaceUnitAtSpawnPoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class GamemodeModule
{
	protected float respawnTime;

	private int redSpawnIndex;

	protected Vector3[] redSpawnPoints;

	private int blueSpawnIndex;

	protected Vector3[] blueSpawnPoints;

	private Unit[] currentUnits;

	private float[] respawnTimer;

	private bool[] respawnTimerActivation;

	/// <summary>
	/// One entry per unit to field, holding an id, a team and custom data. The index into this list
	/// is the slot index used by currentUnits, respawnTimer and respawnTimerActivation.
	/// </summary>
	protected List<Tuple<int, Unit.UnitType, CustomUnitCreator.CustomUnitData>> units = new List<Tuple<int, Unit.UnitType, CustomUnitCreator.CustomUnitData>>();

	protected bool init;

	protected bool hasPlayer;

	private EquipmentPanel.EquipmentPanelData playerData;

	private bool waitingForRespawnButton;

	private bool waitForRespawn;

	public bool WaitingForRespawnButton
	{
		get
		{
			return waitingForRespawnButton;
		}
	}

	/// <summary>
	/// Each input tuple's third item is a count, so an entry with count 3 adds three identical
	/// slots. When flags are given, the spawn points for that team are rebuilt around each non-null
	/// flag and shuffled, and the spawn point array passed in is replaced.
	/// </summary>
	public GamemodeModule(List<Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>> units, float respawnTime, Vector3[] redSpawnPoints, Vector3[] blueSpawnPoints, List<GameObject> blueSpawnFlags, List<GameObject> redSpawnFlags)
	{
		for (int i = 0; i < units.Count; i++)
		{
			for (int j = 0; j < units[i].item3; j++)
			{
				this.units.Add(new Tuple<int, Unit.UnitType, CustomUnitCreator.CustomUnitData>(units[i].item1, units[i].item2, units[i].item4));
			}
		}
		this.respawnTime = respawnTime;
		this.redSpawnPoints = redSpawnPoints;
		this.blueSpawnPoints = blueSpawnPoints;
		if (blueSpawnFlags != null && blueSpawnFlags.Count > 0)
		{
			List<Vector3> list = new List<Vector3>();
			for (int k = 0; k < blueSpawnFlags.Count; k++)
			{
				if (!(blueSpawnFlags[k] == null))
				{
					list.AddRange(CustomTerrain.Instance.GenerateSpawnPointsAroundPoint(blueSpawnFlags[k].transform.position, 15f, 48));
				}
			}
			this.blueSpawnPoints = list.ToArray();
			this.blueSpawnPoints = ArrayExtensions.ShuffleArray(this.blueSpawnPoints);
		}
		if (redSpawnFlags != null && redSpawnFlags.Count > 0)
		{
			List<Vector3> list2 = new List<Vector3>();
			for (int l = 0; l < redSpawnFlags.Count; l++)
			{
				if (!(redSpawnFlags[l] == null))
				{
					list2.AddRange(CustomTerrain.Instance.GenerateSpawnPointsAroundPoint(redSpawnFlags[l].transform.position, 15f, 48));
				}
			}
			this.redSpawnPoints = list2.ToArray();
			this.redSpawnPoints = ArrayExtensions.ShuffleArray(this.redSpawnPoints);
		}
	}

	public virtual void Init(EquipmentPanel.EquipmentPanelData playerData)
	{
		init = true;
		// Works on a clone so that disabling animals, siege weapons and vehicles does not change
		// the caller's data. The respawn canvas panel is given the caller's original data.
		this.playerData = (EquipmentPanel.EquipmentPanelData)playerData.Clone();
		this.playerData.DeactivateAnimals();
		this.playerData.DeactivateSiegeWeapons();
		this.playerData.DeactivateVehicles();
		if (RespawnCanvas.Instance != null)
		{
			RespawnCanvas.Instance.equipmentPanel.Init(playerData);
		}
		currentUnits = new Unit[units.Count];
		respawnTimer = new float[units.Count];
		respawnTimerActivation = new bool[units.Count];
		// For a ConquestModule, updateSpawnTickets is false while the initial spawn loop runs and
		// is set back to true after it.
		if (GetType() == typeof(ConquestModule))
		{
			((ConquestModule)(object)this).updateSpawnTickets = false;
		}
		for (int i = 0; i < units.Count; i++)
		{
			RespawnUnit(i);
		}
		if (GetType() == typeof(ConquestModule))
		{
			((ConquestModule)(object)this).updateSpawnTickets = true;
		}
	}

	/// <summary>
	/// Runs one state machine per slot. A dead slot with no active timer gets a timer of
	/// respawnTime, and the player slot also shows the respawn canvas. An active timer counts down.
	/// At zero, AI slots respawn at once, while the player slot sets waitingForRespawnButton and
	/// respawns only after the canvas reports a click.
	/// </summary>
	public virtual void Update()
	{
		if (!init || !CustomBattleRuntime.BattleStarted)
		{
			return;
		}
		for (int i = 0; i < currentUnits.Length; i++)
		{
			if (respawnTimerActivation[i])
			{
				if (respawnTimer[i] > 0f)
				{
					respawnTimer[i] -= Time.deltaTime;
				}
				else if (units[i].item1 != -1)
				{
					RespawnUnit(i);
				}
				else
				{
					waitingForRespawnButton = true;
					if (RespawnCanvas.Instance != null && RespawnCanvas.Instance.clickedRespawn)
					{
						RespawnUnit(i);
					}
				}
			}
			else if (currentUnits[i] == null)
			{
				respawnTimer[i] = respawnTime;
				respawnTimerActivation[i] = true;
				if (units[i].item1 == -1)
				{
					waitForRespawn = true;
					if (RespawnCanvas.Instance != null)
					{
						RespawnCanvas.Instance.Show(respawnTime);
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears the slot's timer first, then builds either the player (id -1) through Armorizer or an
	/// AI unit from the unit database. Ids of 10000 or more also pass the slot's custom unit data.
	/// </summary>
	public void RespawnUnit(int index)
	{
		respawnTimerActivation[index] = false;
		GameObject gameObject = null;
		if (units[index].item1 == -1)
		{
			if (RespawnCanvas.Instance != null)
			{
				RespawnCanvas.Instance.gameObject.SetActive(value: false);
			}
			waitingForRespawnButton = false;
			gameObject = Armorizer.CreatePlayer(units[index].item2, playerData);
			if (gameObject != null && gameObject.GetComponent<HealthComponent>() != null && CurrentCustomBattleData.data != null)
			{
				gameObject.GetComponent<HealthComponent>().ForceHealthSet(CurrentCustomBattleData.data.playerHealth);
			}
			waitForRespawn = false;
			HUD.Instance.SetPlayer(gameObject);
			// The HUD weapon refresh is delayed by 0.1 seconds and checks the player object again
			// before it uses it.
			HUD.Instance.SuperInvoke(delegate
			{
				if (gameObject != null)
				{
					gameObject.GetComponent<CharacterHelpComponent>().UpdateHud(gameObject.GetComponent<CharacterHelpComponent>().currentModernWeapon, gameObject.GetComponent<CharacterWeaponTracker>().support);
				}
			}, 0.1f);
			hasPlayer = true;
			EndGamePanel.Instance.FakePlayer(units[index].item2);
		}
		else
		{
			gameObject = GameManager.unitDatabase.GetPrefabInstance(units[index].item1, units[index].item2, (units[index].item1 >= 10000) ? units[index].item3 : null);
			UnitArmorizer.ArmorizeUnit(gameObject);
			CustomUnit component = gameObject.GetComponent<CustomUnit>();
			if (component != null)
			{
				component.Start();
			}
			AI component2 = gameObject.GetComponent<AI>();
			if (component2 != null)
			{
				component2.Start();
			}
		}
		currentUnits[index] = gameObject.GetComponent<Unit>();
		PlaceUnit(currentUnits[index]);
		// Turns the unit to face the map center at ground level. Without a terrain the center is
		// taken as (150, 0, 150); with a terrain of size 100 it is 100 * 3 * 0.5 = 150 on x and z.
		Vector3 direction = new Vector3(150f, 0f, 150f) - gameObject.transform.position;
		if (CustomTerrain.Instance != null)
		{
			direction = new Vector3((int)CustomTerrain.Instance.size * 3 * 0.5f, 0f, (int)CustomTerrain.Instance.size * 3 * 0.5f) - gameObject.transform.position;
		}
		direction.y = 0f;
		gameObject.transform.rotation = Quaternion.LookRotation(direction);
		// AI units spawned before the battle starts are not registered with UnitManagerV2 here.
		// The player is always registered.
		if (CustomBattleRuntime.BattleStarted || units[index].item1 == -1)
		{
			UnitManagerV2.Instance.AddUnit(gameObject.GetComponent<Unit>());
		}
	}

	/// <summary>
	/// The new equipment is kept only while the player is dead and waiting, so it takes effect at
	/// the next RespawnUnit.
	/// </summary>
	public void SetPlayerEquipment(EquipmentPanel.EquipmentPanelData data)
	{
		if (waitForRespawn)
		{
			playerData = data;
		}
	}

	public abstract Vector3 GetTargetPoint(Unit.UnitType type, int unitIndex, Vector3 unitPos);

	protected abstract void PlaceUnit(Unit u);

	/// <summary>
	/// Hands out spawn points round-robin for each team and wraps to 0 after the last one. Any unit
	/// that is not Blue uses the red points, and an empty array would throw on indexing.
	/// </summary>
	protected void PlaceUnitAtSpawnPoint(Unit u)
	{
		if (u.unitType == Unit.UnitType.Blue)
		{
			u.transform.position = blueSpawnPoints[blueSpawnIndex];
			blueSpawnIndex++;
			if (blueSpawnIndex >= blueSpawnPoints.Length)
			{
				blueSpawnIndex = 0;
			}
		}
		else
		{
			u.transform.position = redSpawnPoints[redSpawnIndex];
			redSpawnIndex++;
			if (redSpawnIndex >= redSpawnPoints.Length)
			{
				redSpawnIndex = 0;
			}
		}
	}
}
