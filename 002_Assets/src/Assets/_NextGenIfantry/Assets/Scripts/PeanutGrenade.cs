/*
 * Splits one grenade into several. Awake hooks OnGrenadeExplode to the Grenade component's
 * onExplode event. On explosion each assigned core is detached, shown, thrown with a random
 * sideways velocity and armed, and then this object hides itself. Without a Grenade component it
 * logs a message and never subscribes.
 */
using System;
using UnityEngine;

public class PeanutGrenade : MonoBehaviour
{
    public Transform[] cores;

    private Grenade grenade;

    private Collider thisCollider;

    private void Awake()
    {
        this.grenade = base.gameObject.GetComponent<Grenade>();
        this.thisCollider = base.gameObject.GetComponent<Collider>();
        if (this.grenade == null)
        {
            print("Peanut grenade requires a Grenade component");
            return;
        }
        this.grenade.onExplode += new Grenade.Explosion(this.OnGrenadeExplode);
    }

    private void OnGrenadeExplode()
    {
        if (this.thisCollider != null)
        {
            this.thisCollider.enabled = false;
        }
        // Each non-null core needs a Rigidbody and a Grenade. Velocity is (x, 1, z) * 7 with x and
        // z between -1 and 1, so sideways speed per axis is at most 7 and upward speed is always
        // 7.
        for (int i = 0; i < this.cores.Length; i++)
        {
            if (this.cores[i] != null)
            {
                this.cores[i].SetParent(null);
                this.cores[i].gameObject.SetActive(true);
                Rigidbody component = this.cores[i].GetComponent<Rigidbody>();
                component.isKinematic = false;
                component.useGravity = true;
                component.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                component.velocity = new Vector3((UnityEngine.Random.value - 0.5f) * 2f, 1f, (UnityEngine.Random.value - 0.5f) * 2f) * 7f;
                this.cores[i].GetComponent<Grenade>().deactivated = false;
            }
        }
        base.gameObject.SetActive(false);
    }
}
