/*
 * Stores an upgrade decision as an action, a slot index and the chosen RuntimeUpgrade together.
 */
using UnityEngine;

public enum UpgradeChoiceAction
{
    Skip,
    Take,
    Replace
}

[System.Serializable]
public struct UpgradeChoiceResult
{
    public UpgradeChoiceAction action;   // Skip / Take / Replace
    public int slotIndex;
    public RuntimeUpgrade chosen;
}
