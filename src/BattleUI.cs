/*
 * Drives the battle screen's display and input. It shows enemy and player names, portraits, health
 * and stamina bars, a one-at-a-time attack carousel, a typed dialog box, and an item menu handed
 * off to InventoryUI. Awake wires the buttons either to BattleSystem calls or to menu switches on
 * this component, and Initialize fills the attack button list that the carousel pages through.
 * Health and stamina updates set their text at once and slide the bar over half a second. Every
 * show or hide of the dialog first stops the single typing coroutine held in currentTextCoroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;

public class BattleUI : MonoBehaviour
{
    /// <summary>
    /// Set in each Awake, so the most recent BattleUI wins. OnDestroy clears it only while it still
    /// points at this object, so destroying an older instance leaves a newer one registered.
    /// </summary>
    private static BattleUI instance;
    public static BattleUI Instance => instance;

    [Header("Enemy Display")]
    [SerializeField] private TextMeshProUGUI enemyNameText;
    [SerializeField] private Slider enemyHealthBar;
    [SerializeField] private TextMeshProUGUI enemyHealthText;
    [SerializeField] private Image enemySprite;

    [Header("Player Display")]
    [SerializeField] private TextMeshProUGUI playerNameText;
    [SerializeField] private Slider playerHealthBar;
    [SerializeField] private TextMeshProUGUI playerHealthText;
    [SerializeField] private Slider playerStaminaBar;
    [SerializeField] private TextMeshProUGUI playerSTAText;
    [SerializeField] private Image playerSprite;

    [Header("Battle Menu")]
    [SerializeField] private GameObject actionMenuPanel;
    [SerializeField] private Button attackButton;
    [SerializeField] private Button defendButton;
    [SerializeField] private Button itemButton;
    [SerializeField] private Button fleeButton;

    [Header("Attack Menu - Carousel")]
    [SerializeField] private GameObject attackMenuPanel;
    [SerializeField] private Transform attackDisplayContainer;
    [SerializeField] private GameObject attackButtonPrefab;
    [SerializeField] private Button backFromAttackButton;
    [SerializeField] private Button leftArrowButton;
    [SerializeField] private Button rightArrowButton;
    [SerializeField] private TextMeshProUGUI pageIndicatorText;
    [SerializeField] private Button backFromItemButton;
    
    [Header("Dialog Box")]
    [SerializeField] private GameObject dialogPanel;
    [SerializeField] private TextMeshProUGUI dialogText;
    [SerializeField] private float textSpeed = 0.05f;

    /// <summary>
    /// Taken from the same GameObject in Awake. Button listeners and the attack and item callbacks
    /// forward the player's choices to it.
    /// </summary>
    private BattleSystem battleSystem;
    /// <summary>
    /// Handle of the typing coroutine. It is null when nothing is typing, because TypeText clears
    /// it when it finishes and HideDialog clears it when stopping.
    /// </summary>
    private Coroutine currentTextCoroutine;
    /// <summary>
    /// Filled by SetupAttackButtons with one entry for each non-null equipped attack whose prefab
    /// instance carries AttackButtonUI. currentAttackIndex points into this list.
    /// </summary>
    private List<AttackButtonUI> attackButtons = new List<AttackButtonUI>();
    /// <summary>
    /// Index of the one visible attack button. PreviousAttack and NextAttack keep it within
    /// 0..Count-1 by wrapping around.
    /// </summary>
    private int currentAttackIndex = 0;

    /// <summary>
    /// The four action buttons are wired unconditionally, so they must be assigned in the
    /// inspector. The back and arrow buttons are optional and only wired when present. The item
    /// back button starts hidden and only ShowItemMenu reveals it.
    /// </summary>
    private void Awake()
    {
        instance = this;
        battleSystem = GetComponent<BattleSystem>();

        // Setup battle menu buttons
        attackButton.onClick.AddListener(() => ShowAttackMenu());
        defendButton.onClick.AddListener(() => battleSystem.PlayerDefend());
        itemButton.onClick.AddListener(() => ShowItemMenu());
        fleeButton.onClick.AddListener(() => battleSystem.PlayerFlee());
        
        if (backFromAttackButton != null)
        {
            backFromAttackButton.onClick.AddListener(() => ShowActionMenu());
        }
        if (leftArrowButton != null)
        {
            leftArrowButton.onClick.AddListener(() => PreviousAttack());
        }
        if (rightArrowButton != null)
        {
            rightArrowButton.onClick.AddListener(() => NextAttack());
        }
        if (backFromItemButton != null)
        {
            backFromItemButton.onClick.AddListener(() => OnItemMenuBack());
            backFromItemButton.gameObject.SetActive(false);
        }

        // DISABLE STAT INTERACTION
        enemyHealthBar.interactable = false;
        // The sliders only display values, so dragging is turned off to keep the player from
        // changing them.
        playerHealthBar.interactable = false;
        playerStaminaBar.interactable = false;

        // Set STA bar color to blue
        SetStaminaBarColor(new Color(0f, 0.5f, 1f)); // Blue color
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Reaches the fill image through the default Slider hierarchy "Fill Area" then "Fill". If any
    /// piece is missing or renamed, the color is left unchanged without an error.
    /// </summary>
    private void SetStaminaBarColor(Color color)
    {
        if (playerStaminaBar != null)
        {
            Transform fill = playerStaminaBar.transform.Find("Fill Area");
            if (fill != null)
            {
                Transform fillImage = fill.Find("Fill");
                if (fillImage != null)
                {
                    Image img = fillImage.GetComponent<Image>();
                    if (img != null)
                    {
                        img.color = color;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Closes the inventory, hides the back button and hands the turn back to BattleSystem. It does
    /// not re-enable the action buttons that ShowItemMenu disabled.
    /// </summary>
    private void OnItemMenuBack()
    {
        // Close inventory if open
        if (InventoryUI.Instance != null && InventoryUI.Instance.IsOpen)
        {
            InventoryUI.Instance.CloseInventory();
        }
        
        // Hide back button
        if (backFromItemButton != null)
        {
            backFromItemButton.gameObject.SetActive(false);
        }
        
        // Return to player turn
        battleSystem.ReturnToPlayerTurn();
    }

    /// <summary>
    /// Each slider gets its maxValue before its value, so the value is not clamped against the old
    /// maximum. For example, an enemy at 30 of 50 gets maxValue 50, value 30 and text "30/50". The
    /// player block and the attack buttons are skipped when Player.Instance is null. The intro
    /// message is typed in either case.
    /// </summary>
    public void Initialize(Enemy enemy)
    {
        // Enemy UI
        enemyNameText.text = enemy.GetName();
        enemyHealthBar.maxValue = enemy.GetMaxHealth();
        enemyHealthBar.value = enemy.GetCurrentHealth();
        UpdateEnemyHealthText(enemy.GetCurrentHealth(), enemy.GetMaxHealth());

        if (enemySprite != null)
        {
            // The null-conditional turns a missing stats manager into null, which falls through to
            // hiding the portrait.
            CharacterStats enemyStats = enemy.GetStatsManager()?.GetBaseStats();
            if (enemyStats != null && enemyStats.characterPortrait != null)
            {
                enemySprite.sprite = enemyStats.characterPortrait;
                enemySprite.enabled = true;
                Debug.Log($"Enemy sprite set: {enemyStats.characterName}");
            }
            else
            {
                enemySprite.enabled = false;
                Debug.LogWarning("Enemy portrait not found!");
            }
        }
        
        // Player UI
        if (Player.Instance != null)
        {
            CombatStatsComponent playerStats = Player.Instance.GetCombatStats();
            HealthComponent playerHealth = Player.Instance.GetHealthComponent();
            StaminaComponent playerStamina = Player.Instance.GetStaminaComponent();
            
            playerNameText.text = playerStats.GetName();
            playerHealthBar.maxValue = playerHealth.GetMaxHealth();
            playerHealthBar.value = playerHealth.GetCurrentHealth();
            UpdatePlayerHealthText(playerHealth.GetCurrentHealth(), playerHealth.GetMaxHealth());
            
            playerStaminaBar.maxValue = playerStamina.GetMaxStamina();
            playerStaminaBar.value = playerStamina.GetCurrentStamina();
            // Formats the text like UpdatePlayerStaminaText but skips its button refresh, because
            // the attack buttons are created only afterwards.
            playerSTAText.text = $"{playerStamina.GetCurrentStamina()}/{playerStamina.GetMaxStamina()}";
            
            if (playerSprite != null)
            {
                CharacterStats playerBaseStats = Player.Instance.GetStatsManager()?.GetBaseStats();
                if (playerBaseStats != null && playerBaseStats.characterPortrait != null)
                {
                    playerSprite.sprite = playerBaseStats.characterPortrait;
                    playerSprite.enabled = true;
                    Debug.Log($"Player sprite set: {playerBaseStats.characterName}");
                }
                else
                {
                    playerSprite.enabled = false;
                    Debug.LogWarning("Player portrait not found!");
                }
            }
            
            // Setup attack buttons
            SetupAttackButtons();
        }
        
        ShowDialog($"A wild {enemy.GetName()} appeared!");
    }

    /// <summary>
    /// Creates one prefab instance under the container for each non-null equipped attack. Each
    /// tracked button is given the current stamina, the player's attack stat and OnAttackSelected
    /// as its click callback. Tracked buttons are deactivated so that UpdateAttackDisplay can show
    /// just index 0.
    /// </summary>
    private void SetupAttackButtons()
    {
        PlayerAttackManager attackManager = Player.Instance.GetAttackManager();
        StaminaComponent playerStamina = Player.Instance.GetStaminaComponent();
        CombatStatsComponent playerStats = Player.Instance.GetCombatStats();
        
        // Returning here leaves attackButtons as it was. With an empty list the carousel shows
        // nothing and the arrows do nothing.
        if (attackManager == null || attackButtonPrefab == null || attackDisplayContainer == null)
        {
            return;
        }

        List<AttackData> attacks = attackManager.GetEquippedAttacks();
        int currentSTA = playerStamina.GetCurrentStamina();
        int playerATK = playerStats.GetAttack();

        foreach (AttackData attack in attacks)
        {
            if (attack == null) continue;
            
            GameObject buttonObj = Instantiate(attackButtonPrefab, attackDisplayContainer);
            AttackButtonUI buttonUI = buttonObj.GetComponent<AttackButtonUI>();
            
            if (buttonUI != null)
            {
                buttonUI.Initialize();
                buttonUI.Setup(attack, currentSTA, playerATK, OnAttackSelected);
                attackButtons.Add(buttonUI);
                
                // Hide all by default
                buttonObj.SetActive(false);
            }
        }
        
        // Show first attack
        currentAttackIndex = 0;
        UpdateAttackDisplay();
    }

    /// <summary>
    /// Wraps backwards: with 3 attacks, index 0 becomes 2.
    /// </summary>
    private void PreviousAttack()
    {
        if (attackButtons.Count == 0) return;
        
        currentAttackIndex--;
        if (currentAttackIndex < 0)
        {
            currentAttackIndex = attackButtons.Count - 1;
        }
        
        UpdateAttackDisplay();
    }

    /// <summary>
    /// Wraps forwards: with 3 attacks, index 2 becomes 0.
    /// </summary>
    private void NextAttack()
    {
        if (attackButtons.Count == 0) return;
        
        currentAttackIndex++;
        if (currentAttackIndex >= attackButtons.Count)
        {
            currentAttackIndex = 0;
        }
        
        UpdateAttackDisplay();
    }

    /// <summary>
    /// Hides every button and then shows the one at the index, so exactly one is visible. The page
    /// text is 1-based, so index 1 of 4 reads "2/4". The arrows are disabled when only one attack
    /// exists, since paging would land on the same button.
    /// </summary>
    private void UpdateAttackDisplay()
    {
        if (attackButtons.Count == 0) return;
        
        // Hide all buttons
        foreach (AttackButtonUI button in attackButtons)
        {
            if (button != null)
            {
                button.gameObject.SetActive(false);
            }
        }
        
        // Show current button
        if (currentAttackIndex >= 0 && currentAttackIndex < attackButtons.Count)
        {
            attackButtons[currentAttackIndex].gameObject.SetActive(true);
        }
        
        // Update page indicator
        if (pageIndicatorText != null)
        {
            pageIndicatorText.text = $"{currentAttackIndex + 1}/{attackButtons.Count}";
        }
        
        // Update arrow button states
        if (leftArrowButton != null)
        {
            leftArrowButton.interactable = attackButtons.Count > 1;
        }
        
        if (rightArrowButton != null)
        {
            rightArrowButton.interactable = attackButtons.Count > 1;
        }
    }

    /// <summary>
    /// Passed to every AttackButtonUI in Setup, so a click on any card sends its AttackData to
    /// BattleSystem.
    /// </summary>
    private void OnAttackSelected(AttackData attack)
    {
        battleSystem.PlayerAttack(attack);
    }

    /// <summary>
    /// Reads the player's live stamina and pushes it to every tracked button. Callers include
    /// ShowAttackMenu and every stamina text update.
    /// </summary>
    public void RefreshAttackButtons()
    {
        if (Player.Instance == null) return;
        
        int currentSTA = Player.Instance.GetStaminaComponent().GetCurrentStamina();
        
        foreach (AttackButtonUI button in attackButtons)
        {
            button.UpdateStaminaState(currentSTA);
        }
    }

    /// <summary>
    /// The text jumps to the new value at once while the bar glides toward it. max only feeds the
    /// text; the slider's maxValue stays as Initialize set it.
    /// </summary>
    public void UpdateEnemyHealth(int current, int max)
    {
        StartCoroutine(AnimateHealthBar(enemyHealthBar, current));
        UpdateEnemyHealthText(current, max);
    }

    public void UpdatePlayerHealth(int current, int max)
    {
        StartCoroutine(AnimateHealthBar(playerHealthBar, current));
        UpdatePlayerHealthText(current, max);
    }

    private void UpdateEnemyHealthText(int current, int max)
    {
        enemyHealthText.text = $"{current}/{max}";
    }

    private void UpdatePlayerHealthText(int current, int max)
    {
        playerHealthText.text = $"{current}/{max}";
    }

    public void UpdatePlayerStaminaBar(int current, int max)
    {
        StartCoroutine(AnimatePlayerStaminaBar(playerStaminaBar, current));
        UpdatePlayerStaminaText(current, max);
    }

    /// <summary>
    /// Also refreshes the attack buttons. Because it is public, callers that only change the text
    /// still keep the buttons in step with stamina.
    /// </summary>
    public void UpdatePlayerStaminaText(int current, int max)
    {
        playerSTAText.text = $"{current}/{max}";
        RefreshAttackButtons();
    }

    /// <summary>
    /// Lerps from the bar's value at start toward the target. On the last frame elapsed/duration
    /// can pass 1, which Mathf.Lerp clamps, and the final assignment lands exactly on the target.
    /// For example, going from 80 to 50, the bar shows 65 after 0.25 s.
    /// </summary>
    private IEnumerator AnimateHealthBar(Slider healthBar, int targetValue)
    {
        float currentValue = healthBar.value;
        float elapsed = 0f;
        float duration = 0.5f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            healthBar.value = Mathf.Lerp(currentValue, targetValue, elapsed / duration);
            yield return null;
        }

        healthBar.value = targetValue;
    }

    /// <summary>
    /// Same half-second lerp as AnimateHealthBar, applied to the stamina slider.
    /// </summary>
    private IEnumerator AnimatePlayerStaminaBar(Slider staminaBar, int targetValue)
    {
        float currentValue = staminaBar.value;
        float elapsed = 0f;
        float duration = 0.5f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            staminaBar.value = Mathf.Lerp(currentValue, targetValue, elapsed / duration);
            yield return null;
        }

        staminaBar.value = targetValue;
    }

    /// <summary>
    /// Also hides the dialog, which stops any message still typing.
    /// </summary>
    public void ShowActionMenu()
    {
        actionMenuPanel.SetActive(true);
        attackMenuPanel.SetActive(false);
        
        // Close inventory when returning to action menu
        if (InventoryUI.Instance != null && InventoryUI.Instance.IsOpen)
        {
            InventoryUI.Instance.CloseInventory();
        }
        
        HideDialog();
    }

    /// <summary>
    /// Each opening resets the carousel to the first attack.
    /// </summary>
    public void ShowAttackMenu()
    {
        actionMenuPanel.SetActive(false);
        attackMenuPanel.SetActive(true);
        
        // Reset to first attack
        currentAttackIndex = 0;
        UpdateAttackDisplay();
        
        RefreshAttackButtons();
    }

    /// <summary>
    /// Leaves the dialog and the item back button as they are; only the two menu panels and the
    /// inventory are closed.
    /// </summary>
    public void HideAllMenus()
    {
        actionMenuPanel.SetActive(false);
        attackMenuPanel.SetActive(false);
        
        // Close inventory if open
        if (InventoryUI.Instance != null && InventoryUI.Instance.IsOpen)
        {
            InventoryUI.Instance.CloseInventory();
        }
    }

    // Coroutine version for waiting
    public IEnumerator ShowDialogCoroutine(string message)
    {
        // Stops a message still typing and tracks this one, as ShowDialog does.
        if (currentTextCoroutine != null)
            StopCoroutine(currentTextCoroutine);

        // Yielding the Coroutine handle makes the caller wait until typing finishes.
        dialogPanel.SetActive(true);
        currentTextCoroutine = StartCoroutine(TypeText(message));
        yield return currentTextCoroutine;
    }

    // Void version for fire-and-forget
    public void ShowDialog(string message)
    {
        // Stopping an earlier message leaves its partial text on screen until the new TypeText
        // clears it on its first step.
        if (currentTextCoroutine != null)
            StopCoroutine(currentTextCoroutine);
        
        dialogPanel.SetActive(true);
        currentTextCoroutine = StartCoroutine(TypeText(message));
    }

    /// <summary>
    /// Nulls the handle after stopping, so later calls do not try to stop a finished routine.
    /// </summary>
    public void HideDialog()
    {
        if (currentTextCoroutine != null)
        {
            StopCoroutine(currentTextCoroutine);
            currentTextCoroutine = null;
        }
        dialogPanel.SetActive(false);
    }

    /// <summary>
    /// Clears the text and then appends one character every textSpeed seconds. With the default
    /// 0.05, "Hi" takes two waits, 0.1 s in total. The handle is cleared at the end so callers can
    /// see that typing is done.
    /// </summary>
    private IEnumerator TypeText(string message)
    {
        dialogText.text = "";
        foreach (char c in message)
        {
            dialogText.text += c;
            yield return new WaitForSeconds(textSpeed);
        }
        currentTextCoroutine = null;
    }

    /// <summary>
    /// Only the four action buttons are toggled; the carousel, the arrows and the back buttons are
    /// untouched.
    /// </summary>
    public void SetButtonsInteractable(bool interactable)
    {
        attackButton.interactable = interactable;
        defendButton.interactable = interactable;
        itemButton.interactable = interactable;
        fleeButton.interactable = interactable;
    }
    
    /// <summary>
    /// Hides the menus, locks the action buttons, shows the back button and opens the inventory
    /// with OnItemSelected as its callback. Without an InventoryUI it logs an error and falls back
    /// to the action menu.
    /// </summary>
    public void ShowItemMenu()
    {
        if (InventoryUI.Instance != null)
        {
            // Hide battle menus
            HideAllMenus();
            
            // Disable battle buttons
            SetButtonsInteractable(false);
            
            // Show back button
            if (backFromItemButton != null)
            {
                backFromItemButton.gameObject.SetActive(true);
            }
            
            // Open inventory in combat mode
            InventoryUI.Instance.OpenInCombatMode(OnItemSelected);
        }
        else
        {
            Debug.LogError("InventoryUI not found!");
            ShowActionMenu();
        }
    }
    
    /// <summary>
    /// Hands the item to BattleSystem and hides the back button. The action buttons stay disabled
    /// here, so re-enabling them is left to whatever runs next.
    /// </summary>
    private void OnItemSelected(ItemData item)
    {
        // Use the item in battle
        battleSystem.PlayerUseItem(item);
        
        // Hide back button
        if (backFromItemButton != null)
        {
            backFromItemButton.gameObject.SetActive(false);
        }
    }
}
