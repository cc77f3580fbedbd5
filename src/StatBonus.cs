/*
 * Lists the stats a bonus can target; the Inspector limits each bonus percent to 0 to 1.
 */
using UnityEngine;

public enum StatType
{
    Attack,
    Defense,
    DodgeRate,
    MaxHealth,
    Stamina
}

[System.Serializable]
public struct StatBonus
{
    public StatType stat;
    [Range(0f, 1f)] public float percent;
}
