/*
 * When the Grenade on the same object explodes, poison is added to every health component within
 * range on the character movement collider layer that can be poisoned. Awake expects a Grenade
 * component on the same object.
 */
using UnityEngine;
 
public class MustardBomb : MonoBehaviour
{
    public float range;
    public float poisonAmount;
 
    void Awake()
    {
        gameObject.GetComponent<Grenade>().onExplode += () =>
        {
            // Only colliders on the Character_MovementCollider layer are found, so other layers
            // within range are not affected.
            Collider[] colliders = Physics.OverlapSphere(gameObject.transform.position, range, LayerMask.GetMask("Character_MovementCollider"));
            HealthComponent healthComponent = null;
            for (int i = 0; i < colliders.Length; i++)
            {
                healthComponent = colliders[i].GetComponent<HealthComponent>();
                if (healthComponent != null)
                {
                    // Targets that cannot be poisoned are left unchanged.
                    if (healthComponent.canBePoisoned)
                    {
                        healthComponent.Poison += poisonAmount;
                    }
                }
            }
        };
    }
}
