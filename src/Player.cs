/*
 * Persistent player singleton that keeps gold and movement state and forwards stat queries and
 * level and death events to the CharacterStatsManager components on the same object. Awake keeps
 * the first instance across scene loads and destroys any later one. It then subscribes to level-up
 * and death, hands the attack manager the base stats and takes move speed from combat stats. A
 * level-up raises combat stats and the health and stamina levels, then refills both; death
 * disables movement. Most getters return 0, false or null when a component is absent.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player Instance {get; private set;}
    [Header("Components")]
    private CharacterStatsManager statsManager;
    private PlayerAttackManager attackManager;

    [Header("Player Specific")]
    [SerializeField] private int gold;
    [SerializeField] private float moveSpeed = 7f;
    [SerializeField] private GameInput gameInput;
    private bool canMove = true;
    private bool isWalking;

    private void Awake()
    {
        if(Instance == null) //singleton is so that player does not get destroyed when moving to a new scene
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // The duplicate leaves before fetching components, so its OnDestroy finds statsManager
            // null and unsubscribes nothing.
            Destroy(gameObject);
            return;
        }
        
        statsManager = GetComponent<CharacterStatsManager>();
        attackManager = GetComponent<PlayerAttackManager>();
        
        if (statsManager == null)
        {
            Debug.LogError("Player requires CharacterStatsManager component!");
            // Without the stats manager nothing below runs: no event subscriptions, no attack
            // setup, and moveSpeed keeps its serialized value.
            return;
        }
        
        if (statsManager.Experience != null)
        {
            // Each subscription here is removed in OnDestroy.
            statsManager.Experience.OnLevelUp += HandleLevelUp;
        }
        
        if (statsManager.Health != null)
        {
            statsManager.Health.OnDeath += HandleDeath;
        }

        if(attackManager != null)
        {
            // The attack list is seeded from the base stats' attack array, up to the manager's
            // slot limit.
            attackManager.Initialize(statsManager.GetBaseStats());
        }

        if(statsManager.Combat != null)
        {
            moveSpeed = statsManager.Combat.GetSpeed();//default 7
        }
    }

    private void Update()
    {
    }

    private void HandleMovement()
    {
        Vector2 inputVector = gameInput.GetMovementVectorNormalized();
        // Input y maps to world z, and world y stays 0, so movement stays on the ground plane.
        Vector3 moveDirection = new Vector3(inputVector.x, 0f, inputVector.y);

        // Scaled by frame time, so at speed 7 the player covers 7 units per second whatever the
        // frame rate.
        transform.position += moveDirection * moveSpeed * Time.deltaTime;

        isWalking = moveDirection != Vector3.zero;

        if(isWalking)
        {
            float rotateSpeed = 10f;
            // At 60 fps the factor is about 0.17, so facing turns roughly a sixth of the remaining
            // angle per frame.
            transform.forward = Vector3.Slerp(transform.forward, moveDirection, Time.deltaTime * rotateSpeed);
        }
    }

    private void HandleLevelUp(int newLevel)
    {
        // Levels are set before FullHeal and FullRestore because both refill to a maximum computed
        // from the level.
        statsManager.Combat?.LevelUpStats();
        statsManager.Health?.SetLevel(newLevel);
        statsManager.Stamina?.SetLevel(newLevel);

        statsManager.Health?.FullHeal();
        statsManager.Stamina?.FullRestore();
        
        if (statsManager.Combat != null)
        {
            moveSpeed = statsManager.Combat.GetSpeed();
        }
    }

    private void HandleDeath()
    {
        Debug.Log($"{statsManager.Combat.GetName()} has been defeated!");
        DisableMovement();
    }

    public void GainExp(int amount)
    {
        statsManager.Experience?.GainExp(amount);
    }

    public int GetAttack()
    {
        return statsManager.Combat?.GetAttack() ?? 0;
    }

    public int GetDefense()
    {
        return statsManager.Combat?.GetDefense() ?? 0;
    }

    public int GetCurrentHealth()
    {
        return statsManager.Health?.GetCurrentHealth() ?? 0;
    }

    public int GetMaxHealth()
    {
        return statsManager.Health?.GetMaxHealth() ?? 0;
    }

    public bool IsAlive()
    {
        return statsManager.Health?.IsAlive() ?? false;
    }

    public void AddGold(int amount)
    {
        gold += amount;
        Debug.Log($"Gold: {gold}");
    }

    public int GetGold()
    {
        return gold;
    }
    
    public bool SpendGold(int amount)
    {
        // An exact amount is allowed and leaves 0. With 30 gold, a cost of 50 returns false and
        // changes nothing.
        if (gold >= amount)
        {
            gold -= amount;
            return true;
        }
        return false;
    }
    
    public void DisableMovement()
    {
        canMove = false;
        isWalking = false;
    }
    
    public void EnableMovement()
    {
        canMove = true;
    }

    public bool IsWalking()
    {
        return isWalking;
    }

    public CharacterStatsManager GetStatsManager()
    {
        return statsManager;
    }

    public HealthComponent GetHealthComponent()
    {
        return statsManager?.Health;
    }

    public CombatStatsComponent GetCombatStats()
    {
        return statsManager?.Combat;
    }

    public StaminaComponent GetStaminaComponent()
    {
        return statsManager?.Stamina;
    }

    public ExperienceComponent GetExpComponent()
    {
        return statsManager?.Experience;
    }

    public PlayerAttackManager GetAttackManager()
    {
        return attackManager;
    }

    private void OnDestroy()
    {
        // Mirrors the Awake subscriptions, so a destroyed player stops receiving level and death
        // events.
        if (statsManager != null)
        {
            if (statsManager.Experience != null)
            {
                statsManager.Experience.OnLevelUp -= HandleLevelUp;
            }
            
            if (statsManager.Health != null)
            {
                statsManager.Health.OnDeath -= HandleDeath;
            }
        }
    }
}
