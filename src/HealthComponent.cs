/*
 * Tracks a character's hit points against a maximum built from its CharacterStats, its level and,
 * for Player-tagged objects, upgrade bonuses. Initialize must run first: it stores the stats,
 * takes the level and fills health. Damage, healing and direct sets all clamp health and raise
 * OnHealthChanged with current and maximum. TakeDamage also raises OnDeath whenever health ends at
 * zero.
 */
using UnityEngine;
using System;

public class HealthComponent : MonoBehaviour
{
    private CharacterStats stats;
    /// <summary>
    /// Zero until Initialize, so IsAlive reports false before then.
    /// </summary>
    private int currentHealth;
    private int maxHealth;
    private int currentLevel = 1;

    public event Action<int, int> OnHealthChanged;
    public event Action OnDeath;

    public void Initialize(CharacterStats characterStats)
    {
        if (characterStats == null)
        {
            return;
        }

        stats = characterStats;

        // The level raises max health, so it is set before the first full heal.
        currentLevel = stats.level;
        currentHealth = GetMaxHealth();

        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());
    }

    private bool IsPlayer()
    {
        // Unity's overloaded null check is true once the object is destroyed. In that case there
        // is no tag check and no upgrade bonus.
        if (this == null || gameObject == null) return false;
        try
        {
            return gameObject.CompareTag("Player");
        }
        catch
        {
            return false;
        }
    }

    public void TakeDamage(int damage)
    {
        currentHealth -= damage;
        // With 30 health, a hit of 45 ends at 0 and raises OnDeath. Any further hit at 0 raises
        // OnDeath again.
        currentHealth = Mathf.Max(currentHealth, 0);
        
        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());

        if (currentHealth <= 0)
        {
            OnDeath?.Invoke();
        }
    }
    
    public void Heal(int amount)
    {
        currentHealth += amount;
        // With a max of 100, healing 25 from 90 stops at 100.
        currentHealth = Mathf.Min(currentHealth, GetMaxHealth());
    
        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());
    }

    public void FullHeal()
    {
        currentHealth = GetMaxHealth();
        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());
    }
    
    public void SetCurrentHealth(int value)
    {
        currentHealth = Mathf.Clamp(value, 0, GetMaxHealth());
        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());
    }
    
    public void SetLevel(int level)
    {
        // Changes the maximum only. Current health and the event are untouched until a heal or
        // set, which is why Player.HandleLevelUp calls FullHeal afterwards.
        currentLevel = level;
    }

    public bool IsAlive()
    {
        return currentHealth > 0;
    }

    public int GetCurrentHealth()
    {
        return currentHealth;
    }

    public int GetMaxHealth()
    {
        // Throws if Initialize never received stats, and every setter and heal here calls this.
        // Each level above 1 adds 5, as Character.GetMaxHealth does, before upgrades apply.
        int health = stats.maxHealth + (currentLevel - 1) * 5;
        
        // Base 50 at level 3 gives 60 before the bonus. Only a Player-tagged object gets the
        // MaxHealth upgrade applied.
        if (IsPlayer() && UpgradesManager.Instance != null)
        {
            health = UpgradesManager.Instance.ApplyBonusInt(StatType.MaxHealth, health);
        }
        
        return health;
    }
}
