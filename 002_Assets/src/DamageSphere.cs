/*
 * While not deactivated, damages each health component on a character movement collider within
 * range every frame at a per-second rate, until its timer runs out.
 */
using UnityEngine;

public class DamageSphere : MonoBehaviour
{
	[HideInInspector]
	public bool deactivated = true;
	public float range;
	public float damagePerSecond;
	public float time;

	private Collider[] c;
	private HealthComponent hc;
	private float timer;

    void Awake()
    {
        timer = time;
    }

    void Update()
    {
        if (deactivated)
        {
            return;
        }

        c = Physics.OverlapSphere(gameObject.transform.position, range, LayerMask.GetMask("Character_MovementCollider"));

        for (int i = 0; i < c.Length; i++)
        {
            hc = c[i].GetComponent<HealthComponent>();
            if (hc != null)
            {
                hc.AddDamage(damagePerSecond * Time.deltaTime);
                hc = null;
            }
        }

        // Deactivated frames return early, so the timer counts only active time, and damage still
        // lands on the frame it expires.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            return;
        }

        // Destroys only this component, not its game object.
        Destroy(this);
    }
}
