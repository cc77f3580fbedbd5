/*
 * Tracks level and experience with the same cost formula as Character, without touching any other
 * stat. GainExp carries leftover exp across levels. It raises OnLevelUp once per level gained and
 * OnExpGained once at the end. SetLevelAndExp restores saved values directly.
 */
using UnityEngine;

public class ExperienceComponent : MonoBehaviour
{
    private CharacterStats stats;
    private int currentLevel;
    private int currentExp;

    // Events
    public event System.Action<int> OnLevelUp;
    public event System.Action<int, int> OnExpGained; // (current, required)

    public void Initialize(CharacterStats characterStats)
    {
        if (characterStats == null)
        {
            Debug.LogError("No CharacterStats provided to StaminaComponent on " + gameObject.name + "!");
            return;
        }

        stats = characterStats;
        currentLevel = stats.level;
        currentExp = 0;
    }

    public void GainExp(int amount)
    {
        currentExp += amount;

        while (currentExp >= GetExpRequiredForNextLevel())
        {
            LevelUp();
        }
        OnExpGained?.Invoke(currentExp, GetExpRequiredForNextLevel());
    }

    private void LevelUp()
    {
        // The cost is read before the level rises, so each pass pays for the level being left.
        currentExp -= GetExpRequiredForNextLevel();
        currentLevel++;

        OnLevelUp?.Invoke(currentLevel);
        Debug.Log($"Level Up! Now level {currentLevel}");
    }

    // Setter for load restoring level & exp
    public void SetLevelAndExp(int level, int exp)
    {
        // Clamped to at least level 1 and 0 exp; exp above the cost is not turned into levels, and
        // OnLevelUp does not fire.
        currentLevel = Mathf.Max(1, level);
        currentExp = Mathf.Max(0, exp);

        OnExpGained?.Invoke(currentExp, GetExpRequiredForNextLevel());
    }

    // Getters
    public int GetCurrentLevel() => currentLevel;
    public int GetCurrentExp() => currentExp;
    public int GetExpRequiredForNextLevel()
    {
        // Before Initialize sets the asset, the cost defaults to 100.
        if (stats == null) return 100;
        return Mathf.RoundToInt(stats.expToNextLevel * Mathf.Pow(stats.expMultiplier, currentLevel - 1));
    }
}
