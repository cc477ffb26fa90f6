/*
 * A pickable shield that joins CharacterInteractionManager.allObjects on Awake and leaves it on
 * destroy, so it can be found as a receivable object. It can be received only while it has no
 * parent. ResetShield drops it as a free rigidbody and schedules its destruction in 60 seconds,
 * which CancelShieldDestroyDelayed stops. SetFaction swaps one material slot per side, and the
 * shield offers no ammo.
 */
using System;
using UnityEngine;

public class Shield : MonoBehaviour, IReceivableObject
{
	private void Awake()
	{
		this.rb = base.gameObject.GetComponent<Rigidbody>();
		base.gameObject.tag = "Shield";
		this.Register();
	}

	public void ResetShield()
	{
		// Fetches the Rigidbody again in case Awake has not run yet.
		if (this.rb == null)
		{
			this.rb = base.gameObject.GetComponent<Rigidbody>();
		}
		base.gameObject.transform.SetParent(null);
		this.rb.isKinematic = false;
		// ContinuousDynamic stops a fast-falling shield from passing through thin colliders.
		this.rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
		this.rb.useGravity = true;
		this.rb.constraints = RigidbodyConstraints.None;
		this.DestroyShieldDelayed();
	}

	public void DestroyShieldDelayed()
	{
		base.Invoke("Internal_DestroyShield", 60f);
	}

	public void CancelShieldDestroyDelayed()
	{
		base.CancelInvoke("Internal_DestroyShield");
	}

	private void Internal_DestroyShield()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnDestroy()
	{
		this.Unregister();
	}

	public void SetFaction(Unit.UnitType type)
	{
		if (this.dontChangeMaterial)
		{
			return;
		}
		Renderer component = base.gameObject.GetComponent<Renderer>();
		// sharedMaterials returns a copy, so the edited array is assigned back below;
		// materialIndexToChange must lie within its length.
		Material[] sharedMaterials = component.sharedMaterials;
		switch (type)
		{
		case Unit.UnitType.Blue:
			sharedMaterials[this.materialIndexToChange] = this.blueMaterial;
			break;
		case Unit.UnitType.Red:
			sharedMaterials[this.materialIndexToChange] = this.redMaterial;
			break;
		case Unit.UnitType.None:
			sharedMaterials[this.materialIndexToChange] = this.noneMaterial;
			break;
		default:
			MonoBehaviour.print("Missing switch label");
			break;
		}
		component.sharedMaterials = sharedMaterials;
	}

	public Vector3 GetPosition()
	{
		return base.transform.position;
	}

	public bool CanBeReceived()
	{
		return base.transform.parent == null;
	}

	public IReceivableObjectType GetReceivableObjectType()
	{
		return IReceivableObjectType.Shield;
	}

	public GameObject GetGameObject()
	{
		// Unity's overloaded == is true once the component has been destroyed, so callers get null
		// instead of a dead object.
		if (this == null)
		{
			return null;
		}
		return base.gameObject;
	}

	public void Register()
	{
		CharacterInteractionManager.allObjects.Add(this);
	}

	public void Unregister()
	{
		CharacterInteractionManager.allObjects.Remove(this);
	}

	public bool CanGetAmmoFrom()
	{
		return false;
	}

	public Tuple<BulletDatabase.Caliber, int> GetAmmo()
	{
		return new Tuple<BulletDatabase.Caliber, int>();
	}

	public bool IsRaycastOnly()
	{
		return false;
	}

	[Header("Position")]
	public Vector3 defaultPosition;

	public Vector3 defaultRotation;

	[Header("Rest Position")]
	public Vector3 restPosition;

	public Vector3 restRotation;

	[Header("Material")]
	public bool dontChangeMaterial;

	public int materialIndexToChange;

	public Material noneMaterial;

	public Material blueMaterial;

	public Material redMaterial;

	[HideInInspector]
	public Rigidbody rb;
}
