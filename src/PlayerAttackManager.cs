/*
 * Holds the player's equipped attacks up to a slot limit and raises OnAttacksChanged after each
 * change. Initialize copies non-null attacks from the stats in order until the slots fill.
 * Learning appends an attack only when space remains and it is not already equipped. Replacing and
 * forgetting work by slot index.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PlayerAttackManager : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private int maxAttackSlots = 4;//fixed amount
    
    private CharacterStats playerStats;
    private List<AttackData> equippedAttacks = new List<AttackData>();
    
    public event Action OnAttacksChanged;

    public void Initialize(CharacterStats stats)
    {
        playerStats = stats;
        
        // The list is not cleared first, so a second call adds to what is already equipped, still
        // capped by the limit. Duplicates in the stats array are not filtered here.
        if (stats.attacks != null && stats.attacks.Length > 0)
        {
            foreach (var attack in stats.attacks)
            {
                // With 4 slots and 6 attacks in the stats, the first 4 non-null attacks are kept
                // and the rest are dropped.
                if (attack != null && equippedAttacks.Count < maxAttackSlots)
                {
                    equippedAttacks.Add(attack);
                }
            }
        }
        OnAttacksChanged?.Invoke();
    }

    public bool CanLearnAttack()
    {
        return equippedAttacks.Count < maxAttackSlots;
    }
    
    public bool TryLearnAttack(AttackData newAttack)
    {
        if (!CanLearnAttack())
        {
            return false;
        }
        
        // Slot space is checked before duplicates, so a full list returns false even for an attack
        // already equipped.
        if (equippedAttacks.Contains(newAttack))
        {
            return false;
        }

        equippedAttacks.Add(newAttack);
        OnAttacksChanged?.Invoke();
        return true;
    }
    
    public bool ReplaceAttack(int slotIndex, AttackData newAttack)
    {
        if (slotIndex < 0 || slotIndex >= equippedAttacks.Count) 
        {
            return false;
        }
        
        // No duplicate check here, so the same attack can sit in two slots after a replace.
        equippedAttacks[slotIndex] = newAttack;
        OnAttacksChanged?.Invoke();
        return true;
    }
    
    public void ForgetAttack(int slotIndex)
    {
        if (slotIndex >= 0 && slotIndex < equippedAttacks.Count)
        {
            // Later attacks shift down one index, so slot numbers held elsewhere now point one
            // slot further on.
            equippedAttacks.RemoveAt(slotIndex);
            OnAttacksChanged?.Invoke();
        }
    }
    
    /// <summary>
    /// The caller gets a new list, so adding to or removing from it leaves the equipped slots
    /// unchanged.
    /// </summary>
    public List<AttackData> GetEquippedAttacks() => new List<AttackData>(equippedAttacks);
    public int GetAttackCount() => equippedAttacks.Count;
    public int GetMaxAttackSlots() => maxAttackSlots;
    
    public AttackData GetAttack(int index)
    {
        if (index >= 0 && index < equippedAttacks.Count)
        {
            return equippedAttacks[index];
        }
        return null;
    }
}
