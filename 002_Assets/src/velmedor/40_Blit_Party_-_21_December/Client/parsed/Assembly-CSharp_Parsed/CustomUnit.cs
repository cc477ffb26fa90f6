/*
 * Applies a unit's custom settings to the components on the same object, once, when it starts.
 * First it fills in defaults for any missing data. It then sets health and dismemberment, AI
 * distances and height, and weapon damage, and finally the transform scale and animation speed.
 * Each component is optional and skipped when absent. Size is clamped to 0.5–1.5 in both Start and
 * SetHeight, so the distances, damage and transform all use the same factor.
 */
using UnityEngine;

public class CustomUnit : MonoBehaviour
{
    public void Start()
    {
        // The started flag means a manual call before Unity's own Start call applies the settings
        // only once.
        if (this.started)
        {
            return;
        }
        this.started = true;
        bool noData = this.data == null;
        if (noData)
        {
            this.data = new CustomUnitCreator.CustomUnitData();
        }
        bool noEquipment = this.data.data == null;
        if (noEquipment)
        {
            // All-minus-one equipment IDs; a weaponId of -1 is treated below as unarmed.
            this.data.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
        }
        bool noAdditionalData = this.data.additionalData == null;
        if (noAdditionalData)
        {
            this.data.additionalData = new CustomUnitCreator.CustomUnitData.AdditionalData();
        }
        HealthComponent health = base.gameObject.GetComponent<HealthComponent>();
        bool hasHealth = health != null;
        if (hasHealth)
        {
            health.ForceHealthSet(this.data.additionalData.health, false);
            health.dontDismemberUntilLowHealth = !this.data.additionalData.allowDismemberment;
        }
        AI ai = base.gameObject.GetComponent<AI>();
        bool isUnarmedZombie = false;
        bool hasAi = ai != null;
        if (hasAi)
        {
            // Unarmed zombies keep their prefab's attack and follow distances. The check compares
            // exact types, so subclasses of Zombie_AI do not count.
            isUnarmedZombie = (ai.GetType() == typeof(Zombie_AI) && this.data.data != null && this.data.data.weaponId == -1);
        }
        // Example: a sizeScale of 2 clamps to 1.5, so an attackDistance of 3 becomes 4.5.
        float sizeScale = Mathp.Clamp(this.data.additionalData.sizeScale, 0.5f, 1.5f);
        bool adjustDistances = ai != null && !isUnarmedZombie;
        if (adjustDistances)
        {
            ai.forceMinAttackDistance = this.data.additionalData.useMinAttackDistance;
            bool useMinAttackDistance = this.data.additionalData.useMinAttackDistance;
            if (useMinAttackDistance)
            {
                ai.minAttackDistance = this.data.additionalData.minAttackDistance;
            }
            ai.followDistance = this.data.additionalData.followDistance * sizeScale;
            ai.attackDistance = this.data.additionalData.attackDistance * sizeScale;
        }
        bool rescaleHeight = ai != null && sizeScale != 1f;
        if (rescaleHeight)
        {
            // Height is rescaled for every AI, unarmed zombies included.
            ai.SetUnitHeight(ai.UnitHeight * sizeScale);
        }
        AnimationHelper animationHelper = base.gameObject.GetComponent<AnimationHelper>();
        bool hasAnimationHelper = animationHelper != null;
        if (hasAnimationHelper)
        {
            Weapon weapon = animationHelper.rightHand_end.GetComponentInFirstChildRow<Weapon>();
            bool hasWeapon = weapon != null;
            if (hasWeapon)
            {
                // Exact type checks, so weapon subclasses get no multiplier. Ancient weapons are
                // also scaled by size: a multiplier of 2 at size 1.5 gives ×3, while a modern
                // weapon gets ×2.
                bool isModern = weapon.GetType() == typeof(ModernWeapon);
                if (isModern)
                {
                    ((ModernWeapon)weapon).damage *= this.data.additionalData.damageMultiplier;
                }
                else
                {
                    bool isAncient = weapon.GetType() == typeof(AncientWeapon);
                    if (isAncient)
                    {
                        ((AncientWeapon)weapon).damage *= this.data.additionalData.damageMultiplier * sizeScale;
                    }
                }
            }
        }
        this.SetHeight();
    }

    private void SetHeight()
    {
        bool hasData = this.data != null && this.data.additionalData != null;
        if (hasData)
        {
            float scale = Mathp.Clamp(this.data.additionalData.sizeScale, 0.5f, 1.5f);
            base.transform.localScale = new Vector3(scale, scale, scale);
            Animator animator = base.gameObject.GetComponent<Animator>();
            bool adjustSpeed = animator != null && scale != 1f;
            if (adjustSpeed)
            {
                // Smaller units animate faster: scale 0.5 gives 1.25 and scale 1.5 gives 0.75.
                animator.SetFloat("MoveSpeedMultiplier", 1f + (1f - scale) * 0.5f);
            }
        }
    }

    public CustomUnitCreator.CustomUnitData data;

    private bool started;
}
