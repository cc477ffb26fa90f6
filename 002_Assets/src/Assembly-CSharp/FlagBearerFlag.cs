/*
 * A weapon component that heals units near its carrier. In custom battle runtime or the gladiator
 * arena it builds a child trigger sphere. Trigger events add and remove colliders in a dictionary,
 * and Update heals every tracked HealthComponent each frame. AIs are told when they enter or leave
 * the range, with a final leave notice when the component is destroyed. Start ties the component's
 * life to the root's HealthComponent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlagBearerFlag : AdvancedWeapon
{
	private void Awake()
	{
		if (GameManager.IsCustomBattleRuntime || GameManager.IsGladiatorArena)
		{
			// The child's scale of 0.01 shrinks the sphere, so its world radius is radius times
			// 0.01 times the parent's scale; radius 500 gives 5 units at unit scale.
			GameObject gameObject = new GameObject("Collider");
			gameObject.transform.SetParent(base.transform);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			gameObject.layer = LayerMask.NameToLayer("MovementColliderDetectionOnly");
			this.c = gameObject.AddComponent<SphereCollider>();
			this.c.isTrigger = true;
			this.c.radius = this.radius;
		}
	}

	private void Start()
	{
		if (base.transform.root != null)
		{
			HealthComponent component = base.transform.root.GetComponent<HealthComponent>();
			if (component != null)
			{
				// When the carrier dies the weapon is reset and only this component is destroyed,
				// which then runs the leave notices in OnDestroy.
				component.onKill += delegate()
				{
					this.ResetWeapon();
					UnityEngine.Object.Destroy(this);
				};
				return;
			}
		}
		else
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	private void Update()
	{
		foreach (HealthComponent healthComponent in this.hc.Values)
		{
			if (healthComponent != null)
			{
				// Healing is scaled by frame time, so hps is per second: hps 4 at 50 fps heals
				// 0.08 per frame.
				healthComponent.Heal(this.hps * Time.deltaTime);
			}
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Keying by collider keeps a unit from being added twice if enter fires again for it.
		if (!this.hc.ContainsKey(other))
		{
			this.hc1 = other.GetComponent<HealthComponent>();
			if (this.hc1 != null)
			{
				this.hc.Add(other, this.hc1);
			}
			this.ai1 = other.GetComponent<AI>();
			if (this.ai1 != null)
			{
				this.ai1.EnteredFlagBearerRange();
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (this.hc.ContainsKey(other))
		{
			this.hc.Remove(other);
			this.ai2 = other.GetComponent<AI>();
			if (this.ai2 != null)
			{
				this.ai2.LeftFlagBearerRange();
			}
		}
	}

	private void OnDestroy()
	{
		if (this.hc.Count > 0)
		{
			foreach (KeyValuePair<Collider, HealthComponent> keyValuePair in this.hc)
			{
				if (keyValuePair.Value != null)
				{
					// Each still-live tracked unit gets its leave notice, so no AI stays marked as
					// in range after the flag is gone.
					this.ai3 = keyValuePair.Value.GetComponent<AI>();
					if (this.ai3 != null)
					{
						this.ai3.LeftFlagBearerRange();
					}
				}
			}
		}
	}

	private Dictionary<Collider, HealthComponent> hc = new Dictionary<Collider, HealthComponent>();

	public float hps;

	public float radius;

	private SphereCollider c;

	private HealthComponent hc1;

	private AI ai1;

	private HealthComponent hc2;

	private AI ai2;

	private AI ai3;
}
