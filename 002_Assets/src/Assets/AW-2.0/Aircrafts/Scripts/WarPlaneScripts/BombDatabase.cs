/*
 * GetPrefab and GetName both use GetBomb, a linear search for the first entry with that id, and
 * give null when no entry matches.
 */
using System;
using UnityEngine;

// The bombs a war plane can carry (WarPlanePanel, WarPlane), by id.
public class BombDatabase : ScriptableObject
{
    [Serializable]
    public class BD_Object
    {
        public string name;
        public int id;
        public Sprite icon;
        public GameObject prefab;
    }

    public BD_Object[] bombs;

    public GameObject GetPrefab(int id)
    {
        BD_Object bomb = GetBomb(id);
        return bomb == null ? null : bomb.prefab;
    }

    public string GetName(int id)
    {
        BD_Object bomb = GetBomb(id);
        return bomb == null ? null : bomb.name;
    }

    BD_Object GetBomb(int id)
    {
        // An id listed twice always resolves to its earlier entry.
        for (int i = 0; i < bombs.Length; i++)
        {
            if (bombs[i].id == id)
            {
                return bombs[i];
            }
        }
        return null;
    }
}
