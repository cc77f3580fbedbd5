using UnityEngine;

/// <summary>
/// Item effect spawned from ItemData.actionPrefab during battle. It heals the player and adds
/// temporary boosts, which BattleSystem clears when the battle ends, then destroys its own object.
/// </summary>
public class ConsumableItemAction : MonoBehaviour, ItemActionInterface
{
    [Header("Heal")]
    [SerializeField] private int healAmount;

    [Header("Temporary Boosts")]
    [SerializeField] private int attackBoost;
    [SerializeField] private int defenseBoost;
    /// <summary>
    /// Added to the dodge chance, so 0.1 means 10 points more.
    /// </summary>
    [SerializeField] private float dodgeRateBoost;
    [SerializeField] private int dodgeRegenBoost;

    public void Use()
    {
        Player player = Player.Instance;
        if (player == null)
        {
            Destroy(gameObject);
            return;
        }

        HealthComponent health = player.GetHealthComponent();
        CombatStatsComponent combat = player.GetCombatStats();
        StaminaComponent stamina = player.GetStaminaComponent();

        if (healAmount > 0 && health != null)
            health.Heal(healAmount);

        if (combat != null)
        {
            if (attackBoost != 0)
                combat.AddTemporaryAttack(attackBoost);

            if (defenseBoost != 0)
                combat.AddTemporaryDefense(defenseBoost);

            if (dodgeRateBoost != 0f)
                combat.AddTemporaryDodgeRate(dodgeRateBoost);
        }

        // SetDodgeRegen adds to the current regen amount rather than replacing it.
        if (dodgeRegenBoost != 0 && stamina != null)
            stamina.SetDodgeRegen(dodgeRegenBoost);

        if (BattleUI.Instance != null && health != null)
            BattleUI.Instance.UpdatePlayerHealth(health.GetCurrentHealth(), health.GetMaxHealth());

        // BattleSystem leaves the spawned object's lifetime to this component.
        Destroy(gameObject);
    }
}
