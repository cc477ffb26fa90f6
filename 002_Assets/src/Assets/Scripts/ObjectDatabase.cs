using System;
using UnityEngine;

// The objects the editor can place (buildings, siege weapons, props...). Ids start at 1.
public class ObjectDatabase : ScriptableObject
{
    [Serializable]
    public class OD_Object
    {
        public enum ObjectFilterCategory
        {
            All = 100,
            Buildings = 0,
            Fortifications = 1,
            SiegeWeapons = 2,
            Vehicles = 3,
            Ships = 4,
            Props = 5,
            Other = 6,
        }

        public string name;
        public int id;
        public string description;
        public Sprite icon;
        public GameObject prefab;
        public GameObject[] variants; //other looks of the object: variant 0 is the prefab, variant i is variants[i - 1]
        public ObjectFilterCategory category;
        public bool hide;
    }

    public OD_Object[] objects;

    // Returns the prefab of the object and the variant used; a variant index below 0 picks one at random.
    public (GameObject, int) GetPrefab(int id, int variantIndex = -1)
    {
        if (objects == null || id < 1 || id > objects.Length)
            return (null, variantIndex);

        OD_Object obj = objects[id - 1];
        int count = obj.variants == null ? 0 : obj.variants.Length;
        if (variantIndex < 0 || variantIndex > count)
            variantIndex = count > 0 ? UnityEngine.Random.Range(0, count + 1) : 0;

        return (variantIndex == 0 ? obj.prefab : obj.variants[variantIndex - 1], variantIndex);
    }
}
