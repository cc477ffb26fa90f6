/*
 * Spawns a wolf at a cage's spawn point with the cage's unit type, and keeps a static registry of
 * live cages, added in Awake and removed in OnDestroy. In the custom battle editor the wolf
 * appears on Start. At custom battle runtime it is set to guard and unparented, and once it has a
 * target the cage's tower is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class DogCage : MonoBehaviour
{
    private static List<DogCage> instances = new List<DogCage>();

    public static List<DogCage> Instances
    {
        get
        {
            return instances;
        }
    }

    public GameObject wolfPrefab;

    public Transform wolfSpawnPos;

    public Unit.UnitType type;

    private Tower tower;

    private GameObject wolf;

    private Wolf_AI wolfAI;

    private void Awake()
    {
        Instances.Add(this);
    }

    private void Start()
    {
        tower = base.gameObject.GetComponent<Tower>();

        if (GameManager.IsCustomBattleEditor)
        {
            SpawnWolf();
        }
    }

    public void SpawnWolf()
    {
        wolf = Object.Instantiate(wolfPrefab);
        wolf.transform.SetParent(wolfSpawnPos);
        wolf.transform.localPosition = Vector3.zero;
        wolf.transform.localRotation = Quaternion.Euler(0, 45, 0);

        wolf.GetComponent<Unit>().unitType = type;
        wolf.GetComponent<MaterialChanger>().AdjustMaterials(type);

        wolfAI = wolf.GetComponent<Wolf_AI>();
        wolfAI.fieldOfView = 360;

        if (GameManager.IsCustomBattleRuntime)
        {
            wolfAI.behaviour = AI.UnitBehaviour.Guard;
            // Unparenting frees the wolf from the cage transform, so it moves on its own and is
            // not destroyed along with the cage.
            wolf.transform.SetParent(null);
        }
    }

    void Update()
    {
        if (!GameManager.IsCustomBattleRuntime)
        {
            return;
        }

        if (wolfAI != null && wolfAI.Target != null)
        {
            tower.DestroyTower();
            // Destroy(this) removes only this component, so the tower is destroyed once and the
            // check stops running.
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        Instances.Remove(this);
    }
}
