/*
 * When the attached Grenade explodes, adds poisonAmount to every poisonable HealthComponent found
 * on colliders of the Character_MovementCollider layer within range, then destroys the grenade
 * object.
 */
using ModelShark;
using UnityEngine;

public class PoisonGrenade : MonoBehaviour
{
	public float poisonAmount;
	public float range;

	private void Awake()
	{
		gameObject.GetComponent<Grenade>().onExplode += () =>
		{
			HealthComponent healthComponent = null;
			foreach (Collider collider in Physics.OverlapSphere(gameObject.transform.position, range, LayerMask.GetMask(new string[] { "Character_MovementCollider" })))
			{
				healthComponent = collider.GetComponent<HealthComponent>();
				
				if (healthComponent != null)               
					if (healthComponent.canBePoisoned)
						healthComponent.Poison += poisonAmount;
			}
			
			Destroy(gameObject);
		};
	}
}
