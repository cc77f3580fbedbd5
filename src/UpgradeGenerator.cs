using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rolls the upgrades offered after a won battle. Commoner tiers come up more often, and a rarer
/// tier carries more and bigger bonuses, each on a different stat.
/// </summary>
public static class UpgradeGenerator
{
    // Every table is indexed by UpgradeTier: Common, Uncommon, Rare.
    private static readonly int[] TierWeights = { 60, 30, 10 };
    private static readonly int[] BonusCountByTier = { 1, 2, 3 };
    // Whole percents, both ends included, so a bonus is always a round 0.05, 0.12 and so on.
    private static readonly int[] MinPercentByTier = { 5, 10, 15 };
    private static readonly int[] MaxPercentByTier = { 10, 15, 25 };

    public static List<RuntimeUpgrade> GenerateChoices(int count)
    {
        List<RuntimeUpgrade> choices = new List<RuntimeUpgrade>();

        for (int i = 0; i < count; i++)
        {
            UpgradeTier tier = RollTier();
            choices.Add(new RuntimeUpgrade(tier, RollBonuses(tier), $"{tier} Upgrade"));
        }

        return choices;
    }

    private static UpgradeTier RollTier()
    {
        int totalWeight = 0;
        for (int i = 0; i < TierWeights.Length; i++)
            totalWeight += TierWeights[i];

        // With 60/30/10, a roll of 0-59 is Common, 60-89 Uncommon and 90-99 Rare.
        int roll = Random.Range(0, totalWeight);
        for (int i = 0; i < TierWeights.Length; i++)
        {
            if (roll < TierWeights[i])
                return (UpgradeTier)i;

            roll -= TierWeights[i];
        }

        return UpgradeTier.Common;
    }

    private static StatBonus[] RollBonuses(UpgradeTier tier)
    {
        int t = (int)tier;

        // Each pick is removed from the pool, so no stat appears twice on one upgrade.
        List<StatType> pool = new List<StatType>((StatType[])System.Enum.GetValues(typeof(StatType)));
        int bonusCount = Mathf.Min(BonusCountByTier[t], pool.Count);

        StatBonus[] bonuses = new StatBonus[bonusCount];
        for (int i = 0; i < bonusCount; i++)
        {
            int pick = Random.Range(0, pool.Count);
            StatType stat = pool[pick];
            pool.RemoveAt(pick);

            // Random.Range with ints excludes the max, hence the + 1.
            int percent = Random.Range(MinPercentByTier[t], MaxPercentByTier[t] + 1);

            bonuses[i] = new StatBonus
            {
                stat = stat,
                percent = percent / 100f
            };
        }

        return bonuses;
    }
}
