public enum UpgradeTier
{
    /// <summary>
    /// Tiers take implicit values 0 to 2, so Common is the default.
    /// </summary>
    Common,
    Uncommon,
    Rare
}
