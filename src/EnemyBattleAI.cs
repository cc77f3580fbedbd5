/*
 * A plain class, built with an enemy and its asset, that picks one attack per call. Only non-null
 * attacks are considered. Random picks uniformly, Aggressive picks the highest multiplier, and
 * Defensive picks the highest accuracy. Smart checks both sides' health ratios and otherwise makes
 * a weighted pick. Null is returned when there is no usable attack, so callers must handle it.
 */
using UnityEngine;
using System.Linq;

public class EnemyBattleAI
{
    private Enemy enemy;
    private CharacterStats stats;

    public EnemyBattleAI(Enemy enemy, CharacterStats stats)
    {
        this.enemy = enemy;
        this.stats = stats;
    }

    // Select attack based on AI type
    public AttackData SelectAttack()
    {
        if (stats.attacks == null || stats.attacks.Length == 0)
        {
            Debug.LogWarning($"{enemy.GetName()} has no attacks assigned!");
            return null;
        }

        // Nulls are removed first, so every selector below can read fields without checks.
        AttackData[] validAttacks = stats.attacks.Where(a => a != null).ToArray();

        if (validAttacks.Length == 0) return null;

        // Any other enum value falls back to a uniform random pick.
        return stats.aiType switch
        {
            EnemyAIType.Random => SelectRandomAttack(validAttacks),
            EnemyAIType.Aggressive => SelectAggressiveAttack(validAttacks),
            EnemyAIType.Defensive => SelectDefensiveAttack(validAttacks),
            EnemyAIType.Smart => SelectSmartAttack(validAttacks),
            _ => SelectRandomAttack(validAttacks)
        };
    }

    // Random attack selection
    private AttackData SelectRandomAttack(AttackData[] attacks)
    {
        // The integer overload excludes the max, so the index stays within 0 to Length minus 1.
        return attacks[Random.Range(0, attacks.Length)];
    }

    // Aggressive enemy always picks highest damage attack
    private AttackData SelectAggressiveAttack(AttackData[] attacks)
    {
        // OrderByDescending is stable, so among equal multipliers the earliest in the array wins.
        return attacks.OrderByDescending(a => a.damageMultiplier).First();
    }

    // Defensive enemy picks high accuracy attacks
    private AttackData SelectDefensiveAttack(AttackData[] attacks)
    {
        return attacks.OrderByDescending(a => a.accuracy).First();
    }

    // Smart enemy analyzes battle situation
    private AttackData SelectSmartAttack(AttackData[] attacks)
    {
        if (Player.Instance == null)
            return SelectRandomAttack(attacks);

        HealthComponent playerHealth = Player.Instance.GetHealthComponent();
        // The casts to float keep the ratio fractional: 25 of 100 gives 0.25 rather than 0.
        float playerHealthPercentage = (float)playerHealth.GetCurrentHealth() / playerHealth.GetMaxHealth();
        float enemyHealthPercentage = (float)enemy.GetCurrentHealth() / enemy.GetMaxHealth();

        // Aggressive: Pick high damage if player is low
        if (playerHealthPercentage < 0.3f)
        {
            // The player-low case is checked first. If no attack has a multiplier of at least 1.5,
            // control falls through to the enemy-low check.
            var attackSelectionList = attacks.Where(a => a.damageMultiplier >= 1.5f).ToArray();
            if (attackSelectionList.Length > 0)
                return attackSelectionList[Random.Range(0, attackSelectionList.Length)];
        }

        // Defensive: Pick accurate attacks if enemy is low
        if (enemyHealthPercentage < 0.3f)
        {
            var attackSelectionList = attacks.Where(a => a.accuracy >= 0.85f).ToArray();
            if (attackSelectionList.Length > 0)
                return attackSelectionList[Random.Range(0, attackSelectionList.Length)];
        }

        // Otherwise, weighted random based on effectiveness
        return SelectWeightedRandomAttack(attacks);
    }

    // Select attack weighted by damage * accuracy
    private AttackData SelectWeightedRandomAttack(AttackData[] attacks)
    {
        // Each weight is multiplier times accuracy. For 2.0 by 0.8 and 1.0 by 0.9 the weights are
        // 1.6 and 0.9, total 2.5; a point of 2.0 passes 1.6 and lands on the second attack.
        float totalWeight = 0;
        float[] weights = new float[attacks.Length];

        for (int i = 0; i < attacks.Length; i++)
        {
            weights[i] = attacks[i].damageMultiplier * attacks[i].accuracy;
            totalWeight += weights[i];
        }

        float randomPoint = Random.Range(0f, totalWeight);
        float currentWeight = 0;

        for (int i = 0; i < attacks.Length; i++)
        {
            currentWeight += weights[i];
            if (randomPoint <= currentWeight)
                return attacks[i];
        }

        // Reached only if float rounding leaves the point past the last running sum.
        return attacks[attacks.Length - 1];
    }
}
