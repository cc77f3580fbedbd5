/*
 * Keeps a character's live stats, copied from a CharacterStats asset in Awake, and changes them
 * through damage, healing, experience and stamina. It raises events so UI can follow. Max health
 * and max stamina are not stored; they are computed from the asset and the current level. GainExp
 * can level up several times in one call, and each level raises stats and refills health and
 * stamina. Die only logs here and is virtual so subclasses can add to it.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
    // Character Stats
    [Header("Character Data")]
    [SerializeField] private CharacterStats baseStats;

    // RUNTIME STATS (CHANGE/LIVE)
    private int currentHealth;
    private int currentLevel;
    private int currentExp;
    private int currentAttack;
    private int currentDefense;
    private int currentSpeed;
    private float currentDodgeRate;
    private int currentStamina;

    // Events for UI updates
    public event System.Action<int, int> OnHealthChanged; // (current, max)
    public event System.Action<int> OnLevelUp; // (new level)
    public event System.Action<int, int> OnExpGained; // (current exp, exp needed)
    public event System.Action<int, int> OnStaminaReplenish;

    private void Awake()
    {
        InitializeStats();
    }

    // INITIALIZE CHARACTER STATS (BASE -> RUNTIME)
    protected void InitializeStats()
    {
        // Without an asset this logs and returns, leaving every runtime stat at zero.
        if (baseStats == null)
        {
            Debug.LogError("No CharacterStats assigned to " + gameObject.name + "!");
            return;
        }

        currentLevel = baseStats.level;
        // Level must be set first, because GetMaxHealth and GetMaxStamina read it.
        currentHealth = GetMaxHealth();
        currentAttack = baseStats.attack;
        currentDefense = baseStats.defense;
        currentSpeed = baseStats.movementSpeed;
        currentDodgeRate = baseStats.dodgeRate;
        currentStamina = GetMaxStamina();
        currentExp = 0;
    }

    // COMBAT FUNCTIONS
    public void TakeDamage(int damage)
    {
        // Defense is subtracted here, with a minimum of 1: damage 12 against defense 5 deals 7,
        // and damage 3 deals 1.
        int actualDamage = Mathf.Max(damage - currentDefense, 1);
        currentHealth -= actualDamage;
        currentHealth = Mathf.Max(currentHealth, 0);

        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());

        // Die runs on every hit that leaves health at 0, including hits after the first death.
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    public void Heal(int amount)
    {
        currentHealth += amount;
        // Healing is clamped only at the top, to the level-based max health.
        currentHealth = Mathf.Min(currentHealth, GetMaxHealth());
        OnHealthChanged?.Invoke(currentHealth, GetMaxHealth());
    }

    public bool IsAlive()
    {
        return currentHealth > 0;
    }

    protected virtual void Die()
    {
        Debug.Log(baseStats.characterName + " has been defeated!");
    }

    // LEVEL UP LOGIC (FOR PLAYER)
    public void GainExp(int amount)
    {
        currentExp += amount;

        // Carries leftover exp into further levels. With 100 base and multiplier 1.5, gaining 250
        // at level 1 spends 100, then 150, ending at level 3 with 0 of 225.
        while (currentExp >= GetExpRequiredForNextLevel())
        {
            LevelUp();
        }
        OnExpGained?.Invoke(currentExp, GetExpRequiredForNextLevel());
    }

    private void LevelUp()
    {
        // The cost is taken before the level rises, so it is the cost of the level being left.
        currentExp -= GetExpRequiredForNextLevel();
        currentLevel++;

        // Increase stats
        currentAttack += 2;
        currentDefense += 1;
        currentSpeed += 1;
        currentDodgeRate += 0.01f;

        // Replenish stats
        int newMaxStamina = GetMaxStamina();
        currentStamina = newMaxStamina;
        OnStaminaReplenish?.Invoke(currentStamina, newMaxStamina);
        int newMaxHealth = GetMaxHealth();
        currentHealth = newMaxHealth;
        OnLevelUp?.Invoke(currentLevel);
        OnHealthChanged?.Invoke(currentHealth, newMaxHealth);

        Debug.Log($"Level Up! Now level {currentLevel}");
    }

    // STAMINA
    public void StaminaReplenish(int amount)
    {
        currentStamina += amount;
        currentStamina = Mathf.Min(currentStamina, GetMaxStamina());

        OnStaminaReplenish?.Invoke(currentStamina, GetMaxStamina());
    }

    // GETTERS
    private int GetExpRequiredForNextLevel()
    {
        // Base cost times multiplier to the power of level minus 1: 100 at level 1, 150 at level
        // 2, 225 at level 3.
        return Mathf.RoundToInt(baseStats.expToNextLevel * Mathf.Pow(baseStats.expMultiplier, currentLevel - 1));
    }

    public string GetName() { return baseStats.characterName; }
    public int GetCurrentHealth() {  return currentHealth; }
    /// <summary>
    /// Level 3 with a base of 100 gives 110.
    /// </summary>
    public int GetMaxHealth() { return baseStats.maxHealth + (currentLevel - 1) * 5; }
    public int GetCurrentStamina() {  return currentStamina; }

    public int GetMaxStamina() { return baseStats.stamina + (currentLevel - 1) * 2; }
    public int GetAttack() { return currentAttack; }
    public int GetDefense() { return currentDefense; }
    public int GetSpeed() { return currentSpeed; }
    public int GetLevel() { return currentLevel; }
    public float GetDodgeRate() { return currentDodgeRate; }
    public int GetStamina() { return currentStamina; }

    public int GetCurrentExp() { return currentExp; }

    public int GetExpReward() { return baseStats.expReward; }
    public int GetGoldReward() { return baseStats.goldReward; }
}
