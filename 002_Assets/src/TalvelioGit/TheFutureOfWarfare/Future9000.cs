/*
 * A projectile that moves in a straight line each frame and, on trigger contacts, either
 * dismembers and pushes bleeding characters or sets off the Grenade component on the same object.
 * It removes itself after travelling more than 1000 units. Each bleeding target is handled once,
 * through an ignore set. After three successful dismemberments, the next bleeding target detonates
 * the grenade instead. Anything else it touches also detonates it, except filtered layers, weapons
 * and armor without a HealthComponent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Future9000Projectile : BouncyPenetrationRayProjectile
{
	Grenade grenade;
	Vector3 direction;
	float damage;
	public float speed;
	public float totalDistance;
    /// <summary>
    /// Decremented only when a living target with CharacterBodyParts is dismembered, so targets
    /// without body parts do not use up a hit.
    /// </summary>
    int hitsLeft = 3;
    HashSet<HealthComponent> ignoreList = new HashSet<HealthComponent>();
	void Awake ()
	{
		grenade = gameObject.GetComponent<Grenade>();
	}

	public override void Shoot (float damage, Vector3 direction)
	{
		this.damage = damage;
		// Normalized so that speed alone sets distance per second. Translate below uses its
		// default self space, so this vector is read in the object's local axes.
		this.direction = direction.normalized;
	}

	protected override void OnUpdate ()
	{
		transform.Translate(direction*Time.deltaTime*speed);
		totalDistance += Time.deltaTime * speed;
		// totalDistance accumulates speed times deltaTime. For example, at speed 200 the object is
		// destroyed after about five seconds of flight.
		if (totalDistance > 1000)
		{
			Destroy(gameObject);
		}
	}

    HealthComponent hc;
    CharacterBodyParts bodyParts;
    void OnTriggerEnter(Collider other)
    {
        Transform root = other.transform.root;

        if (root == owner)
            return;

        hc = root.GetComponent<HealthComponent>();

        int layer = other.gameObject.layer;
        if (hc == null)
        {
            if (layer == 8 ||
                layer == 15 ||
                layer == 17 ||
                layer == 27 ||
                other.gameObject.GetComponent<Weapon>() != null ||
                other.gameObject.GetComponent<Armor>() != null)
            {
                return;
            }
        }

        // Every body collider of one character shares the same root HealthComponent, so this set
        // stops one character from being hit again.
        if (hc != null)
            if (ignoreList.Contains(hc))
                return;

        if (hc != null && hc.CanBleed)
        {
            ignoreList.Add(hc);

            // The target is added to the ignore set before this check, so the bleeding target that
            // triggers the detonation is not processed a second time.
            if (hitsLeft == 0)
            {
                grenade.deactivated = false;
                grenade.OnCollisionEnter(null);
                return;
            }

            bodyParts = root.GetComponent<CharacterBodyParts>();
            if (bodyParts != null && hc != null && hc.NormalizedHealth > 0)
            {
                // Random.Range with integer bounds excludes the upper bound, so this dismembers 2
                // or 3 parts.
                bodyParts.DismemberRandom(UnityEngine.Random.Range(2, 4));
                
                
                Vector3 pos = transform.position;

                // Every child rigidbody of the character gets the same explosion force centred on
                // the projectile, with a 5-unit radius and 2.5 upward modifier.
                Rigidbody[] rigidbodies = hc.GetComponentsInChildren<Rigidbody>();
                for (int i = 0; i < rigidbodies.Length; i++)
                {
                    rigidbodies[i].AddExplosionForce(150, pos, 5.0f, 2.5f);
                }

                

                hitsLeft--;
            }
        }
        else
        {
            // Reached for colliders without a HealthComponent that passed the filter above, and
            // for health components that cannot bleed.
            grenade.deactivated = false;
            grenade.OnCollisionEnter(null);
        }
    }
	

}
