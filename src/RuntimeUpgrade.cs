/// <summary>
/// An upgrade rolled during play: its tier, stat bonuses and name. Each one gets a unique id, which
/// loading a save overwrites with the saved id.
/// </summary>
[System.Serializable]
public class RuntimeUpgrade
{
    public string id;
    public string displayName;
    public UpgradeTier tier;
    public StatBonus[] bonuses;

    public RuntimeUpgrade(UpgradeTier tier, StatBonus[] bonuses, string displayName)
    {
        id = System.Guid.NewGuid().ToString();
        this.tier = tier;
        this.bonuses = bonuses;
        this.displayName = displayName;
    }
}
