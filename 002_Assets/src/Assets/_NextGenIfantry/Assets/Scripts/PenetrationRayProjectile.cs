/*
 * Hits everything along a straight line within range. Shoot hands a closure to SuperInvoke that
 * casts a ray collecting every collider within range. It damages and marks each hit not belonging
 * to owner, then moves the projectile by the full ray vector. owner must be the shooter's root
 * transform for the self-check to work.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class PenetrationRayProjectile : MonoBehaviour
{
    public float range;

    [HideInInspector]
    public Transform owner;

    public void Shoot(float damage, Vector3 direction)
    {
        this.SuperInvoke(() => {
            Vector3 vector3 = direction.normalized * this.range;
            RaycastHit[] raycastHitArray = Physics.RaycastAll(this.transform.position, vector3, this.range);
            for (int i = 0; i < raycastHitArray.Length; i++)
            {
                // Hits are compared by root, so any collider under the shooter's hierarchy is
                // skipped. Damage is added per collider hit, so a root with several colliders on
                // the ray takes it several times. The melt effect spawns even without a
                // HealthComponent and is destroyed after 2 seconds.
                if (raycastHitArray[i].transform.root != this.owner)
                {
                    HealthComponent component = raycastHitArray[i].transform.root.GetComponent<HealthComponent>();
                    if (component != null)
                    {
                        component.AddDamage(damage);
                        if (component.CanBleed)
                        {
                            BloodSplashManager.ShowBloodSplash(raycastHitArray[i].point, raycastHitArray[i].normal, component.Type);
                        }
                    }
                    ParticleSystem particleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(GameManager.ResourceReferences.materialMeltingGunEffect).GetComponent<ParticleSystem>();
                    particleSystem.transform.position = raycastHitArray[i].point;
                    particleSystem.transform.rotation = Quaternion.LookRotation(raycastHitArray[i].normal);
                    particleSystem.Play();
                    UnityEngine.Object.Destroy(particleSystem.gameObject, 2f);
                }
            }
            this.transform.Translate(vector3);
        }, 1);
    }
}
