/*
 * Spawns horses at a building's spawn points and keeps a static list of every stable that exists.
 * Start spawns them only in the custom battle editor. Otherwise SpawnHorses must be called, and
 * only after Start, because its runtime branch reads the Tower that Start looked up.
 */
using System.Collections.Generic;
using UnityEngine;

public class HorseStable : MonoBehaviour
{
    public GameObject horsePrefab;
    public Transform[] horseSpawnPoints;

    private Tower tower;

    public static List<HorseStable> Instances
    {
        get { return instances; }
    }
    static List<HorseStable> instances = new List<HorseStable>();

    void Awake()
    {
        instances.Add(this);
    }

    void Start()
    {
        tower = gameObject.GetComponent<Tower>();

        if (GameManager.IsCustomBattleEditor)
        {
            SpawnHorses();
        }
    }

    public void SpawnHorses()
    {
        for (int i = 0; i < horseSpawnPoints.Length; i++)
        {
            GameObject horse = Instantiate(horsePrefab);
            horse.transform.SetParent(horseSpawnPoints[i]);
            horse.transform.localPosition = Vector3.zero;
            horse.transform.localRotation = Quaternion.Euler(0, -90, 0);
            horse.transform.localScale = Vector3.one;

            if (GameManager.IsCustomBattleRuntime)
            {
                // Unparenting keeps the world pose, so the horse stands free and belongs to the
                // tower owner's faction.
                horse.transform.SetParent(null);

                horse.GetComponent<Unit>().unitType = tower.Owner;
                horse.GetComponent<Animal>().UpdateFactionRenderer(tower.Owner);
            }
            else
            {
                // Elsewhere the Animal behaviour is removed and the horse stays a static prop
                // under its spawn point.
                Destroy(horse.GetComponent<Animal>());
            }
        }
    }

    void OnDestroy()
    {
        instances.Remove(this);
    }
}
