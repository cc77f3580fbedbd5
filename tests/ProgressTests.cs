/*
 * Tests character growth and the campaign loop: experience levels and their stat gains, gold, the
 * attack loadout's slot rules, and the move from one level's boss to the next level and on to the
 * ending. The player tests run inside a new game, while Character and PlayerAttackManager are
 * tested alone after Engine.Reset. The last test spans two bosses and relies on the save, the
 * minimap and the carried progress surviving the level change.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    [Fact]
    public void Job14_ExperienceLevelsUpRaisingStatsAndRestoringHealthAndStamina()
    {
        var gen = Play.NewGame();
        var p = Player.Instance;
        p.GetHealthComponent().TakeDamage(40);
        p.GetStaminaComponent().UseStamina(6);
        // 100 experience completes level 1, and levelling refills health and stamina, so the 40
        // damage and 6 stamina spent are gone.
        p.GainExp(100);
        Assert.Equal(2, p.GetExpComponent().GetCurrentLevel());
        Assert.Equal(12, p.GetAttack());
        Assert.Equal(5, p.GetDefense());
        Assert.Equal(8, p.GetCombatStats().GetSpeed());
        Assert.Equal(0.11f, p.GetCombatStats().GetDodgeRate(), 4);
        Assert.Equal(105, p.GetCurrentHealth());
        Assert.Equal(105, p.GetMaxHealth());
        Assert.Equal(12, p.GetStaminaComponent().GetCurrentStamina());

        // Level 2 needs 150 and level 3 needs 225, so 385 reaches level 4 with 10 left over, and
        // attack rises by 2 per level, from 12 to 16.
        p.GainExp(150 + 225 + 10);
        Assert.Equal(4, p.GetExpComponent().GetCurrentLevel());
        Assert.Equal(10, p.GetExpComponent().GetCurrentExp());
        Assert.Equal(16, p.GetAttack());

        p.AddGold(30);
        // A purchase above the balance fails and leaves 30, and the affordable 20 then leaves 10.
        Assert.False(p.SpendGold(50));
        Assert.True(p.SpendGold(20));
        Assert.Equal(10, p.GetGold());

        SaveManager.Instance.Save(gen.CaptureSave());
        UnityEngine.SceneManagement.SceneManager.LoadScene("MAIN_MENU");
        Engine.Run(0.5f);
        Host.Click("Continue");
        Play.RunUntil(() => Player.Instance != null && Object.FindFirstObjectByType<LevelGenerator>()?.IsGenerated == true);
        // Continue rebuilds the saved level-4 player at full health of 115, which is 5 more per
        // level than level 2's 105.
        Assert.Equal(115, Player.Instance.GetCurrentHealth());
        Assert.Equal(115, Player.Instance.GetMaxHealth());
    }

    [Fact]
    public void Job14_TheStandAloneCharacterFollowsTheSameRules()
    {
        Engine.Reset();
        var go = new GameObject("Character");
        // The object stays inactive while baseStats is injected, so the character initialises from
        // Assets.Hero only when it is activated.
        go.SetActive(false);
        var character = go.AddComponent<Character>();
        Assets.Create();
        Play.Put(character, "baseStats", Assets.Hero);
        go.SetActive(true);
        character.TakeDamage(10);
        Assert.Equal(94, character.GetCurrentHealth());
        character.GainExp(250);
        Assert.Equal(3, character.GetLevel());
        Assert.Equal(14, character.GetAttack());
        Assert.Equal(110, character.GetCurrentHealth());
        Assert.Equal(14, character.GetMaxStamina());
        character.TakeDamage(1);
        Assert.Equal(109, character.GetCurrentHealth());
        // Overkill damage clamps health at zero and marks the character dead.
        character.TakeDamage(500);
        Assert.False(character.IsAlive());
        Assert.Equal(0, character.GetCurrentHealth());

        var veteran = new GameObject("Veteran");
        veteran.SetActive(false);
        var third = veteran.AddComponent<Character>();
        // Assets.Hero is shared, so this changes the asset itself, and a character created at
        // level 3 must match one that levelled up to it.
        Assets.Hero.level = 3;
        Play.Put(third, "baseStats", Assets.Hero);
        veteran.SetActive(true);
        Assert.Equal(110, third.GetCurrentHealth());
        Assert.Equal(14, third.GetCurrentStamina());
    }

    [Fact]
    public void Job15_TheLoadoutLearnsReplacesAndForgetsWithinItsSlots()
    {
        Engine.Reset();
        var stats = ScriptableObject.CreateInstance<CharacterStats>();
        var attacks = new AttackData[5];
        for (int i = 0; i < attacks.Length; i++) attacks[i] = ScriptableObject.CreateInstance<AttackData>();
        stats.attacks = new[] { attacks[0], null, attacks[1], attacks[2], attacks[3], attacks[4] };
        var loadout = new GameObject("Player").AddComponent<PlayerAttackManager>();
        int changes = 0;
        loadout.OnAttacksChanged += () => changes++;
        // The null entry is skipped and only the first four attacks fill the slots, which leaves
        // attacks[4] out.
        loadout.Initialize(stats);
        Assert.Equal(new List<AttackData> { attacks[0], attacks[1], attacks[2], attacks[3] }, loadout.GetEquippedAttacks());
        Assert.False(loadout.TryLearnAttack(attacks[4]));
        loadout.ForgetAttack(1);
        // After forgetting slot 1 the loadout is [0, 2, 3]; relearning attacks[0] fails because it
        // is already equipped, and attacks[4] then fills the freed slot.
        Assert.False(loadout.TryLearnAttack(attacks[0]));
        Assert.True(loadout.TryLearnAttack(attacks[4]));
        Assert.True(loadout.ReplaceAttack(0, attacks[1]));
        // Slot 4 is past the last of the four slots, so the replace fails.
        Assert.False(loadout.ReplaceAttack(4, attacks[1]));
        Assert.Equal(new List<AttackData> { attacks[1], attacks[2], attacks[3], attacks[4] }, loadout.GetEquippedAttacks());
        // Four events match the four successful changes: Initialize, the forget, one learn and one
        // replace.
        Assert.Equal(4, changes);
    }

    static void BeatTheBoss()
    {
        var boss = Play.LoneEnemy(boss: true);
        boss.transform.position = Player.Instance.transform.position + new Vector3(1.5f, 2f, 1.5f);
        Play.RunUntil(() => BattleSystem.Instance != null && Play.State == BattleState.PlayerTurn);
        Play.WinRound(boss);
        Host.Click("Skip");
    }

    [Fact]
    public void Job19_BeatingTheBossLeadsToTheNextLevelAndAfterTheLastToTheEnding()
    {
        var gen = Play.NewGame(Play.SureHits);
        var boss = Play.LoneEnemy(boss: true);
        UpgradesManager.Instance.TryEquip(new RuntimeUpgrade(UpgradeTier.Common, new[] { new StatBonus { stat = StatType.Attack, percent = 0.1f } }, "Common Upgrade"));
        Player.Instance.GainExp(100);
        var firstTiles = gen.CaptureSave().tiles;
        var firstMap = Play.Find("MinimapImage").GetComponent<UnityEngine.UI.RawImage>().texture;
        boss.transform.position = Player.Instance.transform.position + new Vector3(1.5f, 2f, 1.5f);
        Play.RunUntil(() => Play.ActiveScene == "BOSS_CUTSCENE");
        Assert.True(Object.FindFirstObjectByType<UnityEngine.Video.VideoPlayer>().isPlaying);
        Play.RunUntil(() => BattleSystem.Instance != null && Play.State == BattleState.PlayerTurn);
        Host.Click("Flee");
        // Flee is refused in a boss battle, and the player keeps the turn.
        Assert.Equal(BattleState.PlayerTurn, Play.State);
        Play.RunUntil(() => Play.Get<TMPro.TMP_Text>(BattleUI.Instance, "dialogText").text == "You cannot flee from a boss battle!");

        Play.WinRound(boss);
        Host.Click("Skip");
        // Waits until the portal index advances, the next level finishes generating and the save
        // records it.
        Play.RunUntil(() => gen.PortalIndex == 1 && gen.IsGenerated && SaveManager.Instance.Load().portalIndex == 1);
        Assert.True(boss == null);
        Assert.NotEqual(firstTiles, gen.CaptureSave().tiles);
        // The old boss and the old minimap texture are destroyed and the tile layout differs, so
        // the level was rebuilt.
        Assert.True(firstMap == null);
        Engine.Frame();
        Assert.Equal("LEVEL: 2 (final)", Play.Text("LevelText"));
        Assert.Equal(3, Player.Instance.GetExpComponent().GetCurrentLevel());
        Assert.Single(UpgradesManager.Instance.Equipped);
        Assert.Equal(3, InventoryManager.Instance.items.Count);
        Assert.NotNull(Play.Find("Portal2(Clone)"));

        BeatTheBoss();
        // Beating the second boss ends the run with the ending cutscene.
        Play.RunUntil(() => Play.ActiveScene == "ENDING_CUTSCENE");
    }
}
