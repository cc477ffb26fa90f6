/*
 * When the Grenade on the same object explodes, AddFlame is called with flameAmount on every
 * health component within range on the character movement collider layer.
 */
using UnityEngine;
 
public class NapalmBomb : MonoBehaviour
{
    public float range;
    public float flameAmount;
 
    void Awake()
    {
        gameObject.GetComponent<Grenade>().onExplode += () =>
        {
            // The search is limited to the Character_MovementCollider layer.
            Collider[] colliders = Physics.OverlapSphere(gameObject.transform.position, range, LayerMask.GetMask("Character_MovementCollider"));
            HealthComponent healthComponent = null;
            for (int i = 0; i < colliders.Length; i++)
            {
                healthComponent = colliders[i].GetComponent<HealthComponent>();
                if (healthComponent != null)
                {
                    // Unlike the poison bomb, no check is made here before the flame is applied.
                    healthComponent.AddFlame(flameAmount);
                }
            }
        };
    }
}
