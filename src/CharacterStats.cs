/*
 * Starting values for one character, made as an asset in the editor and read at startup by
 * Character and the stat components. Some groups apply only to players or only to enemies.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterStats", menuName = "CharacterStats")]
public class CharacterStats : ScriptableObject
{
    [Header("Base Stats")]
    public string characterName = "Hero";
    public Sprite characterPortrait;
    public int level = 1;

    [Header("Health")]
    public int maxHealth = 100;

    [Header("Combat Stats")]
    public int attack = 10;
    public int defense = 5;
    public int movementSpeed = 10;
    public float dodgeRate = 0.1f; // 10% dodge
    public int stamina = 5;
    public int staminaDefendRegenAmount = 2;

    [Header("Attacks")]
    public AttackData[] attacks;

    [Header("Experience (Player Only)")]
    public int expToNextLevel = 100;
    /// <summary>
    /// The cost at level L is expToNextLevel times this to the power L minus 1.
    /// </summary>
    public float expMultiplier = 1.5f; // EXP required grows each level

    [Header("Rewards (Enemy Only)")]
    public int expReward = 50;
    public int goldReward = 10;

    [Header("AI Behavior (Enemy Only)")]
    public EnemyAIType aiType;
}
