/*
 * Base component for every weapon. When enabled it tags itself for pickup, records whether it also
 * carries AncientWeapon or AdvancedWeapon, caches its Rigidbody and stops collisions with its
 * first child's colliders. ResetWeapon drops the weapon as a free physics object, marks it
 * deactivated and schedules its destruction 60 seconds later, which CancelWeaponDestroyDelayed can
 * stop.
 */
using UnityEngine;

public abstract class Weapon : MonoBehaviour
{
    public enum WeaponAnimationType { 
        OneHandMeleeWeapon, 
        TwoHandMeleeWeapon, 
        SpearMeleeWeapon, 
        Pistol, 
        Rifle, 
        Bow, 
        Crossbow, 
        Blowpipe, 
        Sling, 
        RPG,
        Minigun,
        HealStick,
        Chainsaw,
        FlagBearer,
        Hoplite
    }
    [Header("Weapon")]
    public string displayName;
    public WeaponAnimationType type;
    public bool allowShield;
    /// <summary>
    /// When set, OnEnable leaves the object's tag unchanged rather than setting it to "Weapon".
    /// </summary>
    public bool forbitPickup;

    [Header("Default Position")]
    [HideInInspector]
    public bool dontAutoSetPosition = false;
    public Vector3 defaultPosition;
    public Vector3 defaultRotation;

    [Header("Rest Position")]
    public bool restAtPrimary = false;
    public Vector3 restPosition;
    public Vector3 restRotation;
    public Vector3 backpackRestPosition;
    public Vector3 backpackRestRotation;

    [HideInInspector]
    public bool isAncientWeapon;
    [HideInInspector]
    public bool isAdvancedWeapon;
    [HideInInspector]
    public Rigidbody rb;
    [HideInInspector]
    public Transform lastOwner;

    [Readonly]
    public bool deactivated;

    [HideInInspector]
    public bool isPlayerWeapon = false;
    [HideInInspector]
    public Unit.UnitType ownerType;

    private void OnEnable()
    {
        if(forbitPickup != true)
        {
            gameObject.tag = "Weapon";
        }
        isAncientWeapon = (gameObject.GetComponent<AncientWeapon>() != null);
        isAdvancedWeapon = (gameObject.GetComponent<AdvancedWeapon>() != null);
        rb = gameObject.GetComponent<Rigidbody>();
        // Only the first child is checked; colliders on deeper or later children still collide
        // with the weapon.
        if (gameObject.transform.childCount > 0)
        {
            foreach (Collider col in gameObject.GetComponents<Collider>())
            {
                foreach (Collider otherCol in gameObject.transform.GetChild(0).GetComponents<Collider>())
                {
                    Physics.IgnoreCollision(col, otherCol);
                }
            }
        }
    }

    /// <summary>
    /// Needs the Rigidbody cached by OnEnable; rb is null and this throws if the object has none.
    /// </summary>
    public virtual void ResetWeapon()
    {
        // Unparents the weapon and turns it into a dynamic body with gravity and no constraints,
        // so it falls where it was dropped.
        gameObject.transform.parent = null;
        rb.isKinematic = false;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.useGravity = true;
        rb.constraints = RigidbodyConstraints.None;
        deactivated = true;
        isPlayerWeapon = false;
        DestroyWeaponDelayed();
    }

    /// <summary>
    /// Invoke by method name; each call adds another pending destroy.
    /// </summary>
    public void DestroyWeaponDelayed()
    {
        Invoke("Internal_DestroyWeapon", 60f);
    }

    public void CancelWeaponDestroyDelayed()
    {
        // Cancels every pending destroy scheduled by DestroyWeaponDelayed.
        CancelInvoke("Internal_DestroyWeapon");
    }

    void Internal_DestroyWeapon()
    {
        Destroy(this.gameObject);
    }
}
