/*
 * Drives the walk-to-battle-and-back loop end to end. Play.NewGame or Play.Battle sets up a game
 * or a running battle, Play.Get and Play.Put read and write private fields by name, Engine.Run and
 * Engine.Frame advance simulated time, Host.Click presses a named UI object, and Play.RunUntil
 * advances until its condition is true. Visible texts such as "7/10" are checked against figures
 * recomputed from the same data, mostly AttackData.CalculateDamage through Hit. State is held in
 * the BattleTransitionManager, BattleSystem, BattleUI and Player singletons, so every test starts
 * from Play.NewGame or Play.Battle.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests
{
    [Fact]
    public void Job09_AnEnemyWandersNearHomeThenChasesAndStartsOneBattle()
    {
        Play.NewGame();
        var enemy = Play.LoneEnemy();
        var home = enemy.transform.position;
        Engine.Run(3f);
        Assert.NotEqual(home, enemy.transform.position);
        Assert.InRange(Vector3.Distance(home, enemy.transform.position), 0.01f, 5.5f);
        // The next timed pick is pushed 10 s away and the enemy is put on its target, so a pick
        // time back below now+5 after one frame shows that arriving, not the timer, chose the new
        // target.
        Play.Put(enemy, "nextWanderPickTime", Time.time + 10f);
        enemy.transform.position = Play.Get<Vector3>(enemy, "wanderTarget");
        Engine.Frame();
        Assert.True(Play.Get<float>(enemy, "nextWanderPickTime") < Time.time + 5f);

        var player = Player.Instance.transform;
        // The offset puts the enemy about 4.92 units away (sqrt(4.5² + 2²)), and it must close by
        // more than 0.5 in 0.3 s, which only a chase does.
        enemy.transform.position = player.position + new Vector3(4.5f, 2f, 0f);
        float gap = Vector3.Distance(player.position, enemy.transform.position);
        Engine.Run(0.3f);
        Assert.True(Vector3.Distance(player.position, enemy.transform.position) < gap - 0.5f);
        Play.RunUntil(() => BattleTransitionManager.Instance.IsInCombat);
        Assert.Same(enemy, BattleTransitionManager.Instance.CurrentEnemy);
        Play.RunUntil(() => Play.ActiveScene == "CombatScene");

        Time.timeScale = 0f;
        BattleTransitionManager.Instance.EndBattle(false);
        Play.RunUntil(() => enemy.enabled);
        // About 2.92 units away (sqrt(1.5² + 2² + 1.5²)); no battle may start in the first 1.5 s
        // after the last one ended, but one must start when the enemy is placed there again.
        var beside = new Vector3(1.5f, 2f, 1.5f);
        enemy.transform.position = player.position + beside;
        Engine.Run(1.5f);
        Assert.False(BattleTransitionManager.Instance.IsInCombat);
        enemy.transform.position = player.position + beside;
        Play.RunUntil(() => BattleTransitionManager.Instance.IsInCombat, 1f);
    }

    [Fact]
    public void Job10_ABattleFreezesTheDungeonAndAWinRestoresItWithTheRewards()
    {
        var enemy = Play.Battle();
        int gold = enemy.GetGoldReward(), exp = enemy.GetExpReward();
        var rb = Player.Instance.GetComponent<Rigidbody>();
        Assert.False(enemy.enabled);
        Assert.True(rb.isKinematic);
        Assert.Null(Object.FindFirstObjectByType<LevelGenerator>());
        Assert.Equal("CombatScene", Play.ActiveScene);

        // The enemy is left on 1 health so that the single attack below wins the battle.
        enemy.GetStatsManager().Health.TakeDamage(enemy.GetCurrentHealth() - 1);
        Host.Click("Attack");
        Host.Click("AttackButton(Clone)");
        Play.RunUntil(() => Play.Find("Skip") != null);
        Assert.Equal(0f, Time.timeScale);
        Host.Click("Skip");
        Play.RunUntil(() => Play.ActiveScene == "upgrades");
        Engine.Run(0.1f);
        // Compared with == instead of Assert.Null, because only the Object equality operator
        // reports a destroyed object as null.
        Assert.True(enemy == null);
        Assert.False(rb.isKinematic);
        Assert.Equal(1f, Time.timeScale);
        Assert.NotNull(Object.FindFirstObjectByType<LevelGenerator>());
        Assert.Equal(gold, Player.Instance.GetGold());
        Assert.Equal(exp, Player.Instance.GetExpComponent().GetCurrentExp());
    }

    static int Hit(AttackData attack, int attackStat, int defense) => attack.CalculateDamage(attackStat, defense);

    [Fact]
    public void Job11_TheBattleShowsBothSidesAndAnAttackTradesBlows()
    {
        var enemy = Play.Battle();
        var player = Player.Instance;
        int max = enemy.GetMaxHealth();
        Assert.Equal(enemy.GetName(), Play.Text("EnemyName"));
        Assert.Equal($"{max}/{max}", Play.Text("EnemyHealth"));
        // A fresh hero has 100 health and 10 stamina.
        Assert.Equal("100/100", Play.Text("PlayerHealth"));
        Assert.Equal("10/10", Play.Text("PlayerStamina"));
        Assert.Equal($"A wild {enemy.GetName()} appeared!", Play.Get<TMPro.TMP_Text>(BattleUI.Instance, "dialogText").text);
        Assert.True(Play.Find("EnemyPortrait").GetComponent<Image>().enabled);

        Host.Click("Attack");
        Host.Click("RightArrow");
        Assert.Equal("2/3", Play.Text("PageIndicator"));
        Assert.Equal("Heavy Strike", Play.Text("AttackNameText"));
        Host.Click("AttackButton(Clone)");
        Play.RunUntil(() => Play.State == BattleState.EnemyTurn);
        // 10 − 7 means Heavy Strike costs 3 stamina, the same cost the carousel test reads from
        // StaminaCostText.
        Assert.Equal("7/10", Play.Text("PlayerStamina"));
        int dealt = Hit(Assets.Hero.attacks[1], 10, enemy.GetDefense());
        Assert.Equal($"{max - dealt}/{max}", Play.Text("EnemyHealth"));

        // A new EnemyBattleAI over the same enemy and base stats is expected to pick the same
        // attack the battle will use.
        var enemyAttack = new EnemyBattleAI(enemy, enemy.GetStatsManager().GetBaseStats()).SelectAttack();
        Play.UntilPlayerTurn();
        int taken = Hit(enemyAttack, enemy.GetAttack(), player.GetDefense());
        Assert.Equal($"{100 - taken}/100", Play.Text("PlayerHealth"));
    }

    [Fact]
    public void Job11_DefendingRestoresStaminaAndHalvesTheNextHit()
    {
        var enemy = Play.Battle();
        var stamina = Player.Instance.GetStaminaComponent();
        // 10 − 5 leaves 5 stamina, so the 7 below means Defend gives back 2.
        stamina.UseStamina(5);
        var enemyAttack = new EnemyBattleAI(enemy, enemy.GetStatsManager().GetBaseStats()).SelectAttack();
        Play.Put(BattleUI.Instance, "textSpeed", 0.1f);
        Host.Click("Defend");
        Assert.Equal(7, stamina.GetCurrentStamina());
        var dialog = Play.Get<TMPro.TMP_Text>(BattleUI.Instance, "dialogText");
        Play.RunUntil(() => dialog.text == $"{enemy.GetName()} used {enemyAttack.attackName}! (Damage reduced by defending)");
        Play.UntilPlayerTurn();
        // The enemy's normal damage halved and rounded, for example 10 becomes 5 and health 95.
        int halved = Mathf.RoundToInt(Hit(enemyAttack, enemy.GetAttack(), Player.Instance.GetDefense()) * 0.5f);
        Assert.Equal(100 - halved, Player.Instance.GetCurrentHealth());
    }

    [Fact]
    public void Job11_TheAttackCarouselWrapsAndGreysWhatStaminaCannotPay()
    {
        Play.Battle();
        // 2 stamina is left, below Heavy Strike's cost of 3.
        Player.Instance.GetStaminaComponent().UseStamina(8);
        Host.Click("Attack");
        Assert.Equal("1/3", Play.Text("PageIndicator"));
        // The carousel wraps: from page 1 LeftArrow goes to 3 (Quick Jab), then to 2 (Heavy
        // Strike), whose button is greyed out.
        Host.Click("LeftArrow");
        Assert.Equal("3/3", Play.Text("PageIndicator"));
        Assert.Equal("Quick Jab", Play.Text("AttackNameText"));
        Host.Click("LeftArrow");
        Assert.Equal("Heavy Strike", Play.Text("AttackNameText"));
        Assert.False(Play.Find("AttackButton(Clone)").GetComponent<Button>().interactable);
        Assert.Equal("STA Cost: 3", Play.Text("StaminaCostText"));
        // The hero's attack stat 10 with Heavy Strike's multiplier 1.8.
        Assert.Equal("Damage 10x1.8", Play.Text("DamageText"));
        Host.Click("BackFromAttack");
        Assert.NotNull(Play.Find("ActionMenu"));
    }

    [Fact]
    public void Job11_AnEnemyWithoutAttacksStrikesWithItsAttackLessDefenseUntilThePlayerDies()
    {
        var enemy = Play.Battle(setup: () =>
        {
            // Both enemy kinds are changed, so the test holds whichever one the battle brings.
            Assets.Slime.attacks = Assets.Goblin.attacks = new AttackData[0];
            Assets.Slime.attack = Assets.Goblin.attack = 20;
        });
        Host.Click("Defend");
        Play.UntilPlayerTurn();
        // With attack 20 and the player defending, the expected loss is 10 minus defense, for
        // example 93 health at defense 3.
        Assert.Equal(100 - (10 - Player.Instance.GetDefense()), Player.Instance.GetCurrentHealth());

        Player.Instance.GetHealthComponent().SetCurrentHealth(1);
        Host.Click("Defend");
        Play.RunUntil(() => Play.State == BattleState.Defeat);
        // The menu must stay hidden on every step from defeat until the upgrades scene loads.
        Play.RunUntil(() => { Assert.Null(Play.Find("ActionMenu")); return Play.ActiveScene == "upgrades"; });
    }

    [Fact]
    public void Job11_AStunnedEnemyLosesItsTurnWhileDamageOverTimeTicks()
    {
        var enemy = Play.Battle();
        int health = enemy.GetCurrentHealth();
        // The health checks below show one stunned enemy turn and 3 damage on each of the next two
        // enemy turns: the first turn leaves the player at 100, the second hurts.
        BattleSystem.Instance.StunEnemy(1);
        BattleSystem.Instance.ApplyDOTToEnemy(3, 2);
        Host.Click("Defend");
        Play.UntilPlayerTurn();
        Assert.Equal(100, Player.Instance.GetCurrentHealth());
        Assert.Equal(health - 3, enemy.GetCurrentHealth());
        Host.Click("Defend");
        Play.UntilPlayerTurn();
        Assert.Equal(health - 6, enemy.GetCurrentHealth());
        Assert.True(Player.Instance.GetCurrentHealth() < 100);
    }

    [Fact]
    public void Job11_FleeingSucceedsByTheSpeedRatioChance()
    {
        var enemy = Play.Battle();
        // Seeding 14, drawing the roll and seeding again makes Flee draw that same roll.
        Random.InitState(14);
        float roll = Random.value;
        Random.InitState(14);
        Host.Click("Flee");
        // The flee chance is 0.5 × 7 / enemy speed, held between 0.2 and 0.9; for example speed 5
        // gives 0.7.
        Assert.True(roll < Mathf.Clamp(0.5f * 7f / enemy.GetSpeed(), 0.2f, 0.9f));
        Play.RunUntil(() => Play.State == BattleState.Fled);
        BattleTransitionManager.Instance.EndBattle(true);
        Play.RunUntil(() => Play.ActiveScene == "upgrades");
        Engine.Run(0.1f);
        // A fled enemy survives, is enabled again and gives no experience.
        Assert.True(enemy != null && enemy.enabled);
        Assert.Equal(0, Player.Instance.GetExpComponent().GetCurrentExp());
    }
}
