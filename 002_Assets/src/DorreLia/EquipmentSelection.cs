using System;
using System.Linq;
using UnityEngine;

// What an airdrop package may hold: the equipment of the eras and kinds the battle's airdrop settings allow.
public class EquipmentSelection
{
    private CustomBattleData.AirdropSettings settings;

    private static readonly Weapon.WeaponAnimationType[] rangedTypes = new Weapon.WeaponAnimationType[]
    {
        Weapon.WeaponAnimationType.Pistol, Weapon.WeaponAnimationType.Rifle, Weapon.WeaponAnimationType.Bow, Weapon.WeaponAnimationType.Crossbow,
        Weapon.WeaponAnimationType.Blowpipe, Weapon.WeaponAnimationType.Sling, Weapon.WeaponAnimationType.RPG, Weapon.WeaponAnimationType.Minigun
    };

    public EquipmentSelection(CustomBattleData.AirdropSettings settings)
    {
        this.settings = settings;
    }

    // A random allowed prefab of one of these types, or null when none is allowed.
    public GameObject GetItem(EquipmentDatabase.EquipmentType[] types)
    {
        EquipmentDatabase.ED_Object[] items = GameManager.equipmentDatabase.objects
            .Where(n => n != null && n.prefab != null && !n.hide && Array.IndexOf(types, n.type) != -1 && IsAllowed(n)).ToArray();
        return items.Length == 0 ? null : items[UnityEngine.Random.Range(0, items.Length)].prefab;
    }

    private bool IsAllowed(EquipmentDatabase.ED_Object item)
    {
        // No settings (older battles): everything, as AirdropSettingsPanel shows them.
        if (settings == null)
        {
            return true;
        }
        // Equipment of era All belongs to every era, as EquipmentPanel's era restrictions treat it.
        if (settings.allowedEras != null && item.era != Unit.UnitEra.All && !settings.allowedEras.Any(n => n.item2 && n.item1 == item.era))
        {
            return false;
        }
        if (item.type == EquipmentDatabase.EquipmentType.Grenade || item.prefab.GetComponent<Grenade>() != null)
        {
            return settings.allowGrenadeType;
        }
        if (item.prefab.GetComponent<SupportEquipment>() != null)
        {
            return settings.allowSupportType;
        }
        Weapon weapon = item.prefab.GetComponent<Weapon>();
        if (weapon == null)
        {
            return true;
        }
        return weapon is ModernWeapon || Array.IndexOf(rangedTypes, weapon.type) != -1 ? settings.allowRangedType : settings.allowMeleeType;
    }
}
