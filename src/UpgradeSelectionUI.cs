/*
 * Runs a one-shot upgrade pick. Show stores the choices, the equipped list and the slot count,
 * then rebuilds the buttons and slot cards. Each click handler writes an UpgradeChoiceResult and
 * sets decisionMade, so callers poll HasDecision and then read GetResult. When every slot is full,
 * a choice click parks the upgrade and a later slot click turns it into a Replace.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeSelectionUI : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private RectTransform choicesContainer;
    [SerializeField] private RectTransform slotsContainer;

    [Header("Prefabs")]
    [SerializeField] private Button choiceButtonPrefab;
    [SerializeField] private EquippedUpgradeCardUI equippedCardPrefab;

    [Header("Buttons / Text")]
    [SerializeField] private Button skipButton;
    [SerializeField] private TextMeshProUGUI hintText;

    [Header("Tier Colors")]
    [SerializeField] private Color commonColor = new Color32(43, 43, 43, 255);
    [SerializeField] private Color uncommonColor = new Color32(45, 125, 255, 255);
    [SerializeField] private Color rareColor = new Color32(155, 77, 255, 255);

    // state
    private bool decisionMade = false;
    private UpgradeChoiceResult result;

    private List<RuntimeUpgrade> currentChoices;
    private IReadOnlyList<RuntimeUpgrade> currentEquipped;
    private int maxSlots;

    private RuntimeUpgrade pendingChosen = null; // if player chose upgrade but needs to pick slot

    // ---------------- PUBLIC API ----------------

    public void Show(List<RuntimeUpgrade> choices, IReadOnlyList<RuntimeUpgrade> equipped, int maxSlots)
    {
        gameObject.SetActive(true);

        currentChoices = choices;
        currentEquipped = equipped;
        this.maxSlots = maxSlots;

        // Clears the last decision so a caller polling HasDecision after reopening doesn't see the
        // old one.
        decisionMade = false;
        result = default;
        pendingChosen = null;

        BuildChoicesUI();
        BuildSlotsCardsUI();

        // Skip button
        if (skipButton != null)
        {
            // Removing the old listeners first keeps repeated Show calls from stacking ChooseSkip
            // on the same button.
            skipButton.onClick.RemoveAllListeners();
            skipButton.onClick.AddListener(ChooseSkip);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    // returns true when this screen has produced a decision
    public bool HasDecision() => decisionMade;

    // returns the decision (only valid after HasDecision() == true)
    public UpgradeChoiceResult GetResult() => result;

    // ---------------- UI BUILDERS ----------------

    private void BuildChoicesUI()
    {
        if (choicesContainer == null || choiceButtonPrefab == null) return;

        // Buttons left from a previous Show are destroyed so the container holds only the current
        // choices.
        ClearChildren(choicesContainer);

        for (int i = 0; i < currentChoices.Count; i++)
        {
            var up = currentChoices[i];

            var btn = Instantiate(choiceButtonPrefab, choicesContainer);
            SetButtonLabel(btn, FormatUpgrade(up));

            // optional: tint button based on tier
            var img = btn.GetComponent<Image>();
            if (img != null) img.color = GetTierColor(up.tier);

            // capture upgrade per iteration
            btn.onClick.RemoveAllListeners();
            // up is declared inside the loop body, so each lambda captures its own upgrade.
            btn.onClick.AddListener(() => OnChoiceClicked(up));
        }
    }

    private void BuildSlotsCardsUI()
    {
        if (slotsContainer == null || equippedCardPrefab == null) return;

        ClearChildren(slotsContainer);

        // One card is made per slot up to maxSlots, even when fewer are equipped. For example, 2
        // equipped with maxSlots 3 gives a third card labelled Slot 3: (empty).
        for (int slot = 0; slot < maxSlots; slot++)
        {
            var card = Instantiate(equippedCardPrefab, slotsContainer);

            RuntimeUpgrade up = (currentEquipped != null && slot < currentEquipped.Count) ? currentEquipped[slot] : null;

            if (up == null)
            {
                // empty slot card: you can mark it "Empty"
                card.Setup($"Slot {slot + 1}: (empty)", commonColor);
            }
            else
            {
                card.Setup(FormatUpgrade(up), GetTierColor(up.tier));
            }

            // make card clickable if it has a Button on it
            var btn = card.GetComponent<Button>();
            if (btn != null)
            {
                // A for loop's counter is a single variable shared by every iteration. Capturing
                // slot directly would make every listener read maxSlots once the loop ends.
                int capturedSlot = slot; // IMPORTANT capture
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => OnSlotClicked(capturedSlot));
            }
        }
    }

    private void ClearChildren(RectTransform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
            Destroy(parent.GetChild(i).gameObject);
    }

    private void SetButtonLabel(Button btn, string text)
    {
        if (btn == null) return;

        // Simplest: find a TMP text in children
        var tmp = btn.GetComponentInChildren<TextMeshProUGUI>();
        if (tmp != null) tmp.text = text;
    }

    // ---------------- CLICK HANDLERS ----------------

    private void OnChoiceClicked(RuntimeUpgrade chosen)
    {
        if (chosen == null) return;

        // If still room in slots, take it immediately
        bool hasEmptySlot = currentEquipped == null || currentEquipped.Count < maxSlots;

        if (hasEmptySlot)
        {
            result = new UpgradeChoiceResult
            {
                action = UpgradeChoiceAction.Take,
                chosen = chosen,
                slotIndex = -1
            };
            decisionMade = true;
            return;
        }

        // Otherwise player must pick a slot to replace
        pendingChosen = chosen;
        SetHint("All slots are full. Click a slot to replace.");
    }

    private void OnSlotClicked(int slotIndex)
    {
        bool full = currentEquipped != null && currentEquipped.Count >= maxSlots;
        // Slot clicks only matter when every slot is full. Otherwise they are ignored, because
        // taking happens straight from the choice click.
        if (!full) return;

        if (pendingChosen == null)
        {
            SetHint("First choose an upgrade, then choose a slot to replace.");
            return;
        }

        // slotIndex is the clicked card's position, which is the same index into the equipped list
        // that the card was built from.
        result = new UpgradeChoiceResult
        {
            action = UpgradeChoiceAction.Replace,
            chosen = pendingChosen,
            slotIndex = slotIndex
        };
        decisionMade = true;
    }

    private void ChooseSkip()
    {
        // Skip can be chosen at any time, even while an upgrade is pending, and it carries no
        // upgrade.
        result = new UpgradeChoiceResult
        {
            action = UpgradeChoiceAction.Skip,
            chosen = null,
            slotIndex = -1
        };
        decisionMade = true;
    }

    private void SetHint(string msg)
    {
        if (hintText != null) hintText.text = msg;
    }

    // ---------------- FORMAT / COLOR ----------------

    private string FormatUpgrade(RuntimeUpgrade up)
    {
        if (up == null) return "(null)";

        string bonuses = "";
        if (up.bonuses != null)
        {
            // Percent is stored as a fraction and shown rounded to a whole percent, so 0.15
            // becomes +15%. Bonuses are comma-separated after the tier name, and a null array
            // leaves only the tier and a colon.
            for (int i = 0; i < up.bonuses.Length; i++)
            {
                if (i > 0) bonuses += ", ";
                bonuses += $"{up.bonuses[i].stat}+{Mathf.RoundToInt(up.bonuses[i].percent * 100f)}%";
            }
        }

        return $"{up.tier}: {bonuses}";
    }

    private Color GetTierColor(UpgradeTier tier)
    {
        switch (tier)
        {
            case UpgradeTier.Common: return commonColor;
            case UpgradeTier.Uncommon: return uncommonColor;
            case UpgradeTier.Rare: return rareColor;
            // Any tier outside the three listed falls back to the common color.
            default: return commonColor;
        }
    }
}
