/*
 * Spawns supply planes at a fixed interval once a custom battle has begun. Awake publishes the
 * component as a static Instance and loads the AC-130 prefab. Init must run before battle start to
 * set the interval and build the shared EquipmentSelection. Each plane then gets a random flight
 * path and a drop point, and all planes carry that same selection.
 */
using System;
using UnityEngine;

public class AirdropController : MonoBehaviour
{

    public static AirdropController Instance
    {
        get;
        private set;
    }

    private GameObject ac130Prefab;

    private float interval;
    private float timer;
    public float Timer
    {
        get
        {
            return timer;
        }
    }

    private EquipmentSelection es;

    void Awake()
    {
        Instance = this;
        ac130Prefab = Resources.Load<GameObject>("Prefabs/AC-130");
    }

    public void Init(CustomBattleData.AirdropInterval airdropInterval, CustomBattleData.AirdropSettings airdropSettings)
    {
        // The enum member's integer value is used as seconds, since Update counts the timer down
        // by Time.deltaTime.
        interval = (int)airdropInterval;
        // The first plane comes after half an interval: with an interval of 120, the first drop is
        // at 60 s and then every 120 s.
        timer = interval * 0.5f;
        es = new EquipmentSelection(airdropSettings);
    }

    void Update()
    {
        if (!CustomBattleRuntime.BattleStarted)
        {
            return;
        }

        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            timer = interval;
            AC130 a = Instantiate(ac130Prefab).GetComponent<AC130>();
            // Planes fly from z -50 to z 350 at height 175, starting and ending at random x
            // between 0 and 300.
            a.transform.position = new Vector3(UnityEngine.Random.Range(0f, 300f), 175f, -50);
            a.targetPos = new Vector3(UnityEngine.Random.Range(0f, 300f), 175f, 350f);
            // The drop point lies 33% to 66% of the way along the path. For a start of
            // (100,175,-50), a target of (200,175,350) and a factor of 0.5, the drop point is
            // (150,175,150).
            a.dropPosition = a.transform.position + (a.targetPos - a.transform.position) * UnityEngine.Random.Range(0.33f, 0.66f);
            a.equipment = es;
        }
    }
}
