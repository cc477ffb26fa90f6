/*
 * Whenever a collider enters its trigger during custom battle runtime, re-arms the attached
 * Grenade and detonates it by passing a null collision.
 */
using UnityEngine;

public class APMine : MonoBehaviour {

	public float damage = 600;
    private void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("MovementColliderDetectionOnly");
    }

    private void OnTriggerEnter(Collider col)
	{
        if (!GameManager.IsCustomBattleRuntime)
            return;
        
        GetComponent<Grenade>().deactivated = false;
        GetComponent<Grenade>().OnCollisionEnter(null);
	}
}
