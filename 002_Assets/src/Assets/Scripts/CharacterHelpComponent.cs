/*
 * Holds a character's current weapon in each of three categories and turns the active one into
 * values other code reads. GetCurrentWeapon picks the first non-null of ancient, modern and
 * advanced, and both lookup methods switch on that weapon's animation type. Awake sets isPlayer
 * when a CharacterMovementController is present and fetches the weapon tracker only in that case,
 * so HUD events from non-players pass a null tracker.
 */
using UnityEngine;

public class CharacterHelpComponent : MonoBehaviour
{
    public delegate void UpdateHUD(ModernWeapon weapon, SupportEquipment equipment, CharacterWeaponTracker weaponTracker);
    /// <summary>
    /// Raised by both UpdateHud overloads; neither overload does anything when nobody has
    /// subscribed.
    /// </summary>
    public event UpdateHUD onUpdateHUD;
    public ModernWeapon currentModernWeapon;
    [HideInInspector] public bool isPlayer;
    [HideInInspector] public CharacterMovementController characterMovementController;
    public AncientWeapon currentAncientWeapon;
    public AdvancedWeapon currentAdvancedWeapon;


	public GameObject leftHandItem;

    CharacterWeaponTracker weaponTracker;

    private void Awake()
    {
        isPlayer = base.gameObject.GetComponent<CharacterMovementController>() != null;

        if (isPlayer)
        {
            weaponTracker = base.gameObject.GetComponent<CharacterWeaponTracker>();
            characterMovementController = base.gameObject.GetComponent<CharacterMovementController>();
        }
    }

    public void UpdateHud(ModernWeapon weapon, SupportEquipment equipment)
    {
        if (onUpdateHUD != null)
            onUpdateHUD(weapon, equipment, weaponTracker);
    }

    /// <summary>
    /// Sends the current modern weapon and the tracker's support item, which is null when there is
    /// no tracker.
    /// </summary>
    public void UpdateHud()
    {
        if (onUpdateHUD != null)
            onUpdateHUD(currentModernWeapon, weaponTracker?.support, weaponTracker);
    }

    /// <summary>
    /// When several are set, ancient wins over modern and modern wins over advanced.
    /// </summary>
    public Weapon GetCurrentWeapon()
    {
        if (currentAncientWeapon != null)
            return currentAncientWeapon;
        else if (currentModernWeapon != null)
            return currentModernWeapon;
        else if (currentAdvancedWeapon != null)
            return currentAdvancedWeapon;

        return null;
    }

    /// <summary>
    /// Resets every category that is set, not only the one GetCurrentWeapon returns.
    /// </summary>
    public void ResetCurrentWeapon()
    {
        if (currentAncientWeapon != null)
            currentAncientWeapon.ResetWeapon();
        if (currentModernWeapon != null)
            currentModernWeapon.ResetWeapon();
        if (currentAdvancedWeapon != null)
            currentAdvancedWeapon.ResetWeapon();
    }

    /// <summary>
    /// Maps the weapon's animation type to a fixed index. -1 means no weapon or an unlisted type,
    /// and an unlisted type also prints a warning. The values are not contiguous: 6, 7 and 13 are
    /// never returned.
    /// </summary>
    public int GetCurrentWeaponLayer()
    {
        if (GetCurrentWeapon() == null)
            return -1;
        switch (GetCurrentWeapon().type)
        {
            case Weapon.WeaponAnimationType.OneHandMeleeWeapon:
                return 1;
            case Weapon.WeaponAnimationType.TwoHandMeleeWeapon:
                return 2;
            case Weapon.WeaponAnimationType.SpearMeleeWeapon:
                return 3;
            case Weapon.WeaponAnimationType.Pistol:
                return 4;
            case Weapon.WeaponAnimationType.Rifle:
                return 5;
            case Weapon.WeaponAnimationType.Bow:
                return 8;
            case Weapon.WeaponAnimationType.Crossbow:
                return 9;
            case Weapon.WeaponAnimationType.Blowpipe:
                return 10;
            case Weapon.WeaponAnimationType.Sling:
                return 11;
            case Weapon.WeaponAnimationType.RPG:
                return 12;
            case Weapon.WeaponAnimationType.Minigun:
                return 14;
            case Weapon.WeaponAnimationType.HealStick:
                return 15;
            case Weapon.WeaponAnimationType.Chainsaw:
                return 16;
            case Weapon.WeaponAnimationType.Hoplite:
                return 17;
            default:
                print("Switch label missing!");
                break;
        }
        return -1;
    }

    /// <summary>
    /// Returns a reload length for each animation type; for example, Crossbow gives 1.3. No weapon
    /// gives 0, and unlisted types such as Chainsaw and Hoplite print a warning and also give 0.
    /// </summary>
    public float GetReloadLength()
    {
        if (GetCurrentWeapon() == null)
            return 0;
        switch (GetCurrentWeapon().type)
        {
            case Weapon.WeaponAnimationType.OneHandMeleeWeapon:
                return 0;
            case Weapon.WeaponAnimationType.TwoHandMeleeWeapon:
                return 0;
            case Weapon.WeaponAnimationType.SpearMeleeWeapon:
                return 0;
            case Weapon.WeaponAnimationType.Pistol:
                return 1.25f;
            case Weapon.WeaponAnimationType.Rifle:
                return 1.25f;
            case Weapon.WeaponAnimationType.Bow:
                return 0;
            case Weapon.WeaponAnimationType.Crossbow:
                return 1.3f;
            case Weapon.WeaponAnimationType.Blowpipe:
                return 0.75f;
            case Weapon.WeaponAnimationType.Sling:
                return 0;
            case Weapon.WeaponAnimationType.RPG:
                return 1.65f;
            case Weapon.WeaponAnimationType.Minigun:
                return 0f;
            case Weapon.WeaponAnimationType.HealStick:
                return 0f;
            default:
                print("Switch label missing!");
                break;
        }
        return 0;
    }
}
