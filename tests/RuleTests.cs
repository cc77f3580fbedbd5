/*
 * Checks the combat rules with hand-made AttackData: the damage formula, and how EnemyBattleAI
 * chooses an attack for each AI type.
 */
using UnityEngine;
using Xunit;

public class RuleTests
{
    static AttackData Attack(float multiplier, float accuracy, int bonus = 0)
    {
        var a = ScriptableObject.CreateInstance<AttackData>();
        a.damageMultiplier = multiplier;
        a.accuracy = accuracy;
        a.flatDamageBonus = bonus;
        return a;
    }

    [Fact]
    public void DamageIsTheScaledAttackLessTheDefenseNotIgnoredAndAtLeastOne()
    {
        var a = Attack(1.5f, 1f, 2);
        // 10 × 1.5 + 2 = 17, less defense 8, gives 9; ignoring 25% of the defense leaves 6 and
        // gives 11; ignoring all of it gives 17.
        Assert.Equal(9, a.CalculateDamage(10, 8));
        a.defenseIgnorePercentage = 0.25f;
        Assert.Equal(11, a.CalculateDamage(10, 8));
        a.ignoresDefense = true;
        Assert.Equal(17, a.CalculateDamage(10, 8));
        // 3 less 50 would be negative, so the damage clamps to 1.
        Assert.Equal(1, Attack(1f, 1f).CalculateDamage(3, 50));
    }

    [Fact]
    public void TheEnemyAiPicksItsAttackByItsType()
    {
        Play.NewGame();
        var enemy = Play.LoneEnemy();
        var stats = ScriptableObject.CreateInstance<CharacterStats>();
        var weak = Attack(1f, 1f);
        var strong = Attack(2f, 0.6f);
        var sure = Attack(1.2f, 0.99f);
        stats.attacks = new[] { weak, null, strong, sure };
        var ai = new EnemyBattleAI(enemy, stats);

        stats.aiType = EnemyAIType.Aggressive;
        Assert.Same(strong, ai.SelectAttack());
        stats.aiType = EnemyAIType.Defensive;
        Assert.Same(weak, ai.SelectAttack());
        stats.aiType = EnemyAIType.Random;
        Assert.NotNull(ai.SelectAttack());

        stats.aiType = EnemyAIType.Smart;
        Player.Instance.GetHealthComponent().TakeDamage(80);
        // With the player at 20 of 100 health, Smart picks the strongest attack.
        Assert.Same(strong, ai.SelectAttack());
        Player.Instance.GetHealthComponent().FullHeal();
        enemy.TakeDamage(enemy.GetMaxHealth() - 1);
        // With the player at full health and the enemy at 1 health, Smart picks one of the two
        // accurate attacks and never the one with 0.6 accuracy.
        Assert.Contains(ai.SelectAttack(), new[] { weak, sure });

        stats.attacks = new AttackData[0];
        Assert.Null(ai.SelectAttack());
    }
}
