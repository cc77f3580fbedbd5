using UnityEngine;

/// <summary>
/// Runtime combat stats tracker - works with CharacterStatsManager
/// Handles attack, defense, speed, and dodge with support for temporary bonuses
/// Also handles applying character upgrades
/// </summary>
public class CombatStatsComponent : MonoBehaviour
{
    /// <summary>
    /// Stays null if Initialize gets null, and the getters then fall back to defaults.
    /// </summary>
    private CharacterStats stats;
    private int currentLevel;
    private int currentAttack;
    private int currentDefense;
    private int currentSpeed;
    private float currentDodgeRate;

    // For temporary bonuses
    private int temporaryAttackBonus = 0;
    private int temporaryDefenseBonus = 0;
    private float temporaryDodgeRateBonus = 0f;

    public void Initialize(CharacterStats characterStats)
    {
        if (characterStats == null) return;

        stats = characterStats;
        currentLevel = stats.level;
        currentAttack = stats.attack;
        currentDefense = stats.defense;
        currentSpeed = stats.movementSpeed;
        currentDodgeRate = stats.dodgeRate;
    }

    /// <summary>
    /// One level's gain, as Character.LevelUp gives it: 2 attack, 1 defense, 1 speed and 0.01 dodge
    /// rate.
    /// </summary>
    public void LevelUpStats()
    {
        currentLevel++;
        currentAttack += 2;
        currentDefense += 1;
        currentSpeed += 1;
        currentDodgeRate += 0.01f;
    }

    // ============ TEMPORARY BONUSES ============
    public void AddTemporaryAttack(int amount)
    {
        // Bonuses accumulate until ClearTemporaryBonuses, and negative amounts act as debuffs.
        temporaryAttackBonus += amount;
    }

    public void AddTemporaryDefense(int amount)
    {
        temporaryDefenseBonus += amount;
    }

    public void AddTemporaryDodgeRate(float amount)
    {
        temporaryDodgeRateBonus += amount;
    }

    public void ClearTemporaryBonuses()
    {
        temporaryAttackBonus = 0;
        temporaryDefenseBonus = 0;
        temporaryDodgeRateBonus = 0f;
    }

    /// <summary>
    /// The base stats plus one LevelUpStats gain per level above the asset's level.
    /// </summary>
    public void SetLevel(int level)
    {
        Initialize(stats);
        while (currentLevel < level) LevelUpStats();
        currentLevel = level;
    }

    // Getters that apply upgrades and temporary bonuses:
    public int GetBaseAttack()
    {
        // Upgrades apply to the stored value; temporary bonuses are added afterwards in GetAttack.
        int baseAttack = currentAttack;
        
        // Apply permanent upgrades for player only
        if (IsPlayer() && UpgradesManager.Instance != null)
        {
            baseAttack = UpgradesManager.Instance.ApplyBonusInt(StatType.Attack, currentAttack);
        }
        
        return baseAttack;
    }

    public int GetAttack()
    {
        return GetBaseAttack() + temporaryAttackBonus;
    }

    public int GetBaseDefense()
    {
        int baseDefense = currentDefense;
        
        // Apply permanent upgrades for player only
        if (IsPlayer() && UpgradesManager.Instance != null)
        {
            baseDefense = UpgradesManager.Instance.ApplyBonusInt(StatType.Defense, currentDefense);
        }
        
        return baseDefense;
    }

    public int GetDefense()
    {
        return GetBaseDefense() + temporaryDefenseBonus;
    }

    // ============ GETTERS ============
    public string GetName() => stats != null ? stats.characterName : "Unknown";
    public int GetLevel() => currentLevel;
    public int GetSpeed() => currentSpeed;

    public float GetBaseDodgeRate()
    {
        float baseDodge = currentDodgeRate;
        
        // Apply permanent upgrades for player only
        if (IsPlayer() && UpgradesManager.Instance != null)
        {
            baseDodge = UpgradesManager.Instance.ApplyBonusFloat(StatType.DodgeRate, currentDodgeRate);
        }
        
        return baseDodge;
    }

    public float GetDodgeRate()
    {
        // No clamp, so base plus bonus can exceed 1 or drop below 0.
        return GetBaseDodgeRate() + temporaryDodgeRateBonus;
    }

    public int GetExpReward() => stats != null ? stats.expReward : 0;
    public int GetGoldReward() => stats != null ? stats.goldReward : 0;

    private bool IsPlayer()
    {
        // Unity's overloaded null check catches destroyed objects before the tag is read.
        if (this == null || gameObject == null) return false;
        // Only objects tagged Player receive UpgradesManager bonuses; enemies get raw stats.
        try { return gameObject.CompareTag("Player"); }
        catch { return false; }
    }
}
