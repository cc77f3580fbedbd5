/*
 * Tests upgrades won after a battle and how equipped upgrades change stats. A win pauses time and
 * shows three choices and three slots. Picking a choice equips it, or, with every slot full, waits
 * for a slot click to replace that slot, and Skip takes nothing. Upgrade builds a one-stat Common
 * upgrade for equipping directly through UpgradesManager.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UpgradeTests
{
    /// <summary>
    /// Expected card colours, indexed by the tier's enum value.
    /// </summary>
    static readonly Color[] TierColors = { new Color32(43, 43, 43, 255), new Color32(45, 125, 255, 255), new Color32(155, 77, 255, 255) };

    static RuntimeUpgrade Upgrade(StatType stat, float percent) => new RuntimeUpgrade(UpgradeTier.Common, new[] { new StatBonus { stat = stat, percent = percent } }, "Common Upgrade");

    [Fact]
    public void Job13_WinningOffersThreeUpgradesAndTheChosenOneIsEquipped()
    {
        Play.WinRound(Play.Battle());
        // Time stays frozen while the choices are shown.
        Assert.Equal(0f, Time.timeScale);
        var choices = Play.Find("Choices").transform;
        Assert.Equal(3, choices.childCount);
        Assert.Equal(3, Play.Find("Slots").transform.childCount);
        Assert.Equal("Slot 1: (empty)", Play.Find("Slots").transform.GetChild(0).GetComponentInChildren<TMP_Text>().text);
        var options = Enumerable.Range(0, 3).Select(i => choices.GetChild(i)).ToArray();
        foreach (var option in options)
        {
            string label = option.GetComponentInChildren<TMP_Text>().text;
            // A label is the tier, a colon, and one or more comma-separated Stat+N% bonuses.
            Assert.Matches(@"^(Common|Uncommon|Rare): (\w+\+\d+%)(, \w+\+\d+%)*$", label);
            var tier = (UpgradeTier)System.Enum.Parse(typeof(UpgradeTier), label.Split(':')[0]);
            Assert.Equal(TierColors[(int)tier], option.GetComponent<Image>().color);
        }

        string picked = options[1].GetComponentInChildren<TMP_Text>().text;
        Host.Click(options[1].name, 2);
        Play.RunUntil(() => Play.ActiveScene == "upgrades");
        var chosen = Assert.Single(UpgradesManager.Instance.Equipped);
        // The equipped upgrade's tier and first stat must begin the picked label.
        Assert.StartsWith(chosen.tier + ": " + chosen.bonuses[0].stat, picked);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Job13_WithEverySlotFullAChoiceThenASlotReplacesThatSlot()
    {
        var enemy = Play.Battle();
        var kept = new[] { Upgrade(StatType.Attack, 0.1f), Upgrade(StatType.Defense, 0.1f), Upgrade(StatType.Stamina, 0.1f) };
        foreach (var u in kept) UpgradesManager.Instance.TryEquip(u);
        Play.WinRound(enemy);
        Host.Click("UpgradeChoice(Clone)");
        Assert.Equal("All slots are full. Click a slot to replace.", Play.Text("Hint"));
        // While every slot is full, the choice alone changes nothing.
        Assert.Same(kept[1], UpgradesManager.Instance.Equipped[1]);
        Host.Click("SlotCard(Clone)", 2);
        Play.RunUntil(() => Play.ActiveScene == "upgrades");
        Assert.Equal(3, UpgradesManager.Instance.Equipped.Count);
        Assert.Same(kept[0], UpgradesManager.Instance.Equipped[0]);
        // Only the second slot changed, and slot 0 is untouched.
        Assert.NotSame(kept[1], UpgradesManager.Instance.Equipped[1]);
    }

    [Fact]
    public void Job13_SkipTakesNothing()
    {
        Play.WinRound(Play.Battle());
        Host.Click("Skip");
        Play.RunUntil(() => Play.ActiveScene == "upgrades");
        Assert.Empty(UpgradesManager.Instance.Equipped);
    }

    [Fact]
    public void EquippedBonusesAddUpAndRaiseThePlayersStatsByTheirPercentages()
    {
        Play.NewGame();
        var p = Player.Instance;
        var um = UpgradesManager.Instance;
        foreach (StatType stat in System.Enum.GetValues(typeof(StatType))) um.TryEquip(Upgrade(stat, 0.2f));
        // Once every slot is taken, further equips return false.
        Assert.False(um.TryEquip(Upgrade(StatType.Attack, 0.1f)));
        um.ClearAll();
        um.TryEquip(new RuntimeUpgrade(UpgradeTier.Rare, new[]
        {
            new StatBonus { stat = StatType.Attack, percent = 0.15f }, new StatBonus { stat = StatType.Defense, percent = 0.2f },
            new StatBonus { stat = StatType.MaxHealth, percent = 0.25f }
        }, "Rare Upgrade"));
        um.TryEquip(Upgrade(StatType.Attack, 0.15f));
        um.TryEquip(new RuntimeUpgrade(UpgradeTier.Uncommon, new[]
        {
            new StatBonus { stat = StatType.DodgeRate, percent = 0.5f }, new StatBonus { stat = StatType.Stamina, percent = 0.2f }
        }, "Uncommon Upgrade"));
        // Bonuses on the same stat add up, so 15% + 15% on an attack of 10 gives 13.
        Assert.Equal(13, p.GetAttack());
        Assert.Equal(5, p.GetDefense());
        // Max health 100 × 1.25 = 125, dodge 0.1 × 1.5 = 0.15 and stamina 10 × 1.2 = 12.
        Assert.Equal(125, p.GetMaxHealth());
        Assert.Equal(0.15f, p.GetCombatStats().GetDodgeRate(), 4);
        Assert.Equal(12, p.GetStaminaComponent().GetMaxStamina());
    }
}
