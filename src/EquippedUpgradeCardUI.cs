/*
 * Fills an upgrade card with its name and tier colour, skipping whichever of the two references is
 * unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EquippedUpgradeCardUI : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private TextMeshProUGUI nameText;

    public void Setup(string upgradeName, Color tierColor)
    {
        if (nameText != null)
        {
            nameText.text = upgradeName;
        }

        if (background != null)
        {
            background.color = tierColor;
        }
    }
}
