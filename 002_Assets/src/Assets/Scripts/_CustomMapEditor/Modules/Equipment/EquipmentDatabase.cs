/*
 * Asset listing all equipment with its id, icon, prefab, era and slot type, looked up by a 1-based
 * id. It also provides random picks by type, weapon damage lookups and description generation.
 */
using System;
using System.Linq;
using UnityEngine;

public class EquipmentDatabase : ScriptableObject
{
    public enum EquipmentType
    {
        PrimaryWeapon, SecondaryWeapon, Shield, Grenade, Support, Rpg, Helmet, ChestPlate, ArmPlate, UpperBodyClothing, TrowsersClothing, ShoesClothing, FaceDecoration, LegPlate, Glove, Backpack
    }

    [Serializable]
    public class ED_Object
    {
        public string name;
        public int id;
        public string description;
        public Sprite icon;
        public GameObject prefab;
        public Unit.UnitEra era;
        public EquipmentType type;

        public bool allowInDemo;
        public bool hide;
    }

    public ED_Object[] objects;

    public GameObject GetPrefab(int id)
    {
        // For support equipment, the id is written onto the prefab's own SupportEquipment
        // component, so objects instantiated from the returned prefab carry it.
        ED_Object equip = GetEquipment(id);
        if (equip != null)
        {
            // Set equipment id on support equipment
            if (equip.prefab.GetComponent<SupportEquipment>() != null)
                equip.prefab.GetComponent<SupportEquipment>().id = id;
            return equip.prefab;
        }

        return null;
    }
    public ED_Object GetEquipment(int id)
    {
        if (id > 0 && id < objects.Length + 1) 
        {
            // Id n maps to objects[n - 1]; 0 or anything past the array length returns null.
            return objects[id - 1];
        }

        return null;
    }

    public ED_Object GetEquipment(GameObject prefab)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            // Compares prefabs by reference and returns the first matching entry, or null if none
            // matches.
            if (objects[i].prefab == prefab)
            {
                return objects[i];
            }
        }
        return null;
    }

    public Sprite GetIcon(int id)
    {
        ED_Object equip = GetEquipment(id);
        if (equip != null)
        {
            return equip.icon;
        }
        return null;
    }

    public GameObject GetRandomEquipment(EquipmentType[] allowedTypes)
    {

        // Keeps the entries whose type is in allowedTypes and picks one uniformly; the integer
        // Random.Range excludes its upper bound, so each index from 0 to Length - 1 can come up.
        // The pick is resolved through its id, which relies on each id matching its position.
        ED_Object[] viableObjects = objects.Where(n => Array.IndexOf(allowedTypes, n.type) != -1).ToArray();
        GameObject randomPrefab = GetPrefab(viableObjects[UnityEngine.Random.Range(0, viableObjects.Length)].id);
        return randomPrefab;
    }

    public float GetWeaponDamage(int id)
    {
        ED_Object equip = GetEquipment(id);
        if (equip != null)
        {
            GameObject prefab = equip.prefab;
            if (prefab != null)
            {
                var weapon = prefab.GetComponent<Weapon>();
                // Only AncientWeapon and ModernWeapon expose damage; any other weapon, a missing
                // prefab or an unknown id yields 0.
                if (weapon is AncientWeapon)
                {
                    return ((AncientWeapon)weapon).damage;
                }
                else if (weapon is ModernWeapon)
                {
                    return ((ModernWeapon)weapon).damage;
                }
            }
        }

        return 0;
    }

    public void GenerateDescriptions()
    {
        for (int i = 0; i < objects.Length; i++)
        {
            // Overwrites every entry's description with a generated one.
            objects[i].description = DescriptionGenerator.GetDescription(objects[i]);
        }
    }
}
