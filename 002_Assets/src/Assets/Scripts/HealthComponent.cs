/*
 * Tracks a unit's health and keeps the component in the static components list while it exists.
 * Damage and healing pass through damageMultiplier and, for the player, HUD feedback. Die runs
 * once: it pins health at −1 or lower, clears poison and flame, raises onKill and builds a ragdoll
 * when body parts exist. After that, damage, heals, flame and forced sets are all ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealthComponent : MonoBehaviour
{
    // All living health components; GameManager.Update applies their poison and fire each frame
    public static List<HealthComponent> components = new List<HealthComponent>();

    public delegate void Kill();
    public event Kill onKill;

    [SerializeField]
    private float maxHealth = 100f;
    /// <summary>
    /// Starts at maxHealth in Awake.
    /// </summary>
    private float health;
    private bool isDead;
    private Unit.UnitType type = Unit.UnitType.None;
    private CharacterBodyParts bodyParts;

    public bool isPlayer;
    public bool canBePoisoned = true;
    public bool dontDismemberUntilLowHealth;
    // Multiplies the damage this unit receives
    public float damageMultiplier = 1f;

    [System.NonSerialized]
    [HideInInspector]
    public bool nativeIsDestroyed;

    public float Poison { get; set; }
    public float Flame { get; set; }

    public float Health => health;
    public float MaxHealth => maxHealth;
    public float NormalizedHealth => maxHealth > 0f ? Mathf.Clamp01(health / maxHealth) : 0f;
    public Unit.UnitType Type => type;
    public bool CanBleed => bodyParts != null && !bodyParts.cantBleed;

    private void Awake()
    {
        health = maxHealth;
        bodyParts = gameObject.GetComponent<CharacterBodyParts>();
        UpdateUnitType();
        components.Add(this);
    }

    private void Start()
    {
        // Read again in Start, so a Unit configured after Awake is still picked up.
        UpdateUnitType();
    }

    private void OnDestroy()
    {
        nativeIsDestroyed = true;
        components.Remove(this);
    }

    // Takes the faction from the unit on the same object
    public void UpdateUnitType()
    {
        Unit unit = gameObject.GetComponent<Unit>();
        if (unit != null)
            type = unit.unitType;
    }

    // Returns true while the unit is still alive
    public bool AddDamage(float damage)
    {
        if (isDead)
            return false;

        // With multiplier 1.5, damage 20 removes 30, and 30 is what the HUD receives.
        damage *= damageMultiplier;
        health -= damage;

        if (isPlayer)
        {
            if (HUD.Instance != null)
                HUD.Instance.DamageTaken(this, damage);
            // The damage effect plays only for positive damage.
            if (PlayerDamageEffect.Instance != null && damage > 0f)
                PlayerDamageEffect.Instance.PlayDamage(health, damage);
        }

        if (health <= 0f)
        {
            Die();
            return false;
        }
        return true;
    }

    public void Heal(float amount)
    {
        if (isDead)
            return;

        // Capped at maxHealth; the HUD still receives the full requested amount.
        health = Mathf.Min(health + amount, maxHealth);

        if (isPlayer && HUD.Instance != null)
            HUD.Instance.HealReceived(this, amount);
    }

    // Burns for at least the given amount of fire damage
    public void AddFlame(float amount)
    {
        // Keeps the larger value: 5 followed by 3 stays 5.
        if (!isDead)
            Flame = Mathf.Max(Flame, amount);
    }

    // Sets the health (and the maximum health) or, with kill, kills the unit
    public void ForceHealthSet(float value, bool kill = false)
    {
        if (isDead)
            return;

        health = value;
        // Without kill, the maximum becomes the value too, so the unit is at full health.
        if (kill)
            Die();
        else
            maxHealth = value;
    }

    public void ForceKill()
    {
        if (!isDead)
            Die();
    }

    private void Die()
    {
        isDead = true;
        // Keeps health at −1 or below so it reads as dead.
        health = Mathf.Min(health, -1f);
        Poison = 0f;
        Flame = 0f;

        if (onKill != null)
            onKill();

        if (bodyParts != null)
            bodyParts.CreateCompleteRagdoll();
    }
}
