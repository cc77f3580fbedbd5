/*
 * Runs a turn-based fight against the enemy handed over by BattleTransitionManager. Start reads
 * that enemy and builds an EnemyBattleAI, and SetupBattle opens the first player turn after a
 * two-second intro. Each public player action runs only in the PlayerTurn state. It then starts a
 * coroutine that sets Busy, hides and disables the menu, resolves the action through BattleUI
 * dialogs and waits, and runs EnemyTurn, which gives control back by restoring PlayerTurn and the
 * action menu. Victory, Defeat and a successful flee clear item boosts and the enemy's
 * damage-over-time and stun counters before handing the exit to BattleTransitionManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleSystem : MonoBehaviour
{
    [Header("References")] [SerializeField] private BattleUI battleUI;
    /// <summary>
    /// Awake sets this without checking for an existing value, so the most recently woken
    /// BattleSystem is the one Instance returns.
    /// </summary>
    private static BattleSystem instance;

    [SerializeField] private UpgradeSelectionUI upgradeSelectionUI;

    [Header("Battle Settings")]
    [SerializeField] private float turnDelay = 1f;
    /// <summary>
    /// Base chance of escaping. FleeRoutine scales it by the player-to-enemy speed ratio and clamps
    /// the result to the range 0.2 to 0.9.
    /// </summary>
    [SerializeField] private float fleeChance = 0.5f;
    
    // Battle state
    private BattleState currentState;
    private Enemy currentEnemy;
    /// <summary>
    /// Stays null when the enemy has no base stats, and EnemyTurn then falls back to
    /// EnemyBasicAttack.
    /// </summary>
    private EnemyBattleAI enemyAI;
    
    // Combat state
    private bool playerIsDefending = false;
    
    // Status effects tracking
    private int enemyDOTDamage = 0;
    /// <summary>
    /// The damage-over-time deals enemyDOTDamage once per enemy turn while this counter is above
    /// zero. ProcessDOTDamage decrements it.
    /// </summary>
    private int enemyDOTTurnsRemaining = 0;
    /// <summary>
    /// Any nonzero value makes the enemy skip its attack, but only positive values count down. A
    /// negative value therefore keeps the enemy stunned until ClearStatusEffects resets it.
    /// </summary>
    private int enemyStunTurnsRemaining = 0;
    
    public static BattleSystem Instance => instance;
    
    private void Awake()
    {
        // Awake runs before any Start, so code that looks up Instance during its own Start finds
        // this object.
        instance = this;
    }
    
    private void Start()
    {
        // Without a pending enemy, Start returns before any setup, so SetupBattle never runs and
        // the battle state is never moved to PlayerTurn.
        if (BattleTransitionManager.Instance == null || !BattleTransitionManager.Instance.HasEnemy) return;
        
        // Get enemy from transition manager
        currentEnemy = BattleTransitionManager.Instance.CurrentEnemy;
        
        // Initialize enemy AI
        CharacterStats enemyStats = currentEnemy.GetStatsManager()?.GetBaseStats();
        // When the stats manager or its base stats are missing, enemyAI stays null and the enemy
        // only uses the basic attack.
        if (enemyStats != null)
        {
            enemyAI = new EnemyBattleAI(currentEnemy, enemyStats);
        }
        
        // Initialize UI
        if (battleUI == null)
        {
            // Falls back to a BattleUI on the same GameObject when none was assigned in the
            // inspector.
            battleUI = GetComponent<BattleUI>();
        }
        
        // Start battle coroutine
        StartCoroutine(SetupBattle());
    }
    
    // Detect if the current enemy is a boss (name contains "BOSS", case-insensitive)
    private bool IsBossEnemy()
    {
        if (currentEnemy == null) return false;
        // Ordinal, case-insensitive substring test, so a name such as "Forest Boss" counts as a
        // boss. PlayerFlee uses this to refuse escape.
        return currentEnemy.GetName().IndexOf("BOSS", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }
    
    private IEnumerator SetupBattle()
    {
        // Update state
        currentState = BattleState.Start;
        
        // Setup UI
        battleUI.Initialize(currentEnemy);
        
        // Wait for transition and intro
        yield return new WaitForSeconds(2f);
        
        // Start player turn
        currentState = BattleState.PlayerTurn;
        // Buttons open only after the intro wait. Until then the state is Start, so every player
        // action method returns early.
        battleUI.SetButtonsInteractable(true);
        battleUI.ShowActionMenu();
    }
    
    // Public methods for attacks to call
    
    public void ApplyDOTToEnemy(int damagePerTurn, int turns)
    {
        // Replaces any running effect instead of stacking it. For example, ApplyDOTToEnemy(5, 3)
        // deals 5 damage on each of the next three enemy turns, 15 in all.
        enemyDOTDamage = damagePerTurn;
        enemyDOTTurnsRemaining = turns;
    }
    
    public void StunEnemy(int turns)
    {
        // Overwrites any remaining stun rather than adding to it.
        enemyStunTurnsRemaining = turns;
    }
    
    private void ClearStatusEffects()
    {
        enemyDOTDamage = 0;
        enemyDOTTurnsRemaining = 0;
        enemyStunTurnsRemaining = 0;
    }
    
    // ATTACK SYSTEM - CALLED BY BUTTON METHODS
    
    public void PlayerAttack(AttackData attack)
    {
        // Rejects input outside the player's turn, so a second click while an attack routine is
        // running does nothing.
        if (currentState != BattleState.PlayerTurn) return;
        if (attack == null) return;
        
        StartCoroutine(PlayerAttackRoutine(attack));
    }
    
    private IEnumerator PlayerAttackRoutine(AttackData attack)
    {
        // Set to Busy before any waiting, so the guard in the public action methods blocks new
        // actions during the dialogs.
        currentState = BattleState.Busy;
        battleUI.HideAllMenus();
        battleUI.SetButtonsInteractable(false);
        
        // Get player components
        if (Player.Instance == null) yield break;
        
        CombatStatsComponent playerCombat = Player.Instance.GetCombatStats();
        StaminaComponent playerStamina = Player.Instance.GetStaminaComponent();
        
        if (playerCombat == null || playerStamina == null) yield break;
        
        // Check if enough stamina
        if (!playerStamina.HasStamina(attack.staminaCost))
        {
            // Stamina is not spent and the turn is not used up here. The routine goes straight
            // back to the action menu without an enemy turn.
            yield return battleUI.ShowDialogCoroutine("Not enough stamina!");
            yield return new WaitForSeconds(1.5f);
            
            // Return to action menu
            currentState = BattleState.PlayerTurn;
            battleUI.SetButtonsInteractable(true);
            battleUI.ShowActionMenu();
            yield break;
        }
        
        // Use stamina
        playerStamina.UseStamina(attack.staminaCost);
        // Stamina is spent before the accuracy roll, so a miss or a dodge still costs it.
        battleUI.UpdatePlayerStaminaBar(playerStamina.GetCurrentStamina(), playerStamina.GetMaxStamina());
        
        // Roll accuracy
        bool hit = attack.RollAccuracy();
        
        // A miss still ends the player's turn and leads into EnemyTurn.
        if (!hit)
        {
            yield return battleUI.ShowDialogCoroutine($"{playerCombat.GetName()}'s {attack.attackName} missed!");
            yield return new WaitForSeconds(2f);
        }
        else
        {
            // Check enemy dodge
            float enemyDodge = currentEnemy.GetDodgeRate();
            // Random.value lies in 0 to 1, so a dodge rate of 0.25 gives the enemy about a 25%
            // chance to avoid a hit that already passed accuracy.
            if (Random.value < enemyDodge)
            {
                yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} dodged the attack!");
                yield return new WaitForSeconds(2f);
            }
            else
            {
                // Calculate damage
                int damage = attack.CalculateDamage(playerCombat.GetAttack(), currentEnemy.GetDefense());
                
                // Check for critical
                bool critical = attack.RollCritical();
                if (critical)
                {
                    // The critical multiplier applies after CalculateDamage has used the enemy's
                    // defense. For example, 10 damage with a multiplier of 1.5 becomes 15.
                    damage = Mathf.RoundToInt(damage * attack.criticalMultiplier);
                }

                // Apply damage
                currentEnemy.TakeDamage(damage);

                string critText = critical ? " Critical hit!" : "";
                yield return battleUI.ShowDialogCoroutine($"{playerCombat.GetName()} used {attack.attackName}! Dealt {damage} damage!{critText}");

                // The health bar changes only after the damage dialog has finished.
                battleUI.UpdateEnemyHealth(currentEnemy.GetCurrentHealth(), currentEnemy.GetMaxHealth());
                yield return new WaitForSeconds(2f);
                
                // Check if enemy is defeated
                if (!currentEnemy.IsAlive())
                {
                    // A killing blow goes to Victory instead of the enemy turn. The yield break
                    // also skips the defending reset below.
                    yield return StartCoroutine(Victory());
                    yield break;
                }
            }
        }
        
        // Reset defending state
        playerIsDefending = false;
        
        // Enemy turn
        yield return StartCoroutine(EnemyTurn());
    }
    
    public void PlayerDefend()
    {
        if (currentState != BattleState.PlayerTurn) return;
        StartCoroutine(PlayerDefendRoutine());
    }
    
    private IEnumerator PlayerDefendRoutine()
    {
        currentState = BattleState.Busy;
        battleUI.HideAllMenus();
        battleUI.SetButtonsInteractable(false);
        
        // The flag stays set through the enemy's next attack, where it halves the damage.
        // EnemyTurn clears it afterwards.
        playerIsDefending = true;

        // Recover stamina
        StaminaComponent stamina = Player.Instance.GetStaminaComponent();
        // Defending also restores the stamina amount the stamina component reports as its dodge
        // regeneration.
        int staminaRegen = stamina.GetDodgeRegenAmount();
        stamina.RestoreStamina(staminaRegen);
        battleUI.UpdatePlayerStaminaBar(stamina.GetCurrentStamina(), stamina.GetMaxStamina());

        // ShowDialog is not awaited, so the fixed two-second wait is what keeps the text on
        // screen.
        battleUI.ShowDialog($"You brace for impact and try to recover {staminaRegen} stamina!");
        yield return new WaitForSeconds(2f);
        
        // Enemy turn
        yield return StartCoroutine(EnemyTurn());
    }
    
    public void PlayerUseItem(ItemData selectedItem)
    {
        // A null item is passed through on purpose. UseItemRoutine reports it and returns to the
        // menu without using up the turn.
        if (currentState != BattleState.PlayerTurn) return;
        
        StartCoroutine(UseItemRoutine(selectedItem));
    }

    private IEnumerator UseItemRoutine(ItemData selectedItem){
        currentState = BattleState.Busy;
        battleUI.HideAllMenus();
        battleUI.SetButtonsInteractable(false);
        
        // Check if item was selected
        if (selectedItem == null)
        {
            yield return battleUI.ShowDialogCoroutine("No item selected!");
            yield return new WaitForSeconds(1.5f);
            
            // Return to action menu
            currentState = BattleState.PlayerTurn;
            battleUI.SetButtonsInteractable(true);
            battleUI.ShowActionMenu();
            yield break;
        }
        
        // Show what item is being used
        yield return battleUI.ShowDialogCoroutine($"Used {selectedItem.displayName}!");
        yield return new WaitForSeconds(0.5f);
        
        // Show item description
        yield return battleUI.ShowDialogCoroutine(selectedItem.description);
        yield return new WaitForSeconds(0.5f);
        
        // Use the item from inventory
        if (selectedItem.actionPrefab != null)
        {
            // The item's effect comes from instantiating its prefab and calling Use on an
            // ItemActionInterface, if the prefab carries one.
            GameObject actionObject = Instantiate(selectedItem.actionPrefab);
            ItemActionInterface action = actionObject.GetComponent<ItemActionInterface>();
            if (action != null)
            {
                action.Use();
            }
            // Removal depends only on the prefab being set, so the item leaves the inventory even
            // when the prefab has no ItemActionInterface. Items without a prefab stay in the
            // inventory but still end the turn.
            InventoryManager.Instance.RemoveItem(selectedItem);
        }
        
        // Wait for item effect
        yield return new WaitForSeconds(1.5f);
        
        // Enemy turn
        yield return StartCoroutine(EnemyTurn());
    }
    
    public void PlayerFlee()
    {
        if (currentState != BattleState.PlayerTurn) return;

        // No fleeing from boss battles
        if (IsBossEnemy())
        {
            // The refusal comes before the state changes to Busy, so the player keeps the turn and
            // can pick another action.
            battleUI.ShowDialog("You cannot flee from a boss battle!");
            return;
        }

        StartCoroutine(FleeRoutine());
    }

    private IEnumerator FleeRoutine()
    {
        currentState = BattleState.Busy;
        battleUI.HideAllMenus();
        battleUI.SetButtonsInteractable(false);
        
        // Calculate flee chance based on speed
        float playerSpeedRatio = (float)Player.Instance.GetCombatStats().GetSpeed() / currentEnemy.GetSpeed();
        float finalFleeChance = fleeChance * playerSpeedRatio;
        
        // The clamp always leaves at least a 20% chance to escape and at least a 10% chance of
        // failing.
        finalFleeChance = Mathf.Clamp(finalFleeChance, 0.2f, 0.9f);
        
        if (UnityEngine.Random.value < finalFleeChance)
        {
            battleUI.ShowDialog("Successfully fled from battle!");
            yield return new WaitForSeconds(2f);

            RemoveItemBoosts();
            ClearStatusEffects();

            // Fled is neither PlayerTurn nor Busy, so player actions and ReturnToPlayerTurn are
            // ignored while the scene unloads.
            currentState = BattleState.Fled;
            BattleTransitionManager.Instance.FleeBattle();
        }
        else
        {
            battleUI.ShowDialog("Couldn't escape!");
            yield return new WaitForSeconds(2f);
            
            // Enemy turn
            yield return StartCoroutine(EnemyTurn());
        }
    }
    
    public void ReturnToPlayerTurn()
    {
        // Only reopens the menu from Busy or PlayerTurn, so it cannot restart a battle that has
        // reached Victory, Defeat or Fled, or cut into the enemy's turn.
        if (currentState == BattleState.Busy || currentState == BattleState.PlayerTurn)
        {
            currentState = BattleState.PlayerTurn;
            battleUI.SetButtonsInteractable(true);
            battleUI.ShowActionMenu();
        }
    }
    
    private IEnumerator EnemyTurn()
    {
        currentState = BattleState.EnemyTurn;
        // The wait uses scaled time, so it does not finish while Time.timeScale is zero.
        yield return new WaitForSeconds(turnDelay);
        
        if (Player.Instance == null)
        {
            yield break;
        }
        
        // Check if enemy is stunned
        if (enemyStunTurnsRemaining != 0)
        {
            yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} is stunned and can't move!");
            yield return new WaitForSeconds(2f);
            
            // Reduce stun turns
            if (enemyStunTurnsRemaining > 0)
            {
                // The stun counts down only here, so a stun of N turns skips exactly N enemy
                // attacks.
                enemyStunTurnsRemaining--;
                if (enemyStunTurnsRemaining == 0)
                {
                    yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} recovered from stun!");
                    yield return new WaitForSeconds(1.5f);
                }
            }
            
            // Still process DOT
            yield return ProcessDOTDamage();
            
            // Check if enemy died from DOT
            if (!currentEnemy.IsAlive())
            {
                yield return StartCoroutine(Victory());
                yield break;
            }
            
            // Reset defending
            playerIsDefending = false;
            
            // Return to player turn
            currentState = BattleState.PlayerTurn;
            battleUI.SetButtonsInteractable(true);
            battleUI.ShowActionMenu();
            yield break;
        }
        
        // Process DOT damage
        yield return ProcessDOTDamage();
        
        // Check if enemy died from DOT
        if (!currentEnemy.IsAlive())
        {
            yield return StartCoroutine(Victory());
            yield break;
        }
        
        // Get player components
        HealthComponent playerHealth = Player.Instance.GetHealthComponent();
        CombatStatsComponent playerCombat = Player.Instance.GetCombatStats();
        
        // Let enemy AI select an attack
        AttackData enemyAttack = null;
        if (enemyAI != null)
        {
            enemyAttack = enemyAI.SelectAttack();
        }
        
        // A null AI, or an AI that returns no attack, leads to the basic attack so the enemy
        // always acts.
        if (enemyAttack != null)
        {
            // Use the AI-selected attack
            yield return EnemyAttackWithData(enemyAttack, playerHealth, playerCombat);
        }
        else
        {
            // Fallback to basic attack if no attack selected
            yield return EnemyBasicAttack(playerHealth, playerCombat);
        }
        
        // Reset defending state
        playerIsDefending = false;
        
        // Check if player is defeated (already handled in attack methods)
        if (currentState == BattleState.Defeat) yield break;
        currentState = BattleState.PlayerTurn;
        battleUI.SetButtonsInteractable(true);
        battleUI.ShowActionMenu();
    }
    
    private IEnumerator ProcessDOTDamage()
    {
        // Both values must be positive. Each tick costs one turn, so damage 5 with 3 turns ends
        // after the third enemy turn with "The effect wore off!".
        if (enemyDOTTurnsRemaining > 0 && enemyDOTDamage > 0)
        {
            currentEnemy.TakeDamage(enemyDOTDamage);
            battleUI.UpdateEnemyHealth(currentEnemy.GetCurrentHealth(), currentEnemy.GetMaxHealth());
            
            yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} takes {enemyDOTDamage} damage!");
            yield return new WaitForSeconds(1.5f);
            
            enemyDOTTurnsRemaining--;
            
            if (enemyDOTTurnsRemaining == 0)
            {
                yield return battleUI.ShowDialogCoroutine($"The effect wore off!");
                yield return new WaitForSeconds(1f);
            }
        }
    }

    private IEnumerator EnemyAttackWithData(AttackData attack, HealthComponent playerHealth, CombatStatsComponent playerCombat)
    {
        // Check player dodge
        float playerDodge = playerCombat.GetDodgeRate();
        // The enemy's attack checks the player's dodge before its own accuracy, which is the
        // reverse of the order the player's attack uses.
        if (Random.value < playerDodge)
        {
            yield return battleUI.ShowDialogCoroutine(playerCombat.GetName() + " dodged " + currentEnemy.GetName() + "'s " + attack.attackName + "!");
            yield return new WaitForSeconds(2f);
            yield break;
        }
        
        // Roll accuracy
        bool hit = attack.RollAccuracy();
        if (!hit)
        {
            yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()}'s {attack.attackName} missed!");
            yield return new WaitForSeconds(2f);
            yield break;
        }
        
        // Calculate damage
        int baseDamage = attack.CalculateDamage(currentEnemy.GetAttack(), playerCombat.GetDefense());
        
        // Check for critical
        bool critical = attack.RollCritical();
        if (critical)
        {
            baseDamage = Mathf.RoundToInt(baseDamage * attack.criticalMultiplier);
        }
        
        // Reduce by half if defending
        int finalDamage = baseDamage;
        if (playerIsDefending)
        {
            // Halving comes after the critical multiplier. For example, a critical of 15 becomes
            // RoundToInt(7.5) = 8. While defending, the critical text is not shown.
            finalDamage = Mathf.RoundToInt(baseDamage * 0.5f);
            yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} used {attack.attackName}! (Damage reduced by defending)");
        }
        else
        {
            string critText = critical ? " Critical hit!" : "";
            yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} used {attack.attackName}!{critText}");
        }

        yield return new WaitForSeconds(1f);

        // Apply damage
        playerHealth.TakeDamage(finalDamage);
        battleUI.UpdatePlayerHealth(playerHealth.GetCurrentHealth(), playerHealth.GetMaxHealth());

        yield return battleUI.ShowDialogCoroutine($"Took {finalDamage} damage!");
        yield return new WaitForSeconds(2f);

        // Check if player is defeated
        if (!playerHealth.IsAlive())
        {
            yield return StartCoroutine(Defeat());
        }
    }

    /// <summary>
    /// The basic attack takes the enemy's raw attack, halves it if the player is defending, then
    /// subtracts the player's defense with a floor of 1. For example, attack 10 while defending
    /// gives 5, and against defense 3 the player takes 2.
    /// </summary>
    private IEnumerator EnemyBasicAttack(HealthComponent health, CombatStatsComponent combat)
    {
        // Check player dodge
        float playerDodge = combat.GetDodgeRate();
        if (Random.value < playerDodge)
        {
            yield return battleUI.ShowDialogCoroutine($"{combat.GetName()} dodged the attack!");
            yield return new WaitForSeconds(2f);
            yield break;
        }
        
        // Calculate damage
        int baseDamage = currentEnemy.GetAttack();
        
        // Reduce by half if defending
        int finalDamage = baseDamage;
        if (playerIsDefending)
        {
            finalDamage = Mathf.RoundToInt(baseDamage * 0.5f);
            yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} attacked! (Damage reduced by defending)");
        }
        else
        {
            yield return battleUI.ShowDialogCoroutine($"{currentEnemy.GetName()} attacked!");
        }
        
        yield return new WaitForSeconds(1f);

        // Apply damage reduction from defense
        int reducedDamage = Mathf.Max(finalDamage - combat.GetDefense(), 1);
        health.TakeDamage(reducedDamage);
        battleUI.UpdatePlayerHealth(health.GetCurrentHealth(), health.GetMaxHealth());

        yield return battleUI.ShowDialogCoroutine($"Took {reducedDamage} damage!");
        yield return new WaitForSeconds(2f);

        // Check if player is defeated
        if (!health.IsAlive())
        {
            yield return StartCoroutine(Defeat());
        }
    }

    private IEnumerator Victory()
    {
        // Setting Victory first also shuts out ReturnToPlayerTurn while the victory screens run.
        currentState = BattleState.Victory;
        battleUI.HideAllMenus();

        battleUI.ShowDialog($"Victory! {currentEnemy.GetName()} was defeated!");

        yield return new WaitForSeconds(1f);

        // Upgrade selection (after passive dialog)
        if (UpgradesManager.Instance != null && upgradeSelectionUI != null)
        {
            // Three upgrade options are offered, shown next to the currently equipped upgrades and
            // the slot limit.
            var options = UpgradeGenerator.GenerateChoices(3);

            upgradeSelectionUI.Show(
                options,
                UpgradesManager.Instance.Equipped,
                UpgradesManager.Instance.MaxSlots
            );

            // Pause combat timing while selecting
            Time.timeScale = 0f;

            while (!upgradeSelectionUI.HasDecision())
                yield return null;

            UpgradeChoiceResult result = upgradeSelectionUI.GetResult();

            if (result.action != UpgradeChoiceAction.Skip && result.chosen != null)
            {
                // A free slot means the chosen upgrade is equipped directly. Otherwise it replaces
                // the upgrade in the slot the player picked.
                if (UpgradesManager.Instance.HasFreeSlot())
                    UpgradesManager.Instance.TryEquip(result.chosen);
                else
                    UpgradesManager.Instance.ReplaceAt(result.slotIndex, result.chosen);
            }

            upgradeSelectionUI.Close();
            // Time is restored before the battle ends. TransitionToOverworld also sets it to 1.
            Time.timeScale = 1f;
        }
        
        // End battle as victory
        RemoveItemBoosts();
        ClearStatusEffects();
        // true marks a win, so TransitionToOverworld grants the enemy's experience and gold
        // rewards and removes the enemy object.
        BattleTransitionManager.Instance.EndBattle(true);
    }
    
    // End battle on loss
    private IEnumerator Defeat()
    {
        currentState = BattleState.Defeat;
        battleUI.HideAllMenus();
        
        // Player.Instance is used without a null check here. The enemy attack paths that lead to
        // Defeat already needed it to exist.
        CombatStatsComponent playerCombat = Player.Instance.GetCombatStats();
        
        battleUI.ShowDialog($"{playerCombat.GetName()} Died!");
        
        yield return new WaitForSeconds(2f);
        
        // Clean up and return to overworld as loss
        RemoveItemBoosts();
        ClearStatusEffects();
        
        // false marks a loss, so the enemy object is reactivated and reset unless the fight was a
        // boss battle.
        BattleTransitionManager.Instance.EndBattle(false);
    }
        
    // Remove temporary stat boosts from items
    private void RemoveItemBoosts()
    {
        if (Player.Instance != null)
        {
            // Both temporary item bonuses and the dodge-stamina regeneration are cleared, so item
            // effects last only for one battle.
            Player.Instance.GetCombatStats().ClearTemporaryBonuses();
            Player.Instance.GetStaminaComponent().ClearDodgeRegen();
        }
    }
}
