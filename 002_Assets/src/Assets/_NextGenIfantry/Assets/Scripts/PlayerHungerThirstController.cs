/*
 * Drains the player's calories once the battle has started and turns an empty stomach into health
 * loss. Awake fills calories to 2000 and registers with the movement controller. Update burns 10.5
 * per second (about 190 s from full), deals 2 damage per second at zero, and refreshes the HUD
 * every frame. Eat refills calories.
 */
using System;
using UnityEngine;

public class PlayerHungerThirstController : MonoBehaviour
{
    private HealthComponent hc;

    [Readonly]
    [SerializeField]
    private float calories;

    [Readonly]
    [SerializeField]
    private float water;

    private const float maxCalories = 2000f;

    private const float caloriesPerSecond = 10.5f;

    private void Awake()
    {
        this.calories = 2000f;
        if (base.gameObject.GetComponent<CharacterMovementController>() != null)
        {
            base.gameObject.GetComponent<CharacterMovementController>().hungerThirstController = this;
        }
    }

    public void Drink(float amount)
    {
    }

    public void Eat(float amount)
    {
        // The lower bound is the current value, so a negative amount cannot lower calories. The
        // upper bound caps at 2000, so 1950 + 100 gives 2000.
        this.calories = Mathp.Clamp(this.calories + amount, this.calories, 2000f);
        HUD.Instance.UpdateHungerItem(this.calories / 2000f, this.calories);
    }

    private void Start()
    {
        this.hc = base.gameObject.GetComponent<HealthComponent>();
        // Removing the component on death stops both the drain and the damage.
        this.hc.onKill += () => UnityEngine.Object.Destroy(this);
    }

    private void Update()
    {
        if (!CustomBattleRuntime.BattleStarted)
        {
            return;
        }
        if (this.calories <= 0f)
        {
            this.hc.AddDamage(2f * Time.deltaTime);
        }
        else
        {
            this.calories = this.calories - 10.5f * Time.deltaTime;
        }
        HUD.Instance.UpdateHungerItem(this.calories / 2000f, this.calories);
    }
}
