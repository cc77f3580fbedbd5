/*
 * Holds one attack's numbers as an asset made in the editor, and the rolls that use them.
 * CalculateDamage scales the attacker's attack, adds a flat bonus, subtracts whatever share of the
 * enemy's defense is not ignored, and floors the result at 1. RollCritical and RollAccuracy each
 * compare one Random.value draw against their chance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AttackData", menuName = "Scriptable Objects/AttackData")]
public class AttackData : ScriptableObject
{
    [Header("Attack Info")]
    public string attackName = "Basic Attack";
    [TextArea(2, 4)]
    public string description = "A standard attack";

    [Header("Stats")]
    public int staminaCost = 1;
    public float damageMultiplier = 1f;

    [Header("Special Properties")]
    [Range(0f, 1f)]
    public float criticalChance = 0.1f;
    public float criticalMultiplier = 2f;
    [Range(0f, 1f)]
    public float accuracy = 0.95f;
    public int flatDamageBonus = 0;
    public bool ignoresDefense = false;
    /// <summary>
    /// A fraction of defense to skip, read only when ignoresDefense is false: 0.25 skips a quarter
    /// of it.
    /// </summary>
    public float defenseIgnorePercentage = 0f;

    // Get final damage calculation
    public int CalculateDamage(int baseAttack, int enemyDefense)
    {
        // Example: attack 10, multiplier 1.5 and bonus 2 give 17; defense 8 with a 0.25 ignore
        // removes 6, leaving 11.
        float damage = (baseAttack * damageMultiplier) + flatDamageBonus;

        // Apply defense ignore
        if (!ignoresDefense)
        {
            float effectiveDefense = enemyDefense * (1f - defenseIgnorePercentage);
            damage -= effectiveDefense;
        }

        // The floor of 1 means a hit always does some damage, even against defense larger than the
        // raw damage.
        return Mathf.Max(Mathf.RoundToInt(damage), 1);
    }

    // Check if critical hit
    public bool RollCritical()
    {
        // A chance of 0 never passes.
        return Random.value < criticalChance;
    }

    // Check if attack hits
    public bool RollAccuracy()
    {
        return Random.value < accuracy;
    }
}
