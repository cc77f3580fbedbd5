public enum BattleState
{
    /// <summary>
    /// First member, so it is the default value of any uninitialized BattleState.
    /// </summary>
    Start,
    PlayerTurn,
    EnemyTurn,
    Busy,
    Victory,
    Defeat,
    Fled
}
