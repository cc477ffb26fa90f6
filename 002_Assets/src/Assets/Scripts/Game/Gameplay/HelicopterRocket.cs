using UnityEngine;

// A rocket hanging under a helicopter; once activated it leaves its mount and flies to the target position,
// where its Grenade part explodes.
public class HelicopterRocket : MonoBehaviour
{
	public float speed = 60f;
	public ParticleSystem trail;

	private bool active;
	private Vector3 target;
	private Grenade grenade;

	private void Awake()
	{
		grenade = gameObject.GetComponent<Grenade>();
	}

	public void Activate(Vector3 target)
	{
		this.target = target;
		active = true;

		if (grenade != null)
		{
			grenade.ignoreRoot = transform.root;
			grenade.deactivated = false;
		}

		transform.SetParent(null, true);
		transform.rotation = Quaternion.LookRotation(target - transform.position);
		if (trail != null)
		{
			trail.Play();
		}
	}

	private void Update()
	{
		if (!active)
		{
			return;
		}

		transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
		if (transform.position == target)
		{
			Hit();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (active)
		{
			Hit();
		}
	}

	private void Hit()
	{
		active = false;
		if (grenade != null)
		{
			grenade.OnCollisionEnter(null);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
