/*
 * Spawns units from a list of timed entries, cycling through the list a set number of times. Start
 * sets the team, recolors shield materials and calls PreloadData, which builds one hidden template
 * object per entry. Update then counts down each entry's delay and pushes (spawner, entry) pairs
 * into a static queue that all spawners share. MergedUpdate drains that queue and creates at most
 * one unit per frame across all spawners. When the passes run out, the spawner sets finished after
 * one idle second, and Finished turns true once finishedTimer also reaches zero.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class UnitSpawner : MonoBehaviour
{
	/// <summary>
	/// Serializable list of entries plus the team and repeat count that a spawner works through;
	/// entries are visited in order, and the whole list repeats SpawnIterations times.
	/// </summary>
	[System.Serializable]
	public class SpawningQueue
	{
		[System.Serializable]
		public class SpawningQueueEntry
		{
			public int id;

			/// <summary>
			/// Seconds the spawner waits before queuing this entry, counted from when the previous
			/// entry was queued; entry 0 on the first pass is queued at once because the spawner's
			/// timer starts at zero.
			/// </summary>
			public float nextSpawnTime;

			public CustomUnitCreator.CustomUnitData customData;

			/// <summary>
			/// Runtime template set by PreloadData and left out of Unity and XML serialization, so
			/// a deserialized or cloned entry has no prefab until it is preloaded again.
			/// </summary>
			[System.NonSerialized]
			[XmlIgnore]
			public GameObject prefab;

			public void SetPrefab(GameObject prefab)
			{
				this.prefab = prefab;
			}

			public SpawningQueueEntry(int id, float nextSpawnTime, CustomUnitCreator.CustomUnitData customData)
			{
				this.id = id;
				this.nextSpawnTime = nextSpawnTime;
				this.customData = customData;
			}

			/// <summary>
			/// XmlSerializer needs this parameterless constructor to create entries.
			/// </summary>
			public SpawningQueueEntry()
			{
			}

			/// <summary>
			/// Copies id, delay and customData only; prefab stays null in the copy.
			/// </summary>
			public SpawningQueueEntry Clone()
			{
				return new SpawningQueueEntry(id, nextSpawnTime, customData);
			}
		}

		private Unit.UnitType unitType;

		public List<SpawningQueueEntry> queue = new List<SpawningQueueEntry>();

		private int spawnIterations;

		public Unit.UnitType UnitType
		{
			get
			{
				return unitType;
			}
			set
			{
				// Assigning None falls back to the team of the first entry's prefab Unit when that
				// prefab and component exist; otherwise None is stored.
				if (value == Unit.UnitType.None && queue.Count > 0 && queue[0] != null && queue[0].prefab != null && queue[0].prefab.GetComponent<Unit>() != null)
				{
					value = queue[0].prefab.GetComponent<Unit>().unitType;
				}
				unitType = value;
			}
		}

		public int SpawnIterations
		{
			get
			{
				return spawnIterations;
			}
			set
			{
				// Clamped to at least 1, so 0 or -5 become 1, while int.MaxValue is kept as it is.
				spawnIterations = Mathp.Clamp(value, 1, int.MaxValue);
			}
		}

		public SpawningQueue(Unit.UnitType unitType, List<SpawningQueueEntry> queue, int spawnIterations)
		{
			this.unitType = unitType;
			this.queue = queue;
			SpawnIterations = spawnIterations;
		}

		public SpawningQueue()
		{
			SpawnIterations = 1;
		}

		public SpawningQueue Clone()
		{
			List<SpawningQueueEntry> list = new List<SpawningQueueEntry>();
			for (int i = 0; i < queue.Count; i++)
			{
				list.Add(queue[i].Clone());
			}
			return new SpawningQueue(unitType, list, spawnIterations);
		}
	}

	/// <summary>
	/// Spawning pauses while UnitManagerV2 reports this many units or more; zero or less turns the
	/// limit off.
	/// </summary>
	public int spawnLimit = 250;

	public float finishedTimer = 2f;

	public SpawningQueue queue;

	public float spawnDirection;

	public Transform unitSpawnPoint;

	public bool isZombieSpawner;

	/// <summary>
	/// Frame in which MergedUpdate last ran, so its work happens once per frame however many
	/// spawners call it.
	/// </summary>
	private static int mergedFrame = 0;

	private static Queue<(UnitSpawner, SpawningQueue.SpawningQueueEntry)> mergedSpawnQueue = new Queue<(UnitSpawner, SpawningQueue.SpawningQueueEntry)>();

	private bool finished;

	private Unit unit;

	private bool init;

	/// <summary>
	/// Reset to 1 on every frame that still has work, so it only runs out one second after the
	/// spawner has nothing left to queue.
	/// </summary>
	private float prefinishedTimer;

	private float timer;

	private int index;

	/// <summary>
	/// Separate countdown of passes, copied from the queue in Start, so the queue's own setting is
	/// left unchanged.
	/// </summary>
	private int spawnIterations;

	public bool Finished
	{
		get
		{
			if (finished && finishedTimer <= 0f)
			{
				return true;
			}
			return false;
		}
	}

	private void Awake()
	{
		// Each spawner's Awake also empties the shared spawn queue, which drops any entries still
		// pending from other spawners.
		unit = base.gameObject.AddComponent<Unit>();
		mergedSpawnQueue.Clear();
	}

	public void Start()
	{
		// Start is public, and this guard stops setup from running twice when other code also
		// calls it.
		if (init)
		{
			return;
		}
		init = true;
		// The battle editor spawns nothing: a missing queue becomes an empty Blue one with
		// int.MaxValue passes, and the rest of setup is skipped.
		if (GameManager.IsCustomBattleEditor)
		{
			if (queue == null)
			{
				queue = new SpawningQueue(Unit.UnitType.Blue, new List<SpawningQueue.SpawningQueueEntry>(), int.MaxValue);
			}
			return;
		}
		// Zombie spawners are always Red; other spawners take the queue's team, or Red when there
		// is no queue.
		unit.unitType = ((!isZombieSpawner) ? ((queue != null) ? queue.UnitType : Unit.UnitType.Red) : Unit.UnitType.Red);
		HealthComponent component = base.gameObject.GetComponent<HealthComponent>();
		if (component != null)
		{
			component.UpdateUnitType();
		}
		if (!isZombieSpawner)
		{
			// Replaces each child material named Shield_Color with the team's shield material;
			// teams other than Blue and Red keep the original.
			Renderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in componentsInChildren)
			{
				Material[] sharedMaterials = renderer.sharedMaterials;
				for (int j = 0; j < sharedMaterials.Length; j++)
				{
					if (sharedMaterials[j].name == "Shield_Color")
					{
						if (unit.unitType == Unit.UnitType.Blue)
						{
							sharedMaterials[j] = GameManager.BlueShieldMaterial;
						}
						else if (unit.unitType == Unit.UnitType.Red)
						{
							sharedMaterials[j] = GameManager.RedShieldMaterial;
						}
					}
				}
				// sharedMaterials hands back a copy of the array, so the changes only take effect
				// once the array is assigned back.
				renderer.sharedMaterials = sharedMaterials;
			}
		}
		if (queue != null)
		{
			PreloadData();
			spawnIterations = queue.SpawnIterations;
		}
		// Killing the object removes only this spawner component, which stops any further spawning
		// from it.
		base.gameObject.GetComponent<HealthComponent>().onKill += delegate
		{
			Object.Destroy(this);
		};
	}

	private void SpawnUnit(SpawningQueue.SpawningQueueEntry entry)
	{
		// Entries for which preloading found no prefab spawn nothing.
		if (entry.prefab != null)
		{
			GameObject gameObject = Object.Instantiate(entry.prefab);
			gameObject.transform.position = base.gameObject.transform.position;
			// The clone stands at the spawner's position and faces spawnDirection minus 90 degrees
			// around Y.
			gameObject.transform.rotation = Quaternion.Euler(0f, spawnDirection - 90f, 0f);
			gameObject.SetActive(true);
			CustomUnit component = gameObject.GetComponent<CustomUnit>();
			if (component != null)
			{
				// CustomUnit and AI are started here by hand, so both are set up before AddUnit
				// registers the unit in this frame.
				component.Start();
			}
			AI component2 = gameObject.GetComponent<AI>();
			if (component2 != null)
			{
				component2.Start();
			}
			UnitManagerV2.Instance.AddUnit(gameObject.GetComponent<Unit>());
		}
	}

	private void Update()
	{
		if (!GameManager.IsCustomBattleEditor)
		{
			if (finished)
			{
				// After finishing, only finishedTimer keeps counting down.
				finishedTimer -= Time.deltaTime;
				return;
			}
			prefinishedTimer -= Time.deltaTime;
			timer -= Time.deltaTime;
			if (spawnIterations <= 0 || queue.queue.Count == 0)
			{
				// prefinishedTimer is no longer reset once there is nothing to spawn, so finished
				// is set about one second later.
				if (prefinishedTimer <= 0f)
				{
					finished = true;
				}
				return;
			}
			// While spawnLimit is reached, timer keeps going further below zero, so the due entry
			// is queued on the first frame the unit count drops under the limit.
			if (timer <= 0f && (spawnLimit <= 0 || UnitManagerV2.Instance.TotalUnitAmount < spawnLimit))
			{
				mergedSpawnQueue.Enqueue((this, queue.queue[index]));
				// Example with entries A (1s) and B (3s): A is queued, index moves to B and timer
				// becomes 3; after B is queued, index wraps to 0, one pass is used up, and timer
				// becomes 1.
				index++;
				if (index >= queue.queue.Count)
				{
					index = 0;
					spawnIterations--;
				}
				timer = queue.queue[index].nextSpawnTime;
			}
			prefinishedTimer = 1f;
			MergedUpdate();
		}
	}

	private static void MergedUpdate()
	{
		if (mergedFrame < Time.frameCount)
		{
			mergedFrame = Time.frameCount;
			int count = mergedSpawnQueue.Count;
			if (count <= 0)
			{
				return;
			}
			// Dequeues until it finds a pair with a live spawner and a non-null entry, spawns that
			// one unit and stops; invalid pairs met on the way are dropped, and the rest wait for
			// later frames.
			for (int i = 0; i < count; i++)
			{
				var (unitSpawner, spawningQueueEntry) = mergedSpawnQueue.Dequeue();
				if (unitSpawner != null && spawningQueueEntry != null)
				{
					unitSpawner.SpawnUnit(spawningQueueEntry);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Builds one armored, hidden template per entry from the unit database, using the queue's team
	/// and custom data and placed at the spawner; SpawnUnit later clones these templates.
	/// </summary>
	public void PreloadData()
	{
		for (int i = 0; i < queue.queue.Count; i++)
		{
			GameObject prefabInstance = GameManager.unitDatabase.GetPrefabInstance(queue.queue[i].id, queue.UnitType, queue.queue[i].customData);
			if (prefabInstance != null)
			{
				UnitArmorizer.ArmorizeUnit(prefabInstance);
				prefabInstance.transform.position = base.gameObject.transform.position;
				queue.queue[i].SetPrefab(prefabInstance);
				prefabInstance.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Always stores the queue, but only in the battle or prefab editor, and only when the entry
	/// list exists, fills each custom entry's blue and red icons from the editor caches, rendering
	/// x128 icons and caching any that are missing.
	/// </summary>
	public void SetQueue(SpawningQueue queue)
	{
		this.queue = queue;
		if (!GameManager.IsCustomBattleEditor && !GameManager.IsCustomPrefabEditor || queue.queue == null)
		{
			return;
		}
		for (int i = 0; i < queue.queue.Count; i++)
		{
			if (queue.queue[i] != null && queue.queue[i].customData != null)
			{
				queue.queue[i].customData.blueIcon = CustomBattleEditor.Instance.customUnitBlueIconCache.Get(queue.queue[i].customData);
				queue.queue[i].customData.redIcon = CustomBattleEditor.Instance.customUnitRedIconCache.Get(queue.queue[i].customData);
				if (queue.queue[i].customData.blueIcon == null)
				{
					queue.queue[i].customData.blueIcon = CustomUnitCreator.CreateUnitIcon(queue.queue[i].customData.data, queue.queue[i].customData, Unit.UnitType.Blue, IconResolution.x128);
					CustomBattleEditor.Instance.customUnitBlueIconCache.Add(queue.queue[i].customData, queue.queue[i].customData.blueIcon);
				}
				if (queue.queue[i].customData.redIcon == null)
				{
					queue.queue[i].customData.redIcon = CustomUnitCreator.CreateUnitIcon(queue.queue[i].customData.data, queue.queue[i].customData, Unit.UnitType.Red, IconResolution.x128);
					CustomBattleEditor.Instance.customUnitRedIconCache.Add(queue.queue[i].customData, queue.queue[i].customData.redIcon);
				}
			}
		}
	}
}
