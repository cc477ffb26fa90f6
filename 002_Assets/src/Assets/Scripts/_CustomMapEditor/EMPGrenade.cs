/*
 * When the attached Grenade explodes, every registered EMPAffectedObject within range of the
 * grenade's position, measured in full 3D, is destroyed. The grenade object then removes itself 15
 * to 20 seconds later.
 */
using System;
using UnityEngine;

public class EMPGrenade : MonoBehaviour
{
    public float range;

    void Awake()
    {
        GetComponent<Grenade>().onExplode += delegate
        {
            Vector3 ownPos = transform.position;
            for (int i = 0; i < EMPAffectedObject.Instances.Count; i++)
            {
                if (Vector3.Distance(EMPAffectedObject.Instances[i].Position, ownPos) <= range)
                {
                    EMPAffectedObject.Instances[i].DestroyTarget();
                }
            }

            Destroy(gameObject, UnityEngine.Random.Range(15f, 20f));
        };
    }
}
