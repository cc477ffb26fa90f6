/*
 * Asset listing the placeable environment objects, each with an id, icon, prefab, biome and kind,
 * looked up by a 1-based id.
 */
using System;
using UnityEngine;

public class EnvironmentDatabase : ScriptableObject
{
    [Serializable]
    public class ED_Object
    {
        public enum EnvironmentObjectType
        {
            /// <summary>
            /// All has the value 100, set apart from the 0 to 2 used by the concrete kinds.
            /// </summary>
            All = 100,
            Tree = 0,
            Rock = 1,
            Bush = 2,
        }

        public string name;
        public int id;
        public string description;
        public Sprite icon;
        public GameObject prefab;
        public TerrainType biome;
        public EnvironmentObjectType type;
    }

    public ED_Object[] objects;

    public GameObject GetPrefab(int id)
    {
        // Id has to be above 0 and cant exceed the initial list of objects
        if (id > 0 && id < objects.Length + 1) 
        {
            // Id n maps to objects[n - 1]; with 5 entries, ids 1 to 5 are valid and 0 or 6 return
            // null.
            return objects[id - 1].prefab;
        }

        return null;
    }
    public ED_Object GetEnvironmentObject(int id)
    {
        if (id > 0 && id < objects.Length + 1)
        {
            return objects[id - 1];
        }

        return null;
    }

    public Sprite GetIcon(int id)
    {
        ED_Object obj = GetEnvironmentObject(id);
        if (obj != null)
        {
            return obj.icon;
        }
        return null;
    }

    public void AutofillIds()
    {
        for (int i = 0; i < objects.Length; i++)
        {
            // Numbers the entries 1, 2, 3 and so on by position, matching the id - 1 lookup in
            // GetPrefab and GetEnvironmentObject; reordering the array changes the ids.
            objects[i].id = i + 1;
        }
    }
}
