/*
 * Binds one attack-choice button to an AttackData. The button and its three text labels come from
 * serialized references, or else from the Button on this object and direct children with fixed
 * names. Setup then writes the attack's name, stamina cost and damage factors, and wires the click
 * to a callback supplied by the caller. The button is clickable only while the given stamina
 * covers the cost, and UpdateStaminaState repeats that check for new stamina values. Initialize is
 * guarded, so Awake and Setup can both call it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System;

public class AttackButtonUI : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private Button button;
    [SerializeField] private TextMeshProUGUI attackNameText;
    [SerializeField] private TextMeshProUGUI staminaCostText;
    [SerializeField] private TextMeshProUGUI damageText;

    [Header("Colors")]
    [SerializeField] private Color normalColor = new Color(0.2f, 0.3f, 0.8f);
    [SerializeField] private Color notEnoughStaminaColor = new Color(0.5f, 0.5f, 0.5f);
    
    /// <summary>
    /// Set only by a Setup call that gets past its null check. The click lambda reads these fields
    /// when the click happens, not when the listener is added.
    /// </summary>
    private AttackData attackData;
    private Action<AttackData> onAttackSelected;
    /// <summary>
    /// Makes Initialize run its lookups and error logs once, whether Awake or Setup reaches it
    /// first.
    /// </summary>
    private bool isInitialized = false;
    
    public void Initialize()
    {
        if (isInitialized) return;
        
        Debug.Log($"Initialize called on {gameObject.name}");

        // A serialized reference is kept when present. Otherwise Find with a plain name searches
        // only direct children, and ?. yields null when no child has that name.
        if (button == null) button = GetComponent<Button>();
        if (attackNameText == null) attackNameText = transform.Find("AttackNameText")?.GetComponent<TextMeshProUGUI>();
        if (staminaCostText == null) staminaCostText = transform.Find("StaminaCostText")?.GetComponent<TextMeshProUGUI>();
        if (damageText == null) damageText = transform.Find("DamageText")?.GetComponent<TextMeshProUGUI>();
        
        // Missing parts are only logged here. Setup checks each one for null again and skips it.
        if (button == null) Debug.LogError($"Button not found on {gameObject.name}");
        if (attackNameText == null) Debug.LogError($"AttackNameText not found on {gameObject.name}. Children: {GetChildNames()}");
        if (staminaCostText == null) Debug.LogError($"StaminaCostText not found on {gameObject.name}");
        if (damageText == null) Debug.LogError($"DamageText not found on {gameObject.name}");
        
        // Set even when some lookups failed, so later calls do not retry them.
        isInitialized = true;
    }
    
    private void Awake()
    {
        Initialize();
    }
    
    public void Setup(AttackData attack, int currentStamina, int playerAttackStrength, Action<AttackData> callback)
    {
        if (!isInitialized)
        {
            Debug.LogWarning("Setup called before Initialize! Calling Initialize now...");
            Initialize();
        }
        
        Debug.Log($"=== Setup called for {attack?.attackName} ===");
        
        // A null attack returns before anything is assigned, so the previous attack, callback and
        // labels stay in place.
        if (attack == null)
        {
            Debug.LogError("Attack is null in Setup!");
            return;
        }
        
        attackData = attack;
        onAttackSelected = callback;
        
        if (attackNameText != null)
        {
            attackNameText.text = attack.attackName;
            Debug.Log($"Set attack name to: {attack.attackName}");
        }
        else
        {
            Debug.LogError("attackNameText is NULL in Setup!");
        }
        
        if (staminaCostText != null)
        {
            staminaCostText.text = $"STA Cost: {attack.staminaCost}";
        }
        else
        {
            Debug.LogError("staminaCostText is NULL in Setup!");
        }
        
        if (damageText != null)
        {
            // Shows the two factors, not their product. Strength 12 with multiplier 1.5 displays
            // "Damage 12x1.5", since F1 keeps one decimal.
            damageText.text = $"Damage {playerAttackStrength}x{attack.damageMultiplier:F1}";
        }
        else
        {
            Debug.LogError("damageText is NULL in Setup!");
        }
        
        // Equal values count as enough: 10 stamina against a cost of 10 leaves the button
        // clickable.
        bool hasEnoughStamina = currentStamina >= attack.staminaCost;
        
        if (button != null)
        {
            button.interactable = hasEnoughStamina;
            
            // lambda
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {
                Debug.Log($"Button clicked for {attackData.attackName}");
                onAttackSelected?.Invoke(attackData); 
            });
        }
        else
        {
            Debug.LogError("button is NULL in Setup!");
        }
    }
    
    /// <summary>
    /// Changes only interactability. Labels and callback stay as Setup left them, and nothing
    /// happens before Setup has stored an attack.
    /// </summary>
    public void UpdateStaminaState(int currentStamina)
    {
        if (attackData == null || button == null) return;
        
        bool hasEnoughStamina = currentStamina >= attackData.staminaCost;

        button.interactable = hasEnoughStamina;
    }
    
    /// <summary>
    /// Feeds only the error message. It leaves a trailing ", " after the last name and returns an
    /// empty string when there are no children.
    /// </summary>
    private string GetChildNames()
    {
        string names = "";
        for (int i = 0; i < transform.childCount; i++)
        {
            names += transform.GetChild(i).name + ", ";
        }
        return names;
    }
}
