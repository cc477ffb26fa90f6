/*
 * Removes its first child inside the custom battle editor. When a collider whose root is tagged
 * Vehicle enters the trigger, re-arms and detonates the attached Grenade and deals damage directly
 * to that root's HealthComponent, if it has one.
 */
using UnityEngine;

public class ATMine : MonoBehaviour {

	public float damage = 600;

    private void Start()
    {
        if (GameManager.IsCustomBattleEditor)
        {
            Destroy(transform.GetChild(0).gameObject);
        }
    }

	private void OnTriggerEnter(Collider col)
	{
		if(col.transform.root.tag == "Vehicle")
		{
			GetComponent<Grenade>().deactivated = false;
			GetComponent<Grenade>().OnCollisionEnter(null);

			if(col.transform.root.GetComponent<HealthComponent>() != null)
			{
				col.transform.root.GetComponent<HealthComponent>().AddDamage(damage);
			}
		}
	}
}
