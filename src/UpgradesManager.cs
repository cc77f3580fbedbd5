using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single instance kept across scenes. It holds the equipped upgrades and raises the player's
/// stats by their bonuses.
/// </summary>
public class UpgradesManager : MonoBehaviour
{
    public static UpgradesManager Instance { get; private set; }

    [SerializeField] private int maxSlots = 3;

    private readonly List<RuntimeUpgrade> equipped = new List<RuntimeUpgrade>();

    public IReadOnlyList<RuntimeUpgrade> Equipped => equipped;
    public int MaxSlots => maxSlots;

    void Awake()
    {
        // A copy brought in by a later scene destroys itself, so the first instance and its
        // upgrades stay.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public bool HasFreeSlot()
    {
        return equipped.Count < maxSlots;
    }

    /// <summary>
    /// Takes the next free slot. Returns false for a null upgrade or when every slot is used.
    /// </summary>
    public bool TryEquip(RuntimeUpgrade upgrade)
    {
        if (upgrade == null || !HasFreeSlot()) return false;

        equipped.Add(upgrade);
        return true;
    }

    /// <summary>
    /// Overwrites an equipped slot. An index outside the equipped list or a null upgrade is ignored.
    /// </summary>
    public void ReplaceAt(int index, RuntimeUpgrade upgrade)
    {
        if (upgrade == null) return;
        if (index < 0 || index >= equipped.Count) return;

        equipped[index] = upgrade;
    }

    public void ClearAll()
    {
        equipped.Clear();
    }

    /// <summary>
    /// Bonuses on the same stat add up before multiplying, so 0.25 and 0.10 on a base of 100 give
    /// 135, rounded to the nearest whole number.
    /// </summary>
    public int ApplyBonusInt(StatType stat, int baseValue)
    {
        return Mathf.RoundToInt(baseValue * (1f + GetTotalPercent(stat)));
    }

    public float ApplyBonusFloat(StatType stat, float baseValue)
    {
        return baseValue * (1f + GetTotalPercent(stat));
    }

    private float GetTotalPercent(StatType stat)
    {
        float total = 0f;

        foreach (RuntimeUpgrade upgrade in equipped)
        {
            if (upgrade == null || upgrade.bonuses == null) continue;

            foreach (StatBonus bonus in upgrade.bonuses)
            {
                if (bonus.stat == stat)
                    total += bonus.percent;
            }
        }

        return total;
    }
}
