/*
 * Formats the first stats component found on the prefab into one sentence, checking for a modern
 * weapon, then an ancient weapon, then armor; anything else falls back to the stored description.
 */
using UnityEngine;

// Writes an equipment item's description from its prefab's stats (EquipmentDatabase.GenerateDescriptions).
public static class DescriptionGenerator
{
    // Items without stats to tell keep their own description.
    public static string GetDescription(EquipmentDatabase.ED_Object obj)
    {
        if (obj.prefab == null)
        {
            return obj.description;
        }

        ModernWeapon mw = obj.prefab.GetComponent<ModernWeapon>();
        if (mw != null)
        {
            // Multi-bullet weapons show total damage per shot, so damage 20 with 8 bullets reads
            // 160.
            return "Caliber: " + mw.realCaliber.ToName() + ". Damage: " + mw.damage * (mw.bulletAmount > 1 ? mw.bulletAmount : 1) +
                ". Rate of fire: " + mw.rpm + " rpm. Magazine: " + mw.magazineCapacity + " rounds.";
        }

        AncientWeapon aw = obj.prefab.GetComponent<AncientWeapon>();
        if (aw != null)
        {
            return (aw.cutBodyParts ? "Sharp" : "Blunt") + " weapon. Damage: " + aw.damage + "." + (aw.allowShield ? " Can be used with a shield." : "");
        }

        Armor armor = obj.prefab.GetComponent<Armor>();
        // Armor of class None has nothing to tell and keeps its description.
        if (armor != null && armor.armorClass != Armor.ArmorClass.None)
        {
            return "Armor " + armor.armorClass + ". Durability: " + armor.armorHp + ".";
        }

        return obj.description;
    }
}
