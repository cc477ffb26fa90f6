/*
 * Makes a grenade or kit into an object a character can pick up. On Awake it tags itself and joins
 * the static CharacterInteractionManager.allObjects list, and OnDestroy removes it again.
 * CanBeReceived offers the item only while it has no parent and Used has not been called.
 * ResetSupport detaches it and hands it back to physics, and subclasses hook in through the
 * virtual Drop and OnUsed.
 */
using UnityEngine;

public class SupportEquipment : MonoBehaviour, IReceivableObject
{
    [Header("Default Position")]
    public Vector3 defaultPosition; // Position when equipment is dropped
    public Vector3 defaultRotation; // Rotation when equipment is dropped

    [Header("Rest Position")]
    public Vector3 restPosition; // Position when equipment is resting in players hand
    public Vector3 restRotation; // Rotation when equipment is resting in players hand

    [Header("Settings")]
    public SupportType type;

    public float throwForce = 3;

    [HideInInspector]
    public int id; // Network equipment IDs are managed from CharacterSupportSystem

    [HideInInspector]
    public bool isDropped = false;

    [HideInInspector]
    public Unit.UnitType unitType;

    /// <summary>
    /// Set only by Used and never cleared, so a used item stays unreceivable even after it is
    /// detached again.
    /// </summary>
    bool isUsed = false;

    public enum SupportType {Grenade, Kit};

    void Awake()
    {
        gameObject.tag = "SupportEquipment";
        
        Register();
    }

    /// <summary>
    /// Unparents first so the item is back in world space, then lets it fall and collide freely;
    /// unlike ResetEquipment, this expects a Rigidbody on the same object.
    /// </summary>
    public void ResetSupport()
    {
        gameObject.transform.SetParent(null);

        var rb = gameObject.GetComponent<Rigidbody>();
        rb.isKinematic = false;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.useGravity = true;
        rb.constraints = RigidbodyConstraints.None;
    }

    public virtual void Drop()
    {

    }

    public void Used()
    {
        isUsed = true;
        OnUsed();
    }

    protected virtual void OnUsed()
    {

    }

    [System.Obsolete]
    public void ResetEquipment()
    {
        Rigidbody rb = gameObject.GetComponent<Rigidbody>();

        if(rb != null)
        {
            rb.isKinematic = false;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.useGravity = true;
            rb.constraints = RigidbodyConstraints.None;
            gameObject.transform.SetParent(null);
        }
    }

    private void OnDestroy()
    {
        Unregister();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public bool CanBeReceived()
    {
        // A parent means the item is held: a grenade lying loose with isUsed false returns true,
        // and the same grenade parented to a hand returns false.
        return transform.parent == null && !isUsed;
    }

    public IReceivableObjectType GetReceivableObjectType()
    {
        return IReceivableObjectType.SupportEquipment;
    }

    public GameObject GetGameObject()
    {
        // Unity's equality operator reports a destroyed component as null, so a stale reference
        // yields null here instead of failing on gameObject.
        if (this == null)
            return null;
        return gameObject;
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
}
