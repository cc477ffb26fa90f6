/*
 * When the attached Grenade explodes, spawns the Jet prefab from Resources and initialises it at
 * this position.
 */
using UnityEngine;

public class AirStrikeGrenade : MonoBehaviour
{
    void Awake()
    {
        gameObject.GetComponent<Grenade>().onExplode += delegate
        {
            Instantiate(Resources.Load<GameObject>("Prefabs/Jet")).GetComponent<Jet>().Init(gameObject.transform.position);
        };
    }
}
