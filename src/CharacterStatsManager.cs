/*
 * Finds the health, combat, stamina and experience components on the same object in Awake and
 * initializes each from one shared asset. It then exposes them as properties. A missing component
 * is skipped, and its property returns null.
 */
using UnityEngine;

public class CharacterStatsManager : MonoBehaviour
{
    [SerializeField] private CharacterStats baseStats;

    private HealthComponent healthComponent;
    private CombatStatsComponent combatStats;
    private StaminaComponent staminaComponent;
    private ExperienceComponent expComponent;

    private void Awake()
    {
        healthComponent = GetComponent<HealthComponent>();
        combatStats = GetComponent<CombatStatsComponent>();
        staminaComponent = GetComponent<StaminaComponent>();
        expComponent = GetComponent<ExperienceComponent>();

        // Values exist only after this Awake, so other scripts should read them in Start or later,
        // as Enemy does.
        healthComponent?.Initialize(baseStats);
        combatStats?.Initialize(baseStats);
        staminaComponent?.Initialize(baseStats);
        expComponent?.Initialize(baseStats);
    }

    public CharacterStats GetBaseStats() => baseStats;

    // Provide access to the different components
    public HealthComponent Health => healthComponent;
    public CombatStatsComponent Combat => combatStats;
    public StaminaComponent Stamina => staminaComponent;
    public ExperienceComponent Experience => expComponent;
}
