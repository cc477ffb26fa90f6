/*
 * Holds the game's unit catalogue as an asset and turns catalogue entries into spawned
 * GameObjects. Built-in units live in units and are found by a 1-based id below 10000; custom and
 * workshop units live in customUnits with ids of 10000 and up. Init fills each entry's
 * equipmentData from its asset or custom prefab, while LoadCustomUnits and AppendWorkshopUnits
 * fill customUnits. GetPrefabInstance finds or builds an entry, lets it pick and instantiate a
 * prefab and apply its asset settings, then PrepareInstance sets team material, unit type and
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

[CreateAssetMenu(fileName = "UnitDatabase", menuName = "UnitDatabase")]
public class UnitDatabase : ScriptableObject
{
    /// <summary>
    /// Built-in entries; the entry at index i answers to id i + 1 in GetUnit.
    /// </summary>
    public UD_Unit[] units;
    /// <summary>
    /// Custom and workshop entries, searched by id for ids of 10000 and above. LoadCustomUnits
    /// replaces the whole array, while AppendWorkshopUnits and RemoveWorkshopUnits edit it in
    /// place.
    /// </summary>
    public UD_Unit[] customUnits;

    public static int UNIT_AMOUNT = 1336;
    /// <summary>
    /// Init yields a progress value once every this many entries, at i = 0, 20, 40 and so on.
    /// </summary>
    public static int INIT_SUBSTEP_COUNT = 20;

    /// <summary>
    /// Runs Init to completion in a single call by stepping the enumerator until it ends; the
    /// progress values it yields are discarded.
    /// </summary>
    public void EditorInit()
    {
        var init = Init();
        while(init.MoveNext());
    }

    /// <summary>
    /// Fills equipmentData for every entry that has a data asset and yields progress between 0 and
    /// 1, so a caller can spread the work over frames. Entries without an asset keep whatever
    /// equipmentData they already had. Example: with 100 units the yields are 0.01 at i = 0, 0.21
    /// at i = 20, and so on up to 0.81 at i = 80, then a final 1.0.
    /// </summary>
    public System.Collections.IEnumerator Init()
    {
        for(int i = 0; i < units.Length; i++)
        {
            if(units[i].dataAsset != null)
            {
                // A Custom asset takes its equipment from the UnitEquipment on its custom prefab,
                // which gives null if the prefab has none; a Custom asset without a prefab falls
                // through to the else branch.
                if(units[i].dataAsset.data.type == UnitAsset.UnitType.Custom && units[i].dataAsset.data.customPrefab != null)
                {
                    units[i].equipmentData = units[i].dataAsset.data.customPrefab.GetComponent<UnitEquipment>()?.data;
                }
                else
                {
                    units[i].equipmentData = units[i].dataAsset.data.equipmentData;
                }
            }

            if (i % INIT_SUBSTEP_COUNT == 0)
                yield return ((i + 1f) / units.Length);
        }

        yield return 1.0f;
    }

    /// <summary>
    /// Forwards each progress value from the custom unit loader, then converts the list it finished
    /// with into catalogue entries. The list is read from the loader's last tuple after MoveNext
    /// has returned false.
    /// </summary>
    public IEnumerator<float> LoadCustomUnits()
    {
        var loading = CustomUnitCreator.LoadAllCustomUnits();
        while (loading.MoveNext())
        {
            yield return loading.Current.Item1;
        }

        var units = loading.Current.Item2;

        if(units != null)
        {
            List<UD_Unit> uds = new List<UD_Unit>();
            for(int i = 0; i < units.Count; i++)
            {
                UD_Unit d = UD_UnitFromCustomUnitData(units[i]);
                uds.Add(d);
            }

            // A null list leaves customUnits untouched; otherwise the array is replaced outright,
            // so workshop units appended earlier are dropped.
            customUnits = uds.ToArray();
        }
    }

    /// <summary>
    /// Builds a catalogue entry for a custom unit, with an id of 10000 plus the unit's index; for
    /// example, index 3 gives id 10003. The data asset is created at runtime with type Custom, so
    /// SetInstanceData skips it and the chosen prefab is instantiated unchanged.
    /// </summary>
    public UD_Unit UD_UnitFromCustomUnitData(CustomUnitCreator.CustomUnitData data)
    {
        UD_Unit d = new UD_Unit();

        d.name = data.name;
        d.id = 10000 + data.index;
        d.description = data.description;
        d.blueIcon = data.blueIcon;
        d.redIcon = data.redIcon;
        d.area = Unit.UnitEra.CustomUnit;
        d.isCustomUnit = true;
        d.customUnitData = data;
        d.allowInDemo = true;

        // Default and Feral modes spawn on zombie prefabs, and Feral uses its own variant.
        if (data.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Default || data.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Feral)
        {
            d.dataAsset = ScriptableObject.CreateInstance<UnitAsset>();
            d.dataAsset.data.type = UnitAsset.UnitType.Custom;

            if (data.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Feral)
            {
                d.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/Character_CustomUnit_ZombieAI_Feral");
            }
            else
            {
                d.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/Character_CustomUnit_ZombieAI");
            }
        }
        else
        {
            // Other modes pick a prefab by weapon. A weapon whose prefab carries ModernWeapon
            // selects the modern AI prefab; anything else, including an id the equipment database
            // does not return, selects the ancient one. Skeleton mode uses the skeleton variant of
            // either.
            EquipmentDatabase.ED_Object weaponObj = GameManager.equipmentDatabase.GetEquipment(data.data.weaponId);
            bool isSkeleton = data.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Skeleton;

            d.dataAsset = ScriptableObject.CreateInstance<UnitAsset>();
            d.dataAsset.data.type = UnitAsset.UnitType.Custom;

            if (weaponObj != null && weaponObj.prefab != null && weaponObj.prefab.GetComponent<ModernWeapon>() != null)
                d.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/" + (!isSkeleton ? "Character_CustomUnit_ModernAI" : "Character_CustomUnit_Skeleton_ModernAI"));
            else
                d.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/" + (!isSkeleton ? "Character_CustomUnit_AncientAI" : "Character_CustomUnit_Skeleton_AncientAI"));
        }

        return d;
    }

    /// <summary>
    /// Adds workshop units after the existing custom units. Each unit's index is set to 10000 plus
    /// its list position before the entry is built, which adds another 10000, so ids land at 20000
    /// + i; for example, position 2 gives index 10002 and id 20002. Null items are skipped but
    /// still use up their position.
    /// </summary>
    public void AppendWorkshopUnits(List<CustomUnitCreator.CustomUnitData> data)
    {
        List<UD_Unit> units = new List<UD_Unit>();

        for (int i = 0; i < data.Count; i++)
        {
            if (data[i] == null)
                continue;

            data[i].index = 10000 + i;
            UD_Unit u = UD_UnitFromCustomUnitData(data[i]);
            u.isWorkshopUnit = true;

            units.Add(u);
        }

        if (customUnits == null)
            customUnits = units.ToArray();
        else
            customUnits = customUnits.Concat(units).ToArray();
    }
    /// <summary>
    /// Removes every workshop entry and keeps the loaded custom units. customUnits must be non-null
    /// when this is called.
    /// </summary>
    public void RemoveWorkshopUnits()
    {
        List<UD_Unit> list = customUnits.ToList();
        // Walks backwards, so RemoveAt only shifts entries that have already been visited.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if(list[i].isWorkshopUnit)
            {
                list.RemoveAt(i);
            }
        }

        customUnits = list.ToArray();
    }

    //InGame Loading
    public GameObject GetPrefabInstance(int id, Unit.UnitType type, CustomUnitCreator.CustomUnitData customData = null)
    {
        // Resolves the entry in one of three ways. If customData is given, a temporary entry is
        // built. Otherwise ids below 10000 go to GetUnit, and higher ids go to a search of
        // customUnits, which must then be non-null. Returns null, with a log, when no entry is
        // found or when the entry produces no instance.
        UD_Unit unit = null;

        if (customData == null)
        {
            if (id < 10000) //Only normal units
            {
                unit = GetUnit(id);
            }
            else
            {
                //Custom Unit
                unit = customUnits.FirstOrDefault(n => n.id == id);
            }
        }
        else
        {
            // The temporary entry's id is fixed at 10000. The custom wiring further down tests the
            // id argument, not this field, so it runs only when the caller also passes an id of
            // 10000 or more.
            unit = new UD_Unit();

            unit.name = customData.name;
            unit.id = 10000;
            unit.isCustomUnit = true;
            unit.customUnitData = customData;
            if (customData.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Default || customData.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Feral)
            {
                // Zombie modes override the requested team: the name gets Zombie below, and
                // PrepareInstance receives None.
                type = Unit.UnitType.None;
                unit.dataAsset = ScriptableObject.CreateInstance<UnitAsset>();
                unit.dataAsset.data.type = UnitAsset.UnitType.Custom;

                if (customData.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Feral)
                {
                    unit.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/Character_CustomUnit_ZombieAI_Feral");
                }
                else
                {
                    unit.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/Character_CustomUnit_ZombieAI");
                }
            }
            else
            {
                EquipmentDatabase.ED_Object weaponObj = GameManager.equipmentDatabase.GetEquipment(customData.data.weaponId);
                bool isSkeleton = customData.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Skeleton;

                unit.dataAsset = ScriptableObject.CreateInstance<UnitAsset>();
                unit.dataAsset.data.type = UnitAsset.UnitType.Custom;

                if (weaponObj != null && weaponObj.prefab != null && weaponObj.prefab.GetComponent<ModernWeapon>() != null)
                    unit.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/" + (!isSkeleton ? "Character_CustomUnit_ModernAI" : "Character_CustomUnit_Skeleton_ModernAI"));
                else
                    unit.dataAsset.data.customPrefab = Resources.Load<GameObject>("Character/CustomUnits/" + (!isSkeleton ? "Character_CustomUnit_AncientAI" : "Character_CustomUnit_Skeleton_AncientAI"));
            }
        }

        if(unit == null)
        {
            Debug.Log("Critical Database Error! Unit does not exist[Id: " + id + "]; UnitType: " + type );
            return null;
        }

        // A missing name becomes a placeholder so that Replace below has a string to work on.
        if (unit.name == null)
            unit.name = "Missing name";

        // Swaps Unit in the name for Enemy (Red), Ally (Blue) or Zombie (any other type). The new
        // name is written into the resolved entry, which for catalogue lookups is the stored entry
        // itself.
        unit.name = unit.name.Replace("Unit", (type == Unit.UnitType.Red) ? "Enemy" : ((type == Unit.UnitType.Blue) ? "Ally" : "Zombie"));
        // Only non-custom entries copy this name onto the instance; custom prefabs keep their own
        // name.
        var instance = unit.GetInstance();

        if (instance == null)
            return null;

        PrepareInstance(ref instance, type);

        // Custom instances receive the creator data. For every mode except Default, the unit's
        // equipment data also replaces the equipment data on the prefab.
        if (id >= 10000 && instance.GetComponent<CustomUnit>() != null)
        {
            instance.GetComponent<CustomUnit>().data = unit.customUnitData;
            if (unit.customUnitData.zombieMode != CustomUnitCreator.CustomUnitData.UnitMode.Default && instance.GetComponent<UnitEquipment>() != null && unit.customUnitData != null)
                instance.GetComponent<UnitEquipment>().data = unit.customUnitData.data;
        }

        return instance;
    }
    /// <summary>
    /// Sets team look and identity on a fresh instance. Humanoid, non-animal characters that are
    /// not vehicles, ships or zombies, and that lack DontChangeMaterialBasedOnType, get the blue
    /// material for Blue and the red one for any other type, including None. Zombie_AI instances
    /// get the zombie material unless they opt out, and ZombieUnit instances are left alone. Every
    /// other instance must carry a Unit component; it receives the type, and the object name swaps
    /// Enemy and Ally to match.
    /// </summary>
    public void PrepareInstance(ref GameObject instance, Unit.UnitType type)
    {
        if(instance.GetComponent<Vehicle>() == null && instance.GetComponent<AirVehicle>() == null && instance.GetComponent<WarPlane>() == null && instance.GetComponent<Zombie_AI>() == null && instance.GetComponent<Ship>() == null && instance.GetComponent<CharacterBodyParts>() != null && !instance.GetComponent<CharacterBodyParts>().isAnimal && instance.GetComponent<DontChangeMaterialBasedOnType>() == null)
        {
            instance.GetComponent<CharacterBodyParts>().combinedRenderer.sharedMaterial = (type == Unit.UnitType.Blue) ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
            foreach (SkinnedMeshRenderer r in instance.GetComponent<CharacterBodyParts>().singlePartRenderer)
            {
                r.sharedMaterial = (type == Unit.UnitType.Blue) ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
            }
        }

        if(instance.GetComponent<Zombie_AI>() != null)
        {
            if(!instance.GetComponent<Zombie_AI>().dontChangeMaterial)
            {
                // This branch needs a CharacterBodyParts component on the same object as
                // Zombie_AI.
                instance.GetComponent<CharacterBodyParts>().combinedRenderer.sharedMaterial = GameManager.ZombieUnitMaterial;
                foreach (SkinnedMeshRenderer r in instance.GetComponent<CharacterBodyParts>().singlePartRenderer)
                {
                    r.sharedMaterial = GameManager.ZombieUnitMaterial;
                }
            }
        }
        else if (instance.GetComponent<ZombieUnit>() != null)
        {

        }
        else
        {
            instance.GetComponent<Unit>().unitType = type;

            if (type == Unit.UnitType.Blue)
            {
                instance.name = instance.name.Replace("Enemy", "Ally");
            }
            else if (type == Unit.UnitType.Red)
            {
                instance.name = instance.name.Replace("Ally", "Enemy");
            }
        }
    }

    /// <summary>
    /// Ids are 1-based: 1 returns units[0] and units.Length returns the last entry, while 0,
    /// negatives and ids past the end return null.
    /// </summary>
    public UD_Unit GetUnit(int id)
    {
        if(id > 0 && id < (units.Length + 1))
            return units[id - 1];
        return null;
    }

    /// <summary>
    /// Counts only built-in units in the given era; customUnits is not searched.
    /// </summary>
    public int UnitAmountInEra(Unit.UnitEra era)
    {
        int a = 0;

        for(int i = 0; i < units.Length; i++)
        {
            if (units[i].area == era)
                a++;
        }

        return a;
    }

    /// <summary>
    /// One catalogue entry: display data, the UnitAsset that decides prefab and settings, filter
    /// flags, and the creator data for custom units.
    /// </summary>
    [Serializable]
    public class UD_Unit
    {
        public string name;
        public int id;
        public string description;

        [Space(1)]
        public string prefabPath = "";
        public Sprite blueIcon;
        public Sprite redIcon;
        public UnitAsset dataAsset;

        [Space(1)]
        public Unit.UnitEra area;

        [Space(1)]
        public bool allowInDemo;
        public bool isWorkshopUnit;
        public bool blackListed;
        public bool hide;

        public bool isCustomUnit;
        public CustomUnitCreator.CustomUnitData customUnitData;

        public UnitEquipment.UnitEquipmentData equipmentData;

        /// <summary>
        /// Filled on the first read of Prefab. A null result is not kept, so the lookup runs again
        /// on the next read.
        /// </summary>
        private GameObject cachedPrefab;
        public GameObject Prefab
        {
            get
            {
                if (cachedPrefab == null)
                    cachedPrefab = GetPrefab();
                return cachedPrefab;
            }
        }

        /// <summary>
        /// Shallow copy: the asset, custom data and equipment data are shared with the original.
        /// prefabPath, blackListed, hide and the cached prefab are not copied and start at their
        /// defaults.
        /// </summary>
        public UD_Unit Clone()
        {
            var u = new UD_Unit
            {
                name = name,
                id = id,
                description = description,

                blueIcon = blueIcon,
                redIcon = redIcon,
                dataAsset = dataAsset,

                area = area,

                allowInDemo = allowInDemo,
                isWorkshopUnit = isWorkshopUnit,

                isCustomUnit = isCustomUnit,
                customUnitData = customUnitData,

                equipmentData = equipmentData
            };
            return u;
        }

        /// <summary>
        /// Instantiates the prefab chosen by GetPrefab, without going through the Prefab cache,
        /// then applies the asset's settings. Returns null when there is no asset or no prefab.
        /// </summary>
        internal GameObject GetInstance()
        {
            if (dataAsset == null)
                return null;

            var prefab = GetPrefab();

            if (prefab == null)
                return null;

            var instance = GameObject.Instantiate(prefab);

            SetInstanceData(instance);

            return instance;
        }

        /// <summary>
        /// Copies the asset's tuning onto the components of a new instance; Custom assets are
        /// skipped because their prefab is used as it stands. Components that are missing are
        /// simply not configured.
        /// </summary>
        private void SetInstanceData(GameObject instance)
        {
            if (dataAsset == null || dataAsset.data.type == UnitAsset.UnitType.Custom)
                return;

            instance.name = name;

            var health = instance.GetComponent<HealthComponent>();
            if (health != null)
            {
                health.ForceHealthSet(dataAsset.data.health, false);
                health.canBePoisoned = dataAsset.data.canBePoisoned;
                health.dontDismemberUntilLowHealth = dataAsset.data.dontDismemberUntilLowHealth;
                health.damageMultiplier = dataAsset.data.damageMultiplier;
            }

            var ai = instance.GetComponent<AI>();
            if(ai != null)
            {
                ai.priorityQueue = dataAsset.data.baseAISettings.priorityQueue;
                ai.followDistance = dataAsset.data.baseAISettings.followDistance;
                ai.attackDistance = dataAsset.data.baseAISettings.attackDistance;
                ai.forceMinAttackDistance = dataAsset.data.baseAISettings.forceMinAttackDistance;
                ai.minAttackDistance = dataAsset.data.baseAISettings.minAttackDistance;
                ai.movementSpeed = dataAsset.data.baseAISettings.movementSpeed;
                ai.fieldOfView = dataAsset.data.baseAISettings.fieldOfView;

                // Each subtype block casts to the AI class expected for the asset type, so the
                // prefab for that type must hold the matching AI class or the cast throws.
                // useBayonet gives a fixed starting attachment; otherwise no attachment is set.
                if (dataAsset.data.type == UnitAsset.UnitType.Modern)
                {
                    ((Modern_AI)ai).minShootInterval = dataAsset.data.modernAISettings.shootInterval.x;
                    ((Modern_AI)ai).maxShootInterval = dataAsset.data.modernAISettings.shootInterval.y;
                    ((Modern_AI)ai).startAttachment = dataAsset.data.modernAISettings.useBayonet ? new ModernWeapon.AttachmentStartData(0, 0, 0, 0, 29, 0) : null;
                }
                else if(dataAsset.data.type == UnitAsset.UnitType.Grenade)
                {
                    Grenade_AI gai = (Grenade_AI)ai;
                    gai.grenadePrefab = dataAsset.data.grenadeAISettings.grenadePrefab;
                    gai.throwTimerRange = dataAsset.data.grenadeAISettings.throwTimerRange;
                    gai.calcUnitHeight = dataAsset.data.grenadeAISettings.calcUnitHeight;
                    gai.throwForceMultiplier = dataAsset.data.grenadeAISettings.throwForceMultiplier;
                    gai.waitUntilPreviousObjectHasBeenDestroyed = dataAsset.data.grenadeAISettings.waitUntilPreviousObjectHasBeenDestroyed;
                }
                else if(dataAsset.data.type == UnitAsset.UnitType.Advanced)
                {
                    ((Advanced_AI)ai).attackTimerRange = dataAsset.data.advancedAISettings.shootInterval;
                }
                else if(dataAsset.data.type == UnitAsset.UnitType.Healer)
                {
                    ((Healer_AI)ai).healAmount = dataAsset.data.healerAISettings.healAmount;
                }
                else if(dataAsset.data.type == UnitAsset.UnitType.Ladder)
                {
                    ((Ladder_AI)ai).ladderPrefab = dataAsset.data.ladderAISettings.ladderPrefab;
                }
                else if(dataAsset.data.type == UnitAsset.UnitType.Thrower)
                {
                    Thrower_AI tai = (Thrower_AI)ai;
                    tai.minShootInterval = dataAsset.data.throwerAISettings.throwInterval.x;
                    tai.maxShootInterval = dataAsset.data.throwerAISettings.throwInterval.y;
                    tai.throwObjectPosition = dataAsset.data.throwerAISettings.throwObjectPosition;
                    tai.throwObjectRotation = dataAsset.data.throwerAISettings.throwObjectRotation;
                    tai.flyCurve = dataAsset.data.throwerAISettings.flyCurve;
                    tai.animType = dataAsset.data.throwerAISettings.animType;

                    tai.SetPrefab(dataAsset.data.throwerAISettings.throwPrefab);
                }
            }
            
            var passive = instance.GetComponent<PassiveUnitController>();
            if(passive != null)
            {
                // Passive settings and equipment data are cloned, so changes made on one instance
                // do not reach the shared asset or other instances.
                passive.settings = dataAsset.data.passiveUnitSettings.Clone();
            }

            var equipment = instance.GetComponent<UnitEquipment>();
            if(equipment != null)
            {
                equipment.data = (UnitEquipment.UnitEquipmentData)dataAsset.data.equipmentData.Clone();
            }

        }

        /// <summary>
        /// Custom assets use their own prefab. Every other listed type maps to a shared prefab in
        /// GameManager.ResourceReferences, and an unlisted type logs a message and returns null.
        /// </summary>
        private GameObject GetPrefab()
        {
            if (dataAsset == null)
                return null;

            if (dataAsset.data.type == UnitAsset.UnitType.Custom)
            {
                if (dataAsset.data.customPrefab == null)
                    return null;

                return dataAsset.data.customPrefab;
            }

            GameObject pf = null;
            switch (dataAsset.data.type)
            {
                case UnitAsset.UnitType.Ancient:
                    pf = GameManager.ResourceReferences.ut_Ancient;
                    break;
                case UnitAsset.UnitType.Modern:
                    pf = GameManager.ResourceReferences.ut_Modern;
                    break;
                case UnitAsset.UnitType.Grenade:
                    pf = GameManager.ResourceReferences.ut_Grenade;
                    break;
                case UnitAsset.UnitType.Healer:
                    pf = GameManager.ResourceReferences.ut_Healer;
                    break;
                case UnitAsset.UnitType.Ladder:
                    pf = GameManager.ResourceReferences.ut_Ladder;
                    break;
                case UnitAsset.UnitType.Thrower:
                    pf = GameManager.ResourceReferences.ut_Thrower;
                    break;
                case UnitAsset.UnitType.Skeleton:
                    pf = GameManager.ResourceReferences.ut_Skeleton;
                    break;
                case UnitAsset.UnitType.Advanced:
                    pf = GameManager.ResourceReferences.ut_Advanced;
                    break;
                case UnitAsset.UnitType.PassiveUnit:
                    pf = GameManager.ResourceReferences.ut_PassiveUnit;
                    break;
                case UnitAsset.UnitType.Custom:
                    break;
                default:
                    Debug.Log("Missing switch label!");
                    break;
            }

            return pf;
        }
    }
}
