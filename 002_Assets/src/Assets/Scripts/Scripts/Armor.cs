/*
 * An armor piece worn by a character. It places itself on its parent, reduces incoming damage and
 * loses durability from bullets, and falls off as a physics body when the wearer dies if
 * dropOnKill is set. Bullet handling compares the bullet's pen with a pen value derived from the
 * armor class, and the static helpers turn the gap into a damage factor. The piece also answers
 * the interaction system's IReceivableObject queries and can only be picked up while detached.
 */
using System;
using UnityEngine;

public class Armor : MonoBehaviour, IReceivableObject {
	[HideInInspector] public bool isRightPlate;

	public Rigidbody Rb {
		get {
			return rb;
		}
	}

	[Header("Color")]
	public bool ignoreMaterial;
	public bool canChangeColor;
	public MaterialProp[] defaultColors;

	[Serializable]
	public struct MaterialProp : IEquatable<MaterialProp> {
		public Color color;
		public float metallic;
		public float smoothness;
		/// <summary>
		/// Compares all three fields exactly, with no tolerance for float rounding.
		/// </summary>
		public bool Equals(MaterialProp other) {
			return other.color == color && metallic == other.metallic && smoothness == other.smoothness;
		}
	}
	
	[Header("Position")]
	public bool dontChangePosition;
	public Vector3 defaultPosition;
	public Vector3 defaultRotation;
	[Header("Arm Plate Settings")]
	public bool isArmPlate;
	public Vector3 rightArmPosition;
	public Vector3 rightArmRotation;
	public Mesh alternativeRightMesh;
	public Mesh alternativeLowerMesh;
	public Mesh alternativeRightLowerMesh;
	
	
	public Clothing.Perks perks;

	public Armor.ArmorClass armorClass;
	public float armorHp;

	[Space(15)]
	[SerializeField] [Range(0f, 1f)]
	private float meleeWeaponProtection;

	[SerializeField] [Range(0f, 1f)]
	private float hitWeaponProtection;
	/// <summary>
	/// Any nonzero melee protection counts. The multipliers below turn a protection of 0.3 into a
	/// damage factor of 0.7.
	/// </summary>
	public bool HasMeleeWeaponProtection {
		get => meleeWeaponProtection != 0f;
	}
	public float MeleeWeaponMultiplier {
		get => 1f - meleeWeaponProtection;
	}
	public float HitWeaponMultiplier {
		get => 1f - hitWeaponProtection;
	}

	[Serializable]
	public class CaliberSettings {
		public ModernWeapon.Caliber caliber;
		[SerializeField][Range(0f, 1f)]
		private float damageProtection;
		public float DamageMultiplier {
			get => 1f - damageProtection;
		}
	}

	public float lowerDistanceMultiplier = 1f;
	public float armorHpMultiplier = 1f;
	public bool isMetal = true;

	public bool dropOnKill;

	public IReceivableObjectType type;

    #region Calculations
    /// <summary>
    /// These enum values are not the pen values used against bullets; ArmorClassToPen maps each
    /// class to its own number.
    /// </summary>
    public enum ArmorClass {
		None = 0,
		Class1 = 25,
		Class2 = 50,
		Class3 = 75,
		Class4 = 100,
	}

	#region Static
	/// <summary>
	/// Damage factor used when the bullet's pen falls 10 or more below the protection.
	/// </summary>
	private const float endMultiplier = 0.1f;

	/// <summary>
	/// Example: protection 40 and bullet pen 35 give 1 - 5/10 = 0.5. Pen 40 gives 1, and pen 30 or
	/// lower gives endMultiplier.
	/// </summary>
	public static float GetLowPenMultiplier (float penProt, float bulletPen) {
		if (bulletPen > penProt-10f) {
			return 1f - (penProt - bulletPen ) / 10f;
		}
		return endMultiplier;
	}

	/// <summary>
	/// Example: a pen 3 above the protection gives 0.3, and a pen equal or lower gives 0.
	/// </summary>
	public static float GetHighPenMultiplier (float penProt, float bulletPen) {
		//10 higher or more is 100%
		//Less than 10 higher, would lean to 0%, 5 higher makes it 50%

		return Mathf.Clamp(0.1f * (bulletPen - penProt), 0f, 1f);
	}
	#endregion

	private Rigidbody rb;
    #endregion

    void Start () {
		gameObject.tag = "Armor";

		// Only parented armor is snapped to a preset pose, so loose armor keeps its world
		// placement. Right-side arm plates use their own pose.
		if (!dontChangePosition) {
			if (transform.parent != null) {
				if (isArmPlate && isRightPlate) {
					gameObject.transform.localPosition = rightArmPosition;
					gameObject.transform.localRotation = Quaternion.Euler(rightArmRotation);
				}
				else {
					gameObject.transform.localPosition = defaultPosition;
					gameObject.transform.localRotation = Quaternion.Euler(defaultRotation);
				}
			}
		}
		if (dropOnKill) {
			HealthComponent hc = transform.root.GetComponent<HealthComponent>();
			if (hc != null) {
				// On the wearer's death, the piece is unparented, given full physics and
				// collision, and destroyed after a random delay within the despawn range.
				hc.onKill += () => {
					gameObject.GetComponent<Collider>().enabled = true;
					var rb_0 = gameObject.GetComponent<Rigidbody>();
					rb_0.isKinematic = false;
					rb_0.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
					rb_0.useGravity = true;
					rb_0.constraints = RigidbodyConstraints.None;
					transform.SetParent(null);
					Destroy(gameObject, UnityEngine.Random.Range(DespawnData.minBodyPartTime, DespawnData.maxBodyPartTime));
				};
			}
		}
		// Cached last in Start; ResetArmor adds a new Rigidbody if this is still null.
		rb = gameObject.GetComponent<Rigidbody>();
	}

	/// <summary>
	/// Detaches the armor and makes it a falling physics body. Helmets also move to the Default
	/// layer.
	/// </summary>
	public void ResetArmor () {
		transform.SetParent(null);
		if (rb == null) {
			rb = gameObject.AddComponent<Rigidbody>();
		}
		else {
			rb.useGravity = true;
			rb.isKinematic = false;
		}

		if (type == IReceivableObjectType.Helmet) {
			gameObject.layer = LayerMask.NameToLayer("Default");
		}
	}

	/// <summary>
	/// Returns the damage multiplier for a bullet and wears down armorHp. Example with Class2 (pen
	/// 40): a bullet of pen 35 returns 0.5 and costs hp scaled by armorDamage, armorHpMultiplier
	/// and 1.5. A bullet of pen 50 costs armorDamage times armorHpMultiplier and returns 1.
	/// </summary>
	public float Impact (Bullet bullet) {
		if (armorClass == ArmorClass.None || armorHp <= 0f) {
			//The armor has no armor class, or it has no durability left, return 1 for damage multiplier.
			return 1f;
		}

		int armorPen = Armor.ArmorClassToPen(armorClass);
		if (bullet.pen <= armorPen) {
			float pen = (1f - (armorPen - bullet.pen) / armorPen) * bullet.armorDamage * armorHpMultiplier * 1.5f;
			armorHp -= pen;
			return Armor.GetLowPenMultiplier(armorPen, bullet.pen);
		}
		//bullet pen higher than armor pen
		armorHp -= bullet.armorDamage * armorHpMultiplier;

		//Armor is fully penetrated, return 1 for damage multiplier
		return 1f;
	}

	/// <summary>
	/// Pen value per class: 0 for None, and 20, 40, 60 and 80 for Class1 to Class4.
	/// </summary>
	public static int ArmorClassToPen (Armor.ArmorClass ac) {
		switch (ac) {
		case Armor.ArmorClass.None:
			return 0;
		case Armor.ArmorClass.Class1:
			return 20;
		case Armor.ArmorClass.Class2:
			return 40;
		case Armor.ArmorClass.Class3:
			return 60;
		case Armor.ArmorClass.Class4:
			return 80;
		default:
			print("Missing switch label!");
			return 0;
		}
	}

	#region IReceivableObject
	/// <summary>
	/// Worn armor has a parent, so only detached pieces can be picked up.
	/// </summary>
	bool IReceivableObject.CanBeReceived () {
		//Can be received
		return transform.parent == null;
	}

	IReceivableObjectType IReceivableObject.GetReceivableObjectType () {
		return type;
	}

	Vector3 IReceivableObject.GetPosition () {
		return transform.position;
	}

	GameObject IReceivableObject.GetGameObject () {
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// destroyed piece returns null instead of failing on gameObject.
		if (this == null) {
			return null;
		}

		return gameObject;
	}

	void IReceivableObject.Register () {
		CharacterInteractionManager.allObjects.Add(this);
	}

	void IReceivableObject.Unregister () {
		CharacterInteractionManager.allObjects.Remove(this);
	}

	bool IReceivableObject.CanGetAmmoFrom () {
		//Can not be ammo given to 
		return false;
	}

	Tuple<BulletDatabase.Caliber, int> IReceivableObject.GetAmmo () {
		return null;
	}

	bool IReceivableObject.IsRaycastOnly () {
		return true;
	}
	#endregion
}
