/*
 * A supply crate that falls under a parachute and, once opened, spawns loot and feeds the player.
 * Awake tags the crate, puts it on the Armor layer and registers it in
 * CharacterInteractionManager.allObjects. OnDestroy removes it from that list. Update drops the
 * parachute once vertical speed reaches zero. Interact draws items either from the assigned
 * EquipmentSelection or, if none is set, from the global equipment database. It then destroys the
 * crate. The remaining members answer the interaction system: the crate accepts an interaction and
 * holds no ammo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AirdropPackage : MonoBehaviour, IReceivableObject
{

    public GameObject parachute;
    public EquipmentSelection equipment;

    private Rigidbody rb;
    private bool doUpdate;

    void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();

        // Update stays idle until this callback runs; otherwise a crate at rest just after
        // spawning would read zero vertical speed and lose its parachute at once.
        this.SuperInvoke(delegate ()
        {
            doUpdate = true;
        }, 1);

        gameObject.tag = "AirdropPackage";
        gameObject.layer = LayerMask.NameToLayer("Armor");

        Register();
    }

    void Update()
    {
        if (!doUpdate)
        {
            return;
        }

        // An exact zero test: the parachute comes off and drag is cleared once the crate stops
        // moving vertically, which is usually when it lands.
        if (rb.velocity.y == 0)
        {
            if (parachute != null)
            {
                Destroy(parachute);
            }
            rb.drag = 0;
        }
    }

    public void Interact()
    {
        // Turning the collider off first keeps the crate from being opened a second time before
        // Destroy takes effect.
        gameObject.GetComponent<Collider>().enabled = false;

        // Independent rolls: 75% for a support item and 20% for a shield, so a crate can hold
        // both, either or neither.
        bool giveSupport = UnityEngine.Random.value < 0.75f;
        bool giveShield = UnityEngine.Random.value < 0.2f;

        // With int arguments Unity's Random.Range excludes the upper bound, so this gives 1.
        int amountWeapons = UnityEngine.Random.Range(1, 2);
        for (int i = 0; i < amountWeapons; i++)
        {
            GameObject obj = null;
            if (equipment == null)
            {
                obj = Instantiate(GameManager.equipmentDatabase.GetRandomEquipment(new EquipmentDatabase.EquipmentType[]{
                    EquipmentDatabase.EquipmentType.PrimaryWeapon,
                    EquipmentDatabase.EquipmentType.SecondaryWeapon,
                    EquipmentDatabase.EquipmentType.Rpg
                }));
            }
            else
            {
                GameObject weapon = equipment.GetItem(new EquipmentDatabase.EquipmentType[]{
                    EquipmentDatabase.EquipmentType.PrimaryWeapon,
                    EquipmentDatabase.EquipmentType.SecondaryWeapon,
                    EquipmentDatabase.EquipmentType.Rpg
                });
                // When the selection has no weapon that matches, that slot is skipped instead of
                // spawning nothing.
                if (weapon == null)
                {
                    continue;
                }
                obj = Instantiate(weapon);
            }
            obj.transform.position = gameObject.transform.position + Vector3.up * 2;
            if (obj.GetComponent<Weapon>() != null)
            {
                if (obj.GetComponent<ModernWeapon>() != null)
                {
                    // Start is called directly so the new modern weapon is set up before
                    // ResetWeapon runs in the same frame.
                    obj.GetComponent<ModernWeapon>().Start();
                }
                obj.GetComponent<Weapon>().ResetWeapon();
            }
        }

        if (giveSupport)
        {
            GameObject obj = null;
            if (equipment == null)
            {
                obj = Instantiate(GameManager.equipmentDatabase.GetRandomEquipment(new EquipmentDatabase.EquipmentType[]{
                    EquipmentDatabase.EquipmentType.Support
                }));
            }
            else
            {
                GameObject weapon = equipment.GetItem(new EquipmentDatabase.EquipmentType[]{
                    EquipmentDatabase.EquipmentType.Support
                });
                if (weapon != null)
                {
                    obj = Instantiate(weapon);
                }
            }
            if (obj != null)
            {
                obj.transform.position = gameObject.transform.position + Vector3.up * 2;
                if (obj.GetComponent<SupportEquipment>() != null)
                {
                    obj.GetComponent<SupportEquipment>().ResetSupport();
                    // Drop is what activates the support item; for an Ammokit it builds its crate
                    // trigger and schedules the 60-second removal.
                    obj.GetComponent<SupportEquipment>().Drop();
                }
            }
        }

        if (giveShield)
        {
            GameObject obj = null;
            if (equipment == null)
            {
                obj = Instantiate(GameManager.equipmentDatabase.GetRandomEquipment(new EquipmentDatabase.EquipmentType[]{
                    EquipmentDatabase.EquipmentType.Shield
                }));
            }
            else
            {
                GameObject weapon = equipment.GetItem(new EquipmentDatabase.EquipmentType[]{
                    EquipmentDatabase.EquipmentType.Shield
                });
                if (weapon != null)
                {
                    obj = Instantiate(weapon);
                }
            }
            if (obj != null)
            {
                obj.transform.position = gameObject.transform.position + Vector3.up * 2;
                if (obj.GetComponent<Shield>() != null)
                {
                    obj.GetComponent<Shield>().ResetShield();
                }
            }
        }

        // The player is taken from CharacterMovementController.Instance, not from whoever
        // triggered Interact.
        PlayerHungerThirstController hungerThirst = CharacterMovementController.Instance.GetComponent<PlayerHungerThirstController>();
        if (hungerThirst != null)
        {
            hungerThirst.Eat(2000);
            hungerThirst.Drink(2000);
        }

        Destroy(gameObject);
    }

    void OnDestroy()
    {
        Unregister();
    }

    public bool CanBeReceived()
    {
        return true;
    }
    public IReceivableObjectType GetReceivableObjectType()
    {
        return IReceivableObjectType.InvokeInteract;
    }
    public Vector3 GetPosition()
    {
        // The interaction point sits 2.5 units in front of the crate.
        return transform.position + transform.forward * 2.5f;
    }
    public GameObject GetGameObject()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so
        // callers get null instead of an exception.
        if (this == null)
        {
            return null;
        }
        else
        {
            return gameObject;
        }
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
        return null;
    }
    public bool IsRaycastOnly()
    {
        return false;
    }
}
