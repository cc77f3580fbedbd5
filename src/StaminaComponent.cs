/*
 * Tracks a character's stamina against a maximum built from CharacterStats, its level and any
 * upgrade bonus, plus a separate defend regeneration amount. Initialize must run first. Using,
 * restoring and setting stamina all clamp the value and raise OnStaminaChanged with current and
 * maximum. The regeneration amount starts from the stats value, grows through SetDodgeRegen and
 * returns to the stats value on ClearDodgeRegen.
 */
using UnityEngine;
using System;

public class StaminaComponent : MonoBehaviour
{
    private CharacterStats stats;
    private int currentLevel = 1;
    private int currentStamina;
    private int maxStamina;
    private int currentDodgeRegenAmount;
    
    public event Action<int, int> OnStaminaChanged;

    public void Initialize(CharacterStats characterStats)
    {
        if (characterStats == null)
        {
            Debug.LogError("No CharacterStats provided to StaminaComponent on " + gameObject.name + "!");
            return;
        }
        
        stats = characterStats;
        // The starting value is the base stat, not GetMaxStamina: base 20 at level 3 starts at 20
        // while the maximum is 24.
        currentLevel = stats.level;
        currentStamina = stats.stamina; // start at full
        
        // Raised before the regeneration amount is assigned, so a handler reading
        // GetDodgeRegenAmount at this point sees the earlier value.
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
        currentDodgeRegenAmount = stats.staminaDefendRegenAmount;
    }

    public void SetDodgeRegen(int amount)
    {
        // Adds rather than replaces: with a base of 5, two calls of 3 give 11.
        currentDodgeRegenAmount += amount;
    }

    public int GetDodgeRegenAmount()
    {
        return currentDodgeRegenAmount;
    }

    public void ClearDodgeRegen()
    {
        currentDodgeRegenAmount = stats.staminaDefendRegenAmount;
    }

    public void UseStamina(int amount)
    {
        // Using 15 from 10 ends at 0, not at -5.
        currentStamina -= amount;
        currentStamina = Mathf.Max(currentStamina, 0); // can't go below 0
        
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
    }
    
    public void RestoreStamina(int amount)
    {
        currentStamina += amount;
        currentStamina = Mathf.Min(currentStamina, GetMaxStamina()); // Can't exceed max
        
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
    }
    
    public void FullRestore()
    {
        currentStamina = GetMaxStamina();
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
    }
    
    public void SetCurrentStamina(int value)
    {
        currentStamina = Mathf.Clamp(value, 0, GetMaxStamina());
        OnStaminaChanged?.Invoke(currentStamina, GetMaxStamina());
    }
    
    public void SetLevel(int level)
    {
        currentLevel = level;
    }
    
    /// <summary>
    /// Only a check; an exact match counts as enough.
    /// </summary>
    public bool HasStamina(int amount)
    {
        return currentStamina >= amount;
    }
    
    public int GetCurrentStamina() => currentStamina;
    public int GetMaxStamina() 
    { 
        // Each level above 1 adds 2, as Character.GetMaxStamina does, before upgrades apply.
        maxStamina = stats.stamina + (currentLevel - 1) * 2;
        
        if (UpgradesManager.Instance != null)
        {
            maxStamina = UpgradesManager.Instance.ApplyBonusInt(StatType.Stamina, maxStamina);
        }
        
        return maxStamina;
    }
}
