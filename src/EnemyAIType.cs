public enum EnemyAIType
{
    /// <summary>
    /// Random is value 0, so it is the default for an unset EnemyAIType.
    /// </summary>
    Random,
    Aggressive,
    Defensive,
    Smart
}
