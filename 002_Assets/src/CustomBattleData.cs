/*
 * Holds a saved custom battle as an XML-serializable object graph: battle-wide settings, the
 * placed objects with their per-kind option blocks, and terrain data. Instances are read with
 * XmlSerializer, either from a Unity TextAsset or from a file path. Afterwards, UpdateForVersion
 * adjusts data saved by older game versions. A non-serialized flag makes that adjustment run once
 * per instance. DeepClone builds new object entries and a new top-level instance, while many
 * nested members stay shared with the source. The nested NonTreeArea keeps a square grid of
 * booleans and writes each row as run-length text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class CustomBattleData
{
	/// <summary>
	/// The field is private, so XmlSerializer skips it, and NonSerialized keeps it out of binary
	/// serialization too. A freshly loaded instance therefore starts false and gets its version
	/// corrections once.
	/// </summary>
	[NonSerialized]
	private bool alreadyUpdated;

	public string name;

	public DateTime creationDate;

	public string gameVersion;

	public bool gameOverOnPlayerDeath;

	/// <summary>
	/// The field initializers below stay in effect when the XML omits the element, and also after
	/// the full constructor, which does not assign these fields.
	/// </summary>
	public int playerHealth = 300;

	public int playerSwimEndurance = 30;

	/// <summary>
	/// When positive, UpdateForVersion copies this battle-wide value into every object entry with
	/// id 67 or 68 in saves older than 0.33.10.
	/// </summary>
	public int spawnerSpawnLimit = 150;

	public int gameModeIndex;

	public CustomBattleObject[] objects;

	public CustomTerrainData terrainData;

	public SerializableVector3 cameraPosition;

	public SerializableQuaternion cameraRotation;

	public Unit.UnitType playerType;

	public EquipmentPanel.EquipmentPanelData equipmentData;

	public List<Tuple<int, Unit.UnitType, int>> unitSpawnData;

	public List<CustomUnitSpawnEntry> customUnitSpawnData;

	public int tickets;

	public bool captureAllToWin;

	public bool zombieSurvivalTimeLimitEnabled;

	public float zombieSurvivalTimeLimit;

	public bool zombieSurvivalHungerThirst;

	public int friendlyFireMode;

	public AirdropInterval airdropInterval;

	public AirdropSettings airdropSettings;

	public bool fromMainMenu;

	public bool isRandomBattle;

	public GenericBuildingSystem.GenericBuildingSystemData genericBuildingSystemData;

	/// <summary>
	/// Sets only the listed fields and leaves the rest at their initializers. DeepClone calls this
	/// and then assigns the remaining fields itself.
	/// </summary>
	public CustomBattleData(string name, DateTime creationDate, string gameVersion, bool gameOverOnPlayerDeath, int gameModeIndex, CustomBattleObject[] objects, CustomTerrainData terrainData, SerializableVector3 cameraPosition, SerializableQuaternion cameraRotation, Unit.UnitType playerType)
	{
		this.name = name;
		this.creationDate = creationDate;
		this.gameVersion = gameVersion;
		this.gameOverOnPlayerDeath = gameOverOnPlayerDeath;
		this.gameModeIndex = gameModeIndex;
		this.objects = objects;
		this.terrainData = terrainData;
		this.cameraPosition = cameraPosition;
		this.cameraRotation = cameraRotation;
		this.playerType = playerType;
	}

	/// <summary>
	/// XmlSerializer needs a public parameterless constructor to build instances while reading.
	/// </summary>
	public CustomBattleData()
	{
	}

	/// <summary>
	/// Loads the TextAsset through Unity's Resources folder lookup and deserializes it with the
	/// overload below.
	/// </summary>
	public static CustomBattleData EncodeFromResource(string resourcePath)
	{
		return EncodeFromResource(Resources.Load<TextAsset>(resourcePath));
	}

	/// <summary>
	/// Builds a new XmlSerializer on each call and reads the asset's whole text. Malformed XML
	/// surfaces as an exception to the caller. Version corrections are not applied here, so callers
	/// must call UpdateForVersion themselves.
	/// </summary>
	public static CustomBattleData EncodeFromResource(TextAsset asset)
	{
		CustomBattleData result = null;
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomBattleData));
		using (StringReader textReader = new StringReader(asset.text))
		{
			result = (CustomBattleData)xmlSerializer.Deserialize(textReader);
		}
		return result;
	}

	/// <summary>
	/// Reads straight from the file at path. The reader is disposed even if deserialization throws.
	/// </summary>
	public static CustomBattleData EncodeFromFile(string path)
	{
		CustomBattleData result = null;
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomBattleData));
		using (XmlReader reader = XmlReader.Create(path))
		{
			result = (CustomBattleData)xmlSerializer.Deserialize(reader);
		}
		return result;
	}

	/// <summary>
	/// Runs at most once per instance, and the flag is set before the null check, so an instance
	/// with no objects also counts as updated. For each entry with isObject set, it first applies
	/// the prefab's rotation correction and then the spawner limit, each only when the save is
	/// older than the relevant version.
	/// </summary>
	public void UpdateForVersion()
	{
		if (alreadyUpdated)
		{
			return;
		}
		alreadyUpdated = true;
		VersionNum versionNum = new VersionNum(gameVersion);
		// Nothing to correct when the battle has no objects. The flag above is already set.
		if (objects == null)
		{
			return;
		}
		for (int i = 0; i < objects.Length; i++)
		{
			// Entries without isObject skip both steps, including the spawner-limit step below.
			if (!objects[i].isObject)
			{
				continue;
			}
			// Failures are swallowed per entry. Because each step has its own try block, a failing
			// prefab lookup still lets the spawner-limit step run for that same entry.
			try
			{
				(GameObject, int) prefab = GameManager.objectDatabase.GetPrefab(objects[i].id);
				if (prefab.Item1 != null)
				{
					VersionRotationCorrection component = prefab.Item1.GetComponent<VersionRotationCorrection>();
					// An empty or null gameVersion counts as older than any version. The ||
					// short-circuits, so versionNum is not compared in that case.
					if (component != null && (string.IsNullOrEmpty(gameVersion) || versionNum < new VersionNum(component.version)))
					{
						// Adds the prefab's correction to the stored rotation. The field is
						// XML-serialized, so the change is kept if the battle is saved again.
						objects[i].rot += component.rotationCorrection;
					}
				}
			}
			catch
			{
			}
			try
			{
				// The limit is only copied for saves before 0.33.10, and only when the battle-wide
				// limit is above zero.
				if ((objects[i].id == 67 || objects[i].id == 68) && spawnerSpawnLimit > 0 && (string.IsNullOrEmpty(gameVersion) || versionNum < new VersionNum(0, 33, 10)))
				{
					objects[i].unitSpawnerLimit = spawnerSpawnLimit;
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Compares the strings as text, character by character, not as numbers. For "0.9" and "0.10"
	/// the first differing characters are '9' and '1', so the call returns false.
	/// </summary>
	public static bool VersionSmaller(string v1, string v2)
	{
		if (string.Compare(v1, v2) == -1)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both objects and equipmentData are dereferenced, so they must be non-null. Each entry is
	/// rebuilt through the CustomBattleObject constructor, and spawningQueue is cloned when
	/// present. Every other reference member (behaviour, customData, the settings blocks) is passed
	/// as the same instance, so it is shared with the source.
	/// </summary>
	public CustomBattleData DeepClone()
	{
		CustomBattleObject[] array = new CustomBattleObject[objects.Length];
		int num = array.Length;
		for (int i = 0; i < num; i++)
		{
			CustomBattleObject customBattleObject = objects[i];
			// placedOnTerrain is not a constructor parameter, so the copies keep false. The
			// constructor also rewrites a shared behaviour whose type is -1 to Default, a change
			// the source sees too.
			array[i] = new CustomBattleObject(customBattleObject.id, customBattleObject.type, customBattleObject.isObject, customBattleObject.isEquipment, customBattleObject.isEnvironment, customBattleObject.pos, customBattleObject.rot, customBattleObject.behaviour, customBattleObject.isCustomUnit, customBattleObject.customData, customBattleObject.genericBuildingId, customBattleObject.spawningQueue?.Clone(), customBattleObject.unitSpawnerDirection, customBattleObject.unitSpawnerLimit, customBattleObject.isOnShip, customBattleObject.isShip, customBattleObject.shipBehaviour, customBattleObject.objectTargetBehaviour, customBattleObject.buildingBehaviour, customBattleObject.dropPlaneData, customBattleObject.isCurrentEliminationTarget, customBattleObject.warPlaneData, customBattleObject.isSquadMember, customBattleObject.variantIndex, customBattleObject.hostageData, customBattleObject.helicopterData, customBattleObject.transportVehicleData, customBattleObject.signSettings, customBattleObject.vehicleColorSettings, customBattleObject.modernWeaponSettings, customBattleObject.shieldFieldSettings, customBattleObject.objectColorSettings, customBattleObject.flagSettings);
		}
		// The lists, terrainData, airdropSettings and genericBuildingSystemData are shared
		// references. alreadyUpdated is copied, so a clone of an updated battle is not corrected
		// again.
		return new CustomBattleData(name, creationDate, gameVersion, gameOverOnPlayerDeath, gameModeIndex, array, terrainData, cameraPosition, cameraRotation, playerType)
		{
			terrainData = terrainData,
			equipmentData = (EquipmentPanel.EquipmentPanelData)equipmentData.Clone(),
			unitSpawnData = unitSpawnData,
			customUnitSpawnData = customUnitSpawnData,
			tickets = tickets,
			genericBuildingSystemData = genericBuildingSystemData,
			zombieSurvivalTimeLimitEnabled = zombieSurvivalTimeLimitEnabled,
			zombieSurvivalTimeLimit = zombieSurvivalTimeLimit,
			zombieSurvivalHungerThirst = zombieSurvivalHungerThirst,
			captureAllToWin = captureAllToWin,
			friendlyFireMode = friendlyFireMode,
			airdropInterval = airdropInterval,
			airdropSettings = airdropSettings,
			playerSwimEndurance = playerSwimEndurance,
			playerHealth = playerHealth,
			fromMainMenu = fromMainMenu,
			isRandomBattle = isRandomBattle,
			alreadyUpdated = alreadyUpdated
		};
	}

	[Serializable]
	public class AirdropSettings
	{
		public Tuple<Unit.UnitEra, bool>[] allowedEras;

		public bool allowMeleeType;

		public bool allowRangedType;

		public bool allowGrenadeType;

		public bool allowSupportType;
	}

	/// <summary>
	/// Each member's numeric value is its interval in seconds, and Off is 0.
	/// </summary>
	public enum AirdropInterval
	{
		[Description("Off")]
		Off = 0,
		[Description("30 seconds")]
		_30s = 30,
		[Description("60 seconds")]
		_60s = 60,
		[Description("90 seconds")]
		_90s = 90,
		[Description("120 seconds")]
		_120s = 120,
		[Description("150 seconds")]
		_150s = 150,
		[Description("180 seconds")]
		_180s = 180
	}

	/// <summary>
	/// One placed entry in the battle. The option blocks that apply only to some kinds of entry
	/// default to null.
	/// </summary>
	[Serializable]
	public class CustomBattleObject
	{
		[Serializable]
		public class ObjectColorSettings
		{
			public int colorIndex;

			public ObjectColorSettings(int colorIndex)
			{
				this.colorIndex = colorIndex;
			}

			public ObjectColorSettings()
			{
			}

			/// <summary>
			/// Returns a new instance with the same colorIndex, typed as object.
			/// </summary>
			public object Clone()
			{
				return new ObjectColorSettings(colorIndex);
			}
		}

		[Serializable]
		public class FlagSettings
		{
			public Unit.UnitType startType = Unit.UnitType.None;
		}

		public int id;

		/// <summary>
		/// Defaults to -1 both here and in the constructor, so deserialized and constructed entries
		/// agree when no variant is set.
		/// </summary>
		public int variantIndex = -1;

		public Unit.UnitType type;

		public bool isObject;

		public bool isEquipment;

		public bool isEnvironment;

		public SerializableVector3 pos;

		public SerializableVector3 rot;

		public UnitBehaviour behaviour;

		public bool isCustomUnit;

		public CustomUnitCreator.CustomUnitData customData;

		public ulong genericBuildingId;

		public UnitSpawner.SpawningQueue spawningQueue;

		public float unitSpawnerDirection;

		public int unitSpawnerLimit;

		public bool isOnShip;

		public bool isShip;

		public ShipBehaviour shipBehaviour;

		public ObjectTargetBehaviour objectTargetBehaviour;

		public BuildingDestructionBehaviour buildingBehaviour;

		public DropPlaneData dropPlaneData;

		public bool isCurrentEliminationTarget;

		public WarPlaneData warPlaneData;

		public bool isSquadMember;

		public HostageData hostageData;

		public HelicopterData helicopterData;

		public TransportVehicleData transportVehicleData;

		public SignSettings signSettings;

		public VehicleColorSettings vehicleColorSettings;

		public ModernWeaponSettings modernWeaponSettings;

		public ShieldFieldSettings shieldFieldSettings;

		public ObjectColorSettings objectColorSettings;

		public FlagSettings flagSettings;

		public bool placedOnTerrain;

		/// <summary>
		/// Every parameter after rot is optional, so callers set only the blocks that apply. The
		/// reference arguments are stored as given, not copied.
		/// </summary>
		public CustomBattleObject(int id, Unit.UnitType type, bool isObject, bool isEquipment, bool isEnvironment, SerializableVector3 pos, SerializableVector3 rot, UnitBehaviour behaviour = null, bool isCustomUnit = false, CustomUnitCreator.CustomUnitData customData = null, ulong genericBuildingId = 0, UnitSpawner.SpawningQueue spawningQueue = null, float unitSpawnerDirection = 0, int unitSpawnerLimit = 0, bool isOnShip = false, bool isShip = false, ShipBehaviour shipBehaviour = null, ObjectTargetBehaviour objectTargetBehaviour = null, BuildingDestructionBehaviour buildingBehaviour = null, DropPlaneData dropPlaneData = null, bool isCurrentEliminationTarget = false, WarPlaneData warPlaneData = null, bool isSquadMember = false, int variantIndex = -1, HostageData hostageData = null, HelicopterData helicopterData = null, TransportVehicleData transportVehicleData = null, SignSettings signSettings = null, VehicleColorSettings vehicleColorSettings = null, ModernWeaponSettings modernWeaponSettings = null, ShieldFieldSettings shieldFieldSettings = null, ObjectColorSettings objectColorSettings = null, FlagSettings flagSettings = null)
		{
			this.id = id;
			this.type = type;
			this.isObject = isObject;
			this.isEquipment = isEquipment;
			this.isEnvironment = isEnvironment;
			this.pos = pos;
			this.rot = rot;
			this.behaviour = behaviour;
			// A behaviourType of -1 matches no named member and is rewritten to Default. This
			// mutates the behaviour object the caller passed in.
			if (this.behaviour != null && this.behaviour.behaviourType == (UnitBehaviour.BehaviourType)(-1))
			{
				this.behaviour.behaviourType = UnitBehaviour.BehaviourType.Default;
			}
			this.isCustomUnit = isCustomUnit;
			this.customData = customData;
			this.genericBuildingId = genericBuildingId;
			this.spawningQueue = spawningQueue;
			this.unitSpawnerDirection = unitSpawnerDirection;
			this.unitSpawnerLimit = unitSpawnerLimit;
			this.isOnShip = isOnShip;
			this.isShip = isShip;
			this.shipBehaviour = shipBehaviour;
			this.objectTargetBehaviour = objectTargetBehaviour;
			this.buildingBehaviour = buildingBehaviour;
			this.dropPlaneData = dropPlaneData;
			this.isCurrentEliminationTarget = isCurrentEliminationTarget;
			this.warPlaneData = warPlaneData;
			this.isSquadMember = isSquadMember;
			this.variantIndex = variantIndex;
			this.hostageData = hostageData;
			this.helicopterData = helicopterData;
			this.transportVehicleData = transportVehicleData;
			this.signSettings = signSettings;
			this.vehicleColorSettings = vehicleColorSettings;
			this.modernWeaponSettings = modernWeaponSettings;
			this.shieldFieldSettings = shieldFieldSettings;
			this.objectColorSettings = objectColorSettings;
			this.flagSettings = flagSettings;
		}

		/// <summary>
		/// Needed so XmlSerializer can create entries while reading.
		/// </summary>
		public CustomBattleObject()
		{
		}

		[Serializable]
		public class UnitBehaviour
		{
			public enum AttackRange
			{
				_1x,
				_2x,
				_3x,
				_4x,
				_1_2x,
				_1_4
			}

			public enum BehaviourType
			{
				Default = 0,
				Guard = 1,
				Patrol = 2
			}

			public BehaviourType behaviourType;

			public AttackRange attackRange;

			public SerializableVector3[] wayPoints;

			public bool repeat;

			/// <summary>
			/// New behaviours and those whose XML lacks a skill element start at 0.5.
			/// </summary>
			public float skill = 0.5f;

			public UnitBehaviour(BehaviourType behaviourType, AttackRange attackRange, SerializableVector3[] wayPoints, bool repeat, float skill)
			{
				this.behaviourType = behaviourType;
				this.attackRange = attackRange;
				this.wayPoints = wayPoints;
				this.repeat = repeat;
				this.skill = skill;
			}

			public UnitBehaviour()
			{
			}

			/// <summary>
			/// Returns the waypoints with every exactly-zero point dropped, converted to Vector3.
			/// For wayPoints [(0,0,0), (5,0,2)] the result is [(5,0,2)]. A null or empty array
			/// yields an empty result, never null.
			/// </summary>
			public Vector3[] GetFinalWaypoints()
			{
				List<Vector3> list = new List<Vector3>();
				if (wayPoints != null)
				{
					for (int i = 0; i < wayPoints.Length; i++)
					{
						if (wayPoints[i] != SerializableVector3.zero)
						{
							list.Add(wayPoints[i]);
						}
					}
				}
				return list.ToArray();
			}
		}

		[Serializable]
		public class ShipBehaviour
		{
			public enum ShipBehaviourType
			{
				Attack,
				Landing
			}

			public enum ProjectileType
			{
				Default,
				Scatter,
				Explosive,
				Explosive_Scatter
			}

			public enum BoardingBehaviourType
			{
				On,
				Off
			}

			public ShipBehaviourType type;

			public ProjectileType projectileType;

			public BoardingBehaviourType boardingType;

			public float experience = 0.5f;
		}

		[Serializable]
		public class ObjectTargetBehaviour
		{
			public Unit.UnitType faction;
		}

		[Serializable]
		public class BuildingDestructionBehaviour
		{
			public enum BuildingFaction
			{
				Auto,
				Blue,
				Red,
				None
			}

			public BuildingFaction buildingFaction;

			public bool allowDestruction = true;
		}

		[Serializable]
		public class DropPlaneData
		{
			[Serializable]
			public class DropPlaneUnitData
			{
				public int id;

				public int amount;

				public CustomUnitCreator.CustomUnitData customData;

				public DropPlaneUnitData(int id, int amount, CustomUnitCreator.CustomUnitData customData)
				{
					this.id = id;
					this.amount = amount;
					this.customData = customData;
				}

				public DropPlaneUnitData()
				{
				}
			}

			/// <summary>
			/// Starts at (150, 0, 150) through the implicit Vector3 conversion when no position is
			/// stored.
			/// </summary>
			public SerializableVector3 dropPosition = new Vector3(150f, 0f, 150f);

			public int dropSpeed;

			public int dropTargetLocation;

			public List<DropPlaneUnitData> dropPlaneUnitData;
		}

		[Serializable]
		public class WarPlaneData
		{
			public enum WarPlaneDropMode
			{
				Automatic,
				Fixed_Point
			}

			public enum WarPlaneTargetMode
			{
				Automatic,
				Ground,
				Air
			}

			[Serializable]
			public class WarPlaneBombEntry
			{
				public int id;

				public int amount;

				public WarPlaneBombEntry(int id, int amount)
				{
					this.id = id;
					this.amount = amount;
				}

				public WarPlaneBombEntry()
				{
				}
			}

			public WarPlaneDropMode warPlaneDropMode;

			public SerializableVector3 dropPosition;

			public WarPlaneTargetMode warPlaneTargetMode;

			public bool dropCarpet;

			public List<WarPlaneBombEntry> bombList;

			/// <summary>
			/// Sets automatic drop mode, a zero drop point and an empty bomb list, so a new
			/// instance never has a null list.
			/// </summary>
			public WarPlaneData()
			{
				warPlaneDropMode = WarPlaneDropMode.Automatic;
				dropPosition = Vector3.zero;
				bombList = new List<WarPlaneBombEntry>();
			}

			/// <summary>
			/// Copies the value fields, but bombList is the same list instance. Adding or removing
			/// bombs on the clone also changes the original.
			/// </summary>
			public WarPlaneData Clone()
			{
				return new WarPlaneData
				{
					warPlaneDropMode = warPlaneDropMode,
					dropPosition = dropPosition,
					warPlaneTargetMode = warPlaneTargetMode,
					dropCarpet = dropCarpet,
					bombList = bombList
				};
			}
		}

		[Serializable]
		public class HostageData
		{
			public enum HostageType
			{
				Naked,
				Medieval,
				Modern,
				WWI,
				WWII,
				WildWest,
				Future,
				Greek,
				Roman,
				Egyptian,
				StoneAge,
				Apocalypse
			}

			public HostageType hostageType;
		}

		[Serializable]
		public class HelicopterData
		{
			public int movementType;

			public SerializableVector3[] wayPoints;

			public int wayPointMode;

			/// <summary>
			/// Missile use is on unless the stored data turns it off.
			/// </summary>
			public bool useMissles = true;

			public float skill = 0.5f;
		}

		[Serializable]
		public class TransportVehicleData
		{
			[Serializable]
			public class TransportVehicleUnitData
			{
				public int id;

				public int amount;

				public CustomUnitCreator.CustomUnitData customData;

				public TransportVehicleUnitData(int id, int amount, CustomUnitCreator.CustomUnitData customData)
				{
					this.id = id;
					this.amount = amount;
					this.customData = customData;
				}

				public TransportVehicleUnitData()
				{
				}
			}

			/// <summary>
			/// Same (150, 0, 150) default as the drop plane's position.
			/// </summary>
			public SerializableVector3 dropPosition = new Vector3(150f, 0f, 150f);

			public List<TransportVehicleUnitData> unitPlaceData;
		}

		[Serializable]
		public class SignSettings
		{
			public string textData;

			public SignSettings Clone()
			{
				return new SignSettings
				{
					textData = textData
				};
			}
		}

		[Serializable]
		public class VehicleColorSettings
		{
			public int materialIndex;
		}

		[Serializable]
		public class ModernWeaponSettings
		{
			public int bulletAmount;

			public int sightAttachment;

			public int barrelAttachment;

			public int gripAttachment;

			public int modificationAttachment;

			public int bayonetAttachment;

			public int bulletId;
		}

		[Serializable]
		public class ShieldFieldSettings
		{
			/// <summary>
			/// These constants are not applied anywhere in this class, so size is not clamped here.
			/// </summary>
			public const float minSize = 0.4f;

			public const float maxSize = 11f;

			public float size = 1f;
		}
	}

	[Serializable]
	public class CustomTerrainData
	{
		/// <summary>
		/// A single stored height together with its index.
		/// </summary>
		[Serializable]
		public struct HeightmapPoint
		{
			public int index;

			public float height;

			public HeightmapPoint(int index, float height)
			{
				this.index = index;
				this.height = height;
			}
		}

		[Serializable]
		public class RoadData
		{
			public int index;

			public List<SerializableVector3> points;

			public float width = 2f;

			public RoadData(int index, List<SerializableVector3> points, float width = 2f)
			{
				this.index = index;
				this.points = points;
				this.width = width;
			}

			public RoadData()
			{
			}
		}

		/// <summary>
		/// A square grid of booleans. The constructor and Resize give every row as many entries as
		/// there are rows.
		/// </summary>
		[Serializable]
		public class NonTreeArea
		{
			[Serializable]
			public class NonTreeAreaRow : IXmlSerializable
			{
				public bool[] entries;

				public NonTreeAreaRow(int size)
				{
					entries = new bool[size];
				}

				public NonTreeAreaRow()
				{
				}

				public void Resize(int newSize)
				{
					Array.Resize(ref entries, newSize);
				}

				XmlSchema IXmlSerializable.GetSchema()
				{
					return null;
				}

				/// <summary>
				/// Parses the text as repeated "count_flag-" runs, where 't' means true and any
				/// other flag character means false. For "3_t-2_f-", the '_' at index 1 makes the
				/// text from startIndex 0 with length 1 parse as 3, adding three trues. Then i
				/// jumps by 3 to the '2' at index 4, which becomes the new startIndex, and num++
				/// counts that digit. A count that fails to parse is logged and stops reading,
				/// keeping the runs read so far. Empty text gives an empty array.
				/// </summary>
				void IXmlSerializable.ReadXml(XmlReader reader)
				{
					// Reads and consumes the whole element, which moves the reader past this row
					// as IXmlSerializable requires.
					string text = reader.ReadElementContentAsString();
					List<bool> list = new List<bool>();
					int startIndex = 0;
					int num = 0;
					int length = 0;
					for (int i = 0; i < text.Length; i++)
					{
						if (text[i] == '_')
						{
							if (!int.TryParse(text.Substring(startIndex, num), out length))
							{
								Debug.Log("Critical error while loading a NonTreeAreaRow");
								break;
							}
							char c = text[i + 1];
							for (int j = 0; j < length; j++)
							{
								list.Add(c == 't');
							}
							num = 0;
							i += 3;
							startIndex = i;
						}
						num++;
					}
					entries = list.ToArray();
				}

				/// <summary>
				/// Writes consecutive equal values as "count_flag-". For example, [t,t,t,f,f]
				/// becomes "3_t-2_f-". A null or empty row writes nothing, which reads back as an
				/// empty array rather than null.
				/// </summary>
				void IXmlSerializable.WriteXml(XmlWriter writer)
				{
					if (entries != null && entries.Length != 0)
					{
						StringBuilder stringBuilder = new StringBuilder();
						bool flag = entries[0];
						int num = 0;
						for (int i = 0; i < entries.Length; i++)
						{
							if (entries[i] != flag)
							{
								stringBuilder.Append(num + "_" + (flag ? "t" : "f") + "-");
								num = 0;
								flag = entries[i];
							}
							num++;
						}
						// After a non-empty row the final run always has at least one entry, so it
						// is always written here.
						if (num > 0)
						{
							stringBuilder.Append(num + "_" + (flag ? "t" : "f") + "-");
						}
						writer.WriteString(stringBuilder.ToString());
					}
				}
			}

			public NonTreeAreaRow[] rows;

			public int Size
			{
				get
				{
					if (rows != null)
					{
						return rows.Length;
					}
					return 0;
				}
			}

			public NonTreeArea(int size)
			{
				rows = new NonTreeAreaRow[size];
				for (int i = 0; i < size; i++)
				{
					rows[i] = new NonTreeAreaRow(size);
				}
			}

			public NonTreeArea()
			{
			}

			/// <summary>
			/// Resizes both dimensions so the grid stays square, and rows must be non-null. Going
			/// from 4 to 6 appends two new rows of 6 entries and extends the four old rows to 6,
			/// filling with false. Shrinking cuts rows first and then each remaining row. An equal
			/// size takes the growing path with nothing appended.
			/// </summary>
			public void Resize(int newSize)
			{
				if (newSize < rows.Length)
				{
					Array.Resize(ref rows, newSize);
					for (int i = 0; i < rows.Length; i++)
					{
						rows[i].Resize(newSize);
					}
				}
				else
				{
					int num2 = newSize - rows.Length;
					int num3 = rows.Length;
					rows = rows.Concat(new NonTreeAreaRow[num2]).ToArray();
					for (int j = num3; j < newSize; j++)
					{
						rows[j] = new NonTreeAreaRow(newSize);
					}
					for (int k = 0; k < num3; k++)
					{
						rows[k].Resize(newSize);
					}
				}
			}

			/// <summary>
			/// Writes only when both indices are at least 1 and below the row count; any other
			/// call, including one with index 0, is ignored. Column bounds use the row count, so
			/// this relies on every row having that many entries.
			/// </summary>
			public void Set(int i, int k, bool value)
			{
				if (i > 0 && i < rows.Length && k > 0 && k < rows.Length)
				{
					rows[i].entries[k] = value;
				}
			}

			/// <summary>
			/// Returns false for the same out-of-range indices that Set ignores.
			/// </summary>
			public bool Get(int i, int k)
			{
				return i > 0 && i < rows.Length && k > 0 && k < rows.Length && rows[i].entries[k];
			}

			/// <summary>
			/// Copies each row by its own entry count. A row with fewer entries than Size leaves
			/// the remaining cells false.
			/// </summary>
			public bool[,] ToBool2DArray()
			{
				bool[,] array = new bool[Size, Size];
				for (int i = 0; i < Size; i++)
				{
					for (int j = 0; j < rows[i].entries.Length; j++)
					{
						array[i, j] = rows[i].entries[j];
					}
				}
				return array;
			}
		}

		public TerrainType terrainType;

		public TerrainHeightType heightType;

		public TerrainSize terrainSize;

		public CloudAmount cloudAmount;

		public WaterAmount waterAmount;

		public FogAmount fogAmount;

		public DayNightCycleSetting dayNightCycle;

		public int seed;

		public float time;

		public bool weather;

		public bool placeGrass;

		public bool placeRocks;

		public bool placeTrees;

		public HeightmapPoint[] points;

		public List<RoadData> roads;

		public NonTreeArea nonTreeArea;

		/// <summary>
		/// The last three parameters default to null: no height points, no roads and no
		/// tree-exclusion grid.
		/// </summary>
		public CustomTerrainData(TerrainType terrainType, TerrainHeightType heightType, TerrainSize terrainSize, CloudAmount cloudAmount, WaterAmount waterAmount, FogAmount fogAmount, DayNightCycleSetting dayNightCycle, int seed, float time, bool weather, bool placeGrass, bool placeRocks, bool placeTrees, HeightmapPoint[] points = null, List<RoadData> roads = null, NonTreeArea nonTreeArea = null)
		{
			this.terrainType = terrainType;
			this.heightType = heightType;
			this.terrainSize = terrainSize;
			this.cloudAmount = cloudAmount;
			this.waterAmount = waterAmount;
			this.fogAmount = fogAmount;
			this.dayNightCycle = dayNightCycle;
			this.seed = seed;
			this.time = time;
			this.weather = weather;
			this.placeGrass = placeGrass;
			this.placeRocks = placeRocks;
			this.placeTrees = placeTrees;
			this.points = points;
			this.roads = roads;
			this.nonTreeArea = nonTreeArea;
		}

		public CustomTerrainData()
		{
		}
	}
}
