/*
 * Turns a grenade into a drop marker: when it explodes, a plane spawns through SuperInvoke with a
 * value of 3. The plane flies a random path and drops over the flare's position, raised to the
 * plane's height. No equipment selection is assigned to this plane.
 */
using System;
using UnityEngine;

public class AirdropFlare : MonoBehaviour
{

    public GameObject airdropPlanePrefab;

    void Start()
    {
        gameObject.GetComponent<Grenade>().onExplode += delegate ()
        {
            this.SuperInvoke(delegate ()
            {
                AC130 ac130 = Instantiate(airdropPlanePrefab).GetComponent<AC130>();
                ac130.transform.position = new Vector3(UnityEngine.Random.Range(0f, 300f), 175f, -50);
                ac130.targetPos = new Vector3(UnityEngine.Random.Range(0f, 300f), 175f, 350f);

                // The flare's position is read when the callback runs, not at the moment of the
                // explosion.
                Vector3 drop = gameObject.transform.position;
                drop.y = ac130.transform.position.y;
                ac130.dropPosition = drop;
            }, 3);
        };
    }

}
