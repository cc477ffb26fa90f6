/*
 * Holds a character's weapon, backpack, shield and support slots and its ammunition pool. Awake
 * and Start are guarded by flags, so the rest-position methods and ModifyAmmoCapacity can run them
 * early if called before Unity does. Start builds PlayerAmmunition from the primary and secondary
 * slots when they are exactly ModernWeapon. The rest-position methods park equipment on
 * PlayerHelpComponent's rest transforms with physics frozen, and the ammo methods add to or scale
 * the pooled counts per caliber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterWeaponTracker : MonoBehaviour
{
    public Weapon primaryWeapon;
    public Weapon secondaryWeapon;
    public Weapon tertiaryWeapon;
    public Weapon quaternaryWeapon;

    public Backpack backpack;
    public Shield shield;
    public SupportEquipment support;

    PlayerHelpComponent helpComponent;
    CharacterHelpComponent chc;

    [HideInInspector] public PlayerAmmunition ammunition;
    bool init = false;
    bool startInit = false;

    private void Awake()
    {
        // This guard lets other methods call Awake before Unity does without repeating its work.
        if (init)
        {
            return;
        }
        init = true;
        helpComponent = gameObject.GetComponent<PlayerHelpComponent>();
        chc = gameObject.GetComponent<CharacterHelpComponent>();
    }

    public void Start()
    {
        if (startInit)
        {
            return;
        }
        startInit = true;
        // This is an exact type check, so subclasses of ModernWeapon count as no weapon here.
        ModernWeapon w1 = primaryWeapon != null && primaryWeapon.GetType() == typeof(ModernWeapon) ? (ModernWeapon)primaryWeapon : null;
        ModernWeapon w2 = secondaryWeapon != null && secondaryWeapon.GetType() == typeof(ModernWeapon) ? (ModernWeapon)secondaryWeapon : null;
        ammunition = new PlayerAmmunition(w1, w2);
    }

    public void SetToSecondaryRestPos(Weapon weapon)
    {
        if (weapon == null)
        {
            return;
        }
        if (!init)
        {
            Awake();
        }
        // Weapons flagged restAtPrimary go to the primary rest transform, even though this method
        // is for the secondary rest position.
        weapon.transform.SetParent(weapon.restAtPrimary ? helpComponent.primaryWeaponRestTransform :
                                        helpComponent.secondaryWeaponRestTransform);
        Rigidbody r = weapon.GetComponent<Rigidbody>();
        if (r != null)
        {
            // The body is made kinematic, gravity is turned off and every axis is frozen, so the
            // parked weapon follows its rest transform instead of being simulated.
            r.collisionDetectionMode = CollisionDetectionMode.Discrete;
            r.isKinematic = true;
            r.useGravity = false;
            r.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY |
                RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionZ |
                RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY;
        }

        weapon.transform.localPosition = weapon.restPosition;
        weapon.transform.localRotation = Quaternion.Euler(weapon.restRotation);

        // A ModernWeapon's active modification is turned off while the weapon is stowed.
        if (weapon.GetType() == typeof(ModernWeapon) && ((ModernWeapon)weapon).currentWeaponModification != null)
        {
            ((ModernWeapon)weapon).currentWeaponModification.TurnOff();
        }

        Armorizer.PrepareBackupWeapon(weapon.gameObject);
    }

    #region Ammo
    public void AddAmmunationSave(Tuple<BulletDatabase.Caliber, int> ammo, bool showHudNotification = true)
    {
        // Any exception, such as one from ammunition not yet being built or HUD.Instance being
        // absent, is swallowed. Counts added before the throw stay added.
        try
        {
            for (int i = 0; i < ammunition.bullets.Length; i++)
            {
                // Only item2 grows; item3 is left as it is. The constructor creates one entry per
                // caliber.
                if (ammunition.bullets[i].item1 == ammo.item1)
                {
                    ammunition.bullets[i].item2 += ammo.item2;
                }
            }

            if (showHudNotification)
            {
                HUD.Instance.ShowQuickInfo("+ " + ammo.item2 + " bullets of type " + ammo.item1.ToName(), 2f);
            }
            chc.UpdateHud(chc.currentModernWeapon, support);
        }
        catch { }
    }
    public void ModifyAmmoCapacity(Backpack bp)
    {
        // Outside the editors, this builds ammunition first if Start hasn't run yet, so the
        // multipliers apply to the real pool.
        if (!GameManager.IsCustomBattleEditor && !GameManager.IsCustomPrefabEditor && !startInit)
        {
            Start();
        }
        if (bp == null || ammunition == null || ammunition.bullets == null)
        {
            return;
        }
        for (int i = 0; i < ammunition.bullets.Length; i++)
        {
            // Both multipliers stack and truncate. For example, 30 with a generalAmmoMultiplier of
            // 1.5 becomes 45, and a matching slot multiplier of 2 then makes 90. A general
            // multiplier of 1 or less is ignored, while slot multipliers apply at any value.
            if (bp.generalAmmoMultiplier > 1)
            {
                ammunition.bullets[i].item2 = (int)(ammunition.bullets[i].item2 * bp.generalAmmoMultiplier);
                ammunition.bullets[i].item3 = (int)(ammunition.bullets[i].item3 * bp.generalAmmoMultiplier);
            }
            if (bp.ammoSlots != null)
            {
                for (int j = 0; j < bp.ammoSlots.Length; j++)
                {
                    if (ammunition.bullets[i].item1 == bp.ammoSlots[j].caliber)
                    {
                        ammunition.bullets[i].item2 = (int)(ammunition.bullets[i].item2 * bp.ammoSlots[j].amountMultiplier);
                        ammunition.bullets[i].item3 = (int)(ammunition.bullets[i].item3 * bp.ammoSlots[j].amountMultiplier);
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Awake runs first because helpComponent supplies the rest transform.
    /// </summary>
    public void SetToShieldRestPos(Shield shield)
    {
        if (!init)
        {
            Awake();
        }
        Rigidbody r = shield.GetComponent<Rigidbody>();
        if (r != null)
        {
            r.collisionDetectionMode = CollisionDetectionMode.Discrete;
            r.isKinematic = true;
            r.useGravity = false;
        }

        // Without a backpack shield slot, the shield goes to the character's own shield rest
        // transform; otherwise the backpack places it.
        if (backpack == null || backpack.shieldSlot == null)
        {
            shield.transform.SetParent(helpComponent.shieldRestTransform);
            shield.transform.localPosition = shield.restPosition;
            shield.transform.localRotation = Quaternion.Euler(shield.restRotation);
        }
        else
        {
            backpack.SetShieldToRestPos(shield);
        }
    }

    public void SetToSupportRestPos(SupportEquipment support)
    {
        if (!init)
        {
            Awake();
        }
        support.transform.SetParent(helpComponent.supportRestTransform);

        Rigidbody r = support.GetComponent<Rigidbody>();
        if (r != null)
        {
            r.collisionDetectionMode = CollisionDetectionMode.Discrete;
            r.isKinematic = true;
            r.useGravity = false;
        }

        support.transform.localPosition = support.restPosition;
        support.transform.localRotation = Quaternion.Euler(support.restRotation);
    }

    /// <summary>
    /// Builds one (caliber, item2, item3) entry per caliber, with both integers starting equal.
    /// </summary>
    [Serializable]
    public class PlayerAmmunition
    {
        /// <summary>
        /// The second value of each entry serves as the baseline magazine size for its caliber.
        /// </summary>
        private static readonly Tuple<BulletDatabase.Caliber, int, int>[] defaultBulletAmounts = new Tuple<BulletDatabase.Caliber, int, int>[]
        {
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._12_7x99mm, 10, 10),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._44Magnum, 6, 6),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._Arrow, 7, 7),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._Bolt, 7, 7),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._12Gauge, 10, 10),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._Other_Blunt, 10, 10),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._Other_Sharp, 10, 10),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._RPG, 1, 1),
            new Tuple<BulletDatabase.Caliber, int, int>(BulletDatabase.Caliber._40mmGL, 1, 1),
        };

        public Tuple<BulletDatabase.Caliber, int, int>[] bullets;
        private const int defaultMagazineAmount = 3;

        public PlayerAmmunition(ModernWeapon w1, ModernWeapon w2)
        {
            List<Tuple<BulletDatabase.Caliber, int, int>> b = new List<Tuple<BulletDatabase.Caliber, int, int>>();
            List<BulletDatabase.Caliber> calibers = new List<BulletDatabase.Caliber>();

            // Weapons flagged singleShotFlamethrower and minigun-animated weapons get no
            // weapon-based amount, so their caliber falls through to the default loop below.
            if (w1 != null && !w1.singleShotFlamethrower && w1.animType != ModernWeapon.AnimType.Minigun)
            {
                var def = defaultBulletAmounts.FirstOrDefault(n => n.item1 == w1.realCaliber);
                calibers.Add(w1.realCaliber);
                // The amount is the larger of the baseline and the weapon's magazine, times 3. For
                // example, a 30-round magazine on a caliber with baseline 10 gives 90, and a
                // 4-round one gives 30. With no baseline it is the magazine size times 3.
                int dif_amount = (def != null && w1.magazineCapacity <= def.item2 ? def.item2 : w1.magazineCapacity) * defaultMagazineAmount;
                b.Add(new Tuple<BulletDatabase.Caliber, int, int>(w1.realCaliber, dif_amount, dif_amount));
            }
            if (w2 != null && !w2.singleShotFlamethrower && w2.animType != ModernWeapon.AnimType.Minigun)
            {
                var def = defaultBulletAmounts.FirstOrDefault(n => n.item1 == w2.realCaliber);
                // When the secondary shares the primary's caliber, its amount is added to the
                // existing entry instead of creating a second one.
                if (calibers.Contains(w2.realCaliber))
                {
                    var existing = b.First(n => n.item1 == w2.realCaliber);
                    int add_amount = (def != null && w2.magazineCapacity <= def.item2 ? def.item2 : w2.magazineCapacity) * defaultMagazineAmount;
                    existing.item2 += add_amount;
                    existing.item3 += add_amount;
                }
                else
                {
                    calibers.Add(w2.realCaliber);
                    int dif_amount = (def != null && w2.magazineCapacity <= def.item2 ? def.item2 : w2.magazineCapacity) * defaultMagazineAmount;
                    b.Add(new Tuple<BulletDatabase.Caliber, int, int>(w2.realCaliber, dif_amount, dif_amount));
                }
            }

            // Every remaining caliber gets three baseline magazines, or 90 rounds when it has no
            // baseline.
            foreach (BulletDatabase.Caliber c in Enum.GetValues(typeof(BulletDatabase.Caliber)))
            {
                if (!calibers.Contains(c))
                {
                    var def = defaultBulletAmounts.FirstOrDefault(n => n.item1 == c);
                    if (def != null)
                    {
                        int dif_amount = def.item2 * defaultMagazineAmount;
                        b.Add(new Tuple<BulletDatabase.Caliber, int, int>(c, dif_amount, dif_amount));
                    }
                    else
                    {
                        int dif_amount = 30 * defaultMagazineAmount;
                        b.Add(new Tuple<BulletDatabase.Caliber, int, int>(c, dif_amount, dif_amount));
                    }
                }
            }

            bullets = b.ToArray();
        }
    }
}
