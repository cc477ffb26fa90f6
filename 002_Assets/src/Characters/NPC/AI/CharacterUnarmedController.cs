/*
 * Switches a character into an unarmed fighting mode whenever it holds no weapon. Update toggles
 * the unarmed weapon object and animation layer based on CharacterHelpComponent's current weapon.
 * Start wires the damage value, the kill handler and a movement reference into the unarmed weapon.
 * Start must run before Update, which uses helpComponent and animHelper.
 */
using UnityEngine;

public class CharacterUnarmedController : MonoBehaviour
{
    public int unarmedLayerIndex;
    public GameObject unarmedWeaponObject;
    public AncientWeapon unarmedWeapon;

    private CharacterHelpComponent helpComponent;
    private CharacterAnimationHelper animHelper;

    public bool IsUnarmed => isActive;

    private const float damage = 100;
    private bool isActive;
    private void Start()
    {
        helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
        animHelper = gameObject.GetComponent<CharacterAnimationHelper>();

        isActive = unarmedWeaponObject.activeInHierarchy;

        if (!GameManager.IsCustomBattleEditor)
        {
            // This callback is scheduled through SuperInvoke with 5. If the character still holds
            // no weapon when it runs, the unarmed animation layer is activated.
            this.SuperInvoke(() =>
            {
                if (helpComponent.GetCurrentWeapon() == null)
                {
                    animHelper.ActivateLayer(unarmedLayerIndex);
                }
            }, 5);
            unarmedWeapon.damage = damage;
        }
        

        // On death the unarmed object is hidden and this component is removed, so Update stops
        // running.
        gameObject.GetComponent<HealthComponent>().onKill += () =>
        {
            if (unarmedWeapon != null)
            {
                unarmedWeaponObject.SetActive(false);
            }
            Destroy(this);
        };

        unarmedWeapon.nc = gameObject.GetComponent<CharacterMovementController>().Nc;
    }

    private void Update()
    {
        if (GameManager.IsCustomBattleEditor)
        {
            SetUnarmedState(false, false);
            return;
        }

        if (helpComponent.GetCurrentWeapon() != null)
        {
            SetUnarmedState(false, false);
            return;
        }

        // The character goes unarmed only when it has no parent transform. While it is parented
        // and has no weapon, the state is left as it is.
        if (transform.parent == null)
        {
            SetUnarmedState(true, true);
        }
    }

    private void SetUnarmedState(bool isOn, bool changeLayer = false)
    {
        // This acts only on a change, so the object toggle and the layer activation don't repeat
        // every frame. Turning off never touches the layer, since every call with isOn false also
        // passes false for changeLayer.
        if (isOn != isActive)
        {
            if (unarmedWeaponObject != null)
            {
                unarmedWeaponObject.SetActive(isOn);
            }
            
            isActive = isOn;

            if (changeLayer)
            {
                animHelper.ActivateLayer(unarmedLayerIndex);
            }
        }
    }


    public void AllowDamage()
    {
        unarmedWeapon.AllowDamage(.77f);
    }
}
