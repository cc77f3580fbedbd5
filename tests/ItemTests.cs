/*
 * Tests the battle inventory: using an item from the battle menu applies its effect, removes it
 * from InventoryManager and ends the turn, while Back closes the list without spending anything.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// Returns the label text of each row under ItemList, in order.
    /// </summary>
    static string[] Listed()
    {
        var list = Play.Find("ItemList").transform;
        return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponentInChildren<TMP_Text>().text).ToArray();
    }

    [Fact]
    public void Job12_AnItemIsUsedFromTheBattleMenuAndLeavesTheInventory()
    {
        var enemy = Play.Battle();
        var health = Player.Instance.GetHealthComponent();
        health.TakeDamage(50);
        Host.Click("Item");
        Assert.Equal(new[] { "Health Potion", "Health Potion", "Power Elixir" }, Listed());

        var dialog = Play.Get<TMP_Text>(BattleUI.Instance, "dialogText");
        Host.Click("ItemButton(Clone)");
        Play.RunUntil(() => dialog.text == "Used Health Potion!");
        Play.RunUntil(() => dialog.text == "Restores 30 HP.");
        Play.RunUntil(() => Play.State == BattleState.EnemyTurn);
        // 50 damage leaves 50 of 100 health, and the potion's 30 brings it to 80.
        Assert.Equal("80/100", Play.Text("PlayerHealth"));
        Assert.Equal(new[] { "potion", "elixir" }, InventoryManager.Instance.items.Select(i => i.id));
        Play.UntilPlayerTurn();

        Host.Click("Item");
        Host.Click("ItemButton(Clone)", 2);
        Play.RunUntil(() => Play.State == BattleState.EnemyTurn);
        Assert.Equal(15, Player.Instance.GetAttack());
        Play.UntilPlayerTurn();
        Play.WinRound(enemy);
        Host.Click("Skip");
        Play.RunUntil(() => Play.ActiveScene == "upgrades");
        // Attack is back to 10 after the battle, so the elixir's raise to 15 lasts only for that
        // battle.
        Assert.Equal(10, Player.Instance.GetAttack());
    }

    [Fact]
    public void Job12_BackClosesTheItemsAndGivesTheTurnBack()
    {
        Play.Battle();
        Host.Click("Item");
        Assert.True(InventoryUI.Instance.IsOpen);
        Host.Click("BackFromItem");
        Assert.False(InventoryUI.Instance.IsOpen);
        // Closing the list hands control back to the player turn with the menu buttons usable
        // again.
        Assert.Equal(BattleState.PlayerTurn, Play.State);
        Assert.True(Play.Find("Attack").GetComponent<UnityEngine.UI.Button>().interactable);
        // Three items remain, so backing out spends nothing.
        Assert.Equal(3, InventoryManager.Instance.items.Count);
    }
}
