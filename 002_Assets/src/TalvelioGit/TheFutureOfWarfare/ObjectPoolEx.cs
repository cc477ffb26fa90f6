using System.Collections.Generic;
using UnityEngine;

// A pool of copies of one prefab that live across scenes: Get hands out an inactive copy (or a new one), Add takes it back.
public class ObjectPoolEx
{
    public ObjectPoolExSettings.ObjectPoolId id;

    private GameObject prefab;
    private readonly List<GameObject> all = new List<GameObject>();
    private readonly Stack<GameObject> free = new Stack<GameObject>();

    public static ObjectPoolEx Create(GameObject prefab, int amountToPregenerate, ObjectPoolExSettings.ObjectPoolId id)
    {
        ObjectPoolEx pool = new ObjectPoolEx { prefab = prefab, id = id };
        for (int i = 0; i < amountToPregenerate; i++)
            pool.Add(pool.Instantiate());
        return pool;
    }

    private GameObject Instantiate()
    {
        GameObject obj = Object.Instantiate(prefab);
        Object.DontDestroyOnLoad(obj);
        all.Add(obj);
        return obj;
    }

    // An inactive object, skipping copies destroyed since they were added
    private GameObject Take()
    {
        while (free.Count > 0)
        {
            GameObject obj = free.Pop();
            if (obj != null)
                return obj;
        }
        return Instantiate();
    }

    public GameObject Get()
    {
        GameObject obj = Take();
        obj.SetActive(true);
        return obj;
    }

    public GameObject Get(Vector3 position)
    {
        GameObject obj = Take();
        obj.transform.position = position;
        obj.SetActive(true);
        return obj;
    }

    // Deactivates the object and keeps it for the next Get; adding it twice keeps it once
    public void Add(GameObject obj)
    {
        if (obj == null || free.Contains(obj))
            return;
        obj.SetActive(false);
        obj.transform.SetParent(null);
        Object.DontDestroyOnLoad(obj);
        free.Push(obj);
    }

    // Takes back every copy still alive (called when a scene is loaded) and forgets destroyed ones
    public void Clear()
    {
        all.RemoveAll(obj => obj == null);
        free.Clear();
        for (int i = 0; i < all.Count; i++)
        {
            all[i].SetActive(false);
            free.Push(all[i]);
        }
    }
}
