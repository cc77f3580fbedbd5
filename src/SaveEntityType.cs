public enum SaveEntityType
{
    /// <summary>
    /// Implicit values run 0 to 3 in this order, so Door is the default.
    /// </summary>
    Door,
    Item,
    Enemy,
    BossStairs
}
