using UnityEngine;

public class Enemy : MonoBehaviour
{
    [Header("Enemy Behavior")]
    [SerializeField] private float detectionRadius = 8f;
    [SerializeField] private float combatRadius = 3f;
    [SerializeField] private float combatCooldown = 2f;

    [Header("Wander (Random Walk)")]
    [SerializeField] private float wanderRadius = 5f;          // range inside home position
    [SerializeField] private float wanderPickInterval = 2.5f;  // pick a new point this often
    [SerializeField] private float wanderStopDistance = 0.35f; // close enough -> pick new point
    [SerializeField] private float wanderSpeedMultiplier = 0.6f; // usually slower than chase
    [SerializeField] private LayerMask groundMask = ~0;       // default is everything
    /// <summary>
    /// Starts far in the past so the first check always picks a target.
    /// </summary>
    private float nextWanderPickTime = -999f;

    [Header("Components")]
    private CharacterStatsManager statsManager;

    private Vector3 homePosition;
    private Vector3 lastPosition;
    private Vector3 wanderTarget;

    private float chaseSpeed;
    private float movingThreshold = 0.001f;

    private Transform player;
    private bool isChasing = false;
    private bool inCombat = false;
    private bool hasTriedToInitiateCombat = false;
    private float lastCombatTime = -999f;

    private Animator animator;

    private void Awake()
    {
        statsManager = GetComponent<CharacterStatsManager>();
        if (statsManager == null)
        {
            Debug.LogError("Enemy requires CharacterStatsManager component!");
            return;
        }

        if (statsManager.Health != null)
            statsManager.Health.OnDeath += HandleDeath;

        // animator is optional; SetIsMoving does nothing without it.
        if (animator == null) animator = GetComponent<Animator>();
    }

    private void Start()
    {
        if (Player.Instance != null)
        {
            player = Player.Instance.transform;
        }
        else
        {
            Debug.LogError("Player.Instance is null in Enemy.Start()!");
        }

        if (statsManager.Combat != null)
        {
            // Speed is read once at Start, so later changes to it do not affect chasing.
            chaseSpeed = statsManager.Combat.GetSpeed();
            Debug.Log($"{statsManager.Combat.GetName()} initialized: HP={statsManager.Health.GetCurrentHealth()}, Attack={statsManager.Combat.GetAttack()}, Speed={chaseSpeed}");
        }

        lastPosition = transform.position;
        // Home is fixed at the spawn point, and every wander target is chosen around it.
        homePosition = transform.position;
        PickNewWanderTarget(force: true);
    }

    private bool HasClearLineToPlayer()
    {
        if (player == null) return false;

        // Cast from head height to the player's chest so low ground clutter does not block sight.
        Vector3 origin = transform.position + Vector3.up * 1.5f; // adjust height as needed
        Vector3 dir = (player.position + Vector3.up * 1f) - origin;
        float dist = dir.magnitude;
        // Standing on top of the player counts as visible and avoids normalizing a near-zero
        // vector.
        if (dist < 0.01f) return true;

        // Hit anything solid in the way (layermask is "everything" by default)
        RaycastHit[] hits = Physics.RaycastAll(
            origin,
            dir / dist,
            dist,
            ~0,
            QueryTriggerInteraction.Ignore
        );

        if (hits == null || hits.Length == 0) return true;

        // Sort hits by distance
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        // Find the first hit that isnt ourselves
        foreach (RaycastHit h in hits)
        {
            if (h.collider == null) continue;
            // Skip the enemy's own colliders, which the ray starts inside.
            if (h.collider.transform.IsChildOf(this.transform)) continue;
            
            // Clear only if the first valid hit is the player
            return h.collider.transform.IsChildOf(player);
        }

        // Reached only when every hit belonged to this enemy, so the player was not hit.
        return false;
    }
    
    private void SetIsMoving(bool value)
    {
        if (animator == null) return;
        animator.SetBool("isMoving", value);
    }

    private void Update()
    {
        Vector3 oldPosition = transform.position;

        // While this enemy is in battle, dead or has no player, it stays idle.
        if (!IsAlive() || inCombat || player == null)
        {
            SetIsMoving(false);
            return;
        }

        // Stop all enemies while any battle runs, not only the one that started it.
        if (BattleTransitionManager.Instance != null && BattleTransitionManager.Instance.IsInCombat)
        {
            isChasing = false;
            SetIsMoving(false);
            return;
        }

        float distanceToPlayer = Vector3.Distance(transform.position, player.position);

        // After a battle the enemy ignores the player for combatCooldown seconds and wanders
        // instead.
        bool cooldownReady = Time.time >= lastCombatTime + combatCooldown;

        // Sight Test
        bool canSeePlayer = distanceToPlayer <= detectionRadius && HasClearLineToPlayer();

        // combat first (only if not blocked)
        if (canSeePlayer && distanceToPlayer <= combatRadius && cooldownReady && !hasTriedToInitiateCombat)
        {
            InitiateCombat();
            SetIsMoving(false);
            return;
        }

        if (canSeePlayer && cooldownReady)
        {
            ChasePlayer();
        }

        else
        {
            isChasing = false;
            Wander();
        }

        // Only true if we actually moved some threshold during this update
        bool moving = (transform.position - oldPosition).sqrMagnitude > (movingThreshold * movingThreshold);
        SetIsMoving(moving);
        lastPosition = transform.position;
    }

    private void ChasePlayer()
    {
        isChasing = true;
        Vector3 direction = (player.position - transform.position).normalized;
        transform.position += direction * chaseSpeed * Time.deltaTime;
        transform.LookAt(new Vector3(player.position.x, transform.position.y, player.position.z));
    }

    private void Wander()
    {
        // If combat is active, force idle and avoid wandering force
        if (BattleTransitionManager.Instance != null && BattleTransitionManager.Instance.IsInCombat)
        {
            return;
        }

        // Example: chase speed 10 with multiplier 0.6 wanders at 6 units per second.
        float wanderSpeed = chaseSpeed * wanderSpeedMultiplier;

        // Only pick a new target every wanderPickInterval seconds,
        // or if we are close to current target
        if (Time.time >= nextWanderPickTime ||
            Vector3.Distance(transform.position, wanderTarget) <= wanderStopDistance)
        {
            PickNewWanderTarget(force: true);
        }

        // Move toward wanderTarget if we aren't there yet
        Vector3 toTarget = wanderTarget - transform.position;
        // Drop height so uneven ground does not tilt the movement.
        toTarget.y = 0f; // keep movement planar

        if (toTarget.sqrMagnitude < 0.0001f)
        {
            return;
        }

        Vector3 dir = toTarget.normalized;

        // Avoid snagging direction into obstacles briefly
        if (Physics.Raycast(transform.position + Vector3.up * 0.5f, dir, 0.8f, ~0, QueryTriggerInteraction.Ignore))
        {
            // if blocked, pick a new target quickly
            PickNewWanderTarget(force: true);
            return;
        }

        transform.position += dir * wanderSpeed * Time.deltaTime;
        // Turning is eased rather than snapped, and the rate scales with frame time.
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), 10f * Time.deltaTime);
    }

    private void PickNewWanderTarget(bool force = false)
    {
        // Unless forced, this skips repicks before the interval ends.
        if (!force && Time.time < nextWanderPickTime) return;

        // Try a few points to find one that lands on the ground inside the home radius
        for (int i = 0; i < 10; i++)
        {
            Vector2 circle = Random.insideUnitCircle * wanderRadius;
            Vector3 candidate = homePosition + new Vector3(circle.x, 0f, circle.y);

            if (TryProjectToGround(candidate, out Vector3 grounded))
            {
                wanderTarget = grounded;
                nextWanderPickTime = Time.time + wanderPickInterval;
                return;
            }
        }

        // If we cant find a valid point, just stay put and try again later
        wanderTarget = transform.position;
        nextWanderPickTime = Time.time + wanderPickInterval;
    }

    private bool TryProjectToGround(Vector3 point, out Vector3 groundedPoint)
    {
        // Cast down from above the candidate point
        const float rayStartHeight = 10f;
        const float rayDistance = 30f;

        // Starts 10 above and reaches 30 down, so ground about 20 below the candidate is still
        // found.
        if (Physics.Raycast(point + Vector3.up * rayStartHeight,
                            Vector3.down,
                            out RaycastHit hit,
                            rayDistance,
                            groundMask,
                            QueryTriggerInteraction.Ignore))
        {
            groundedPoint = hit.point;
            return true;
        }

        groundedPoint = point;
        return false;
    }

    private void InitiateCombat()
    {
        // safety check - make sure singleton exists
        if (BattleTransitionManager.Instance == null)
        {
            Debug.LogError("BattleTransitionManager.Instance is NULL!");
            return;
        }

        // block if combat already started (atomic - check first)
        if (BattleTransitionManager.Instance.IsInCombat)
        {
            Debug.Log($"{GetName()} blocked: combat already active");
            // The flag stays set until ResetCombatState, so this enemy makes no further attempt.
            hasTriedToInitiateCombat = true; // prevent repeated attempts
            return;
        }

        // Set before StartBattle so a reentrant Update during the call cannot start a second
        // attempt.
        hasTriedToInitiateCombat = true;

        // try to start battle - this is atomic and checks isInCombat internally; a boss (its name
        // contains BOSS, as BattleSystem tells) starts the boss battle with its intro
        bool isBoss = GetName().IndexOf("BOSS", System.StringComparison.OrdinalIgnoreCase) >= 0;
        if (isBoss ? BattleTransitionManager.Instance.StartBossBattle(this, gameObject)
                   : BattleTransitionManager.Instance.StartBattle(this, gameObject))
        {
            // only returns true if no battle was active
            inCombat = true;
            isChasing = false;
            Debug.Log($"<color=yellow>{GetName()} successfully initiated combat!</color>");

            // disable player movement while the battle runs
            if (Player.Instance != null)
            {
                Player.Instance.DisableMovement();
            }
        }
        else
        {
            // another enemy already started combat
            Debug.Log($"<color=orange>{GetName()} failed to initiate combat (another enemy got there first)</color>");
            // Cleared so this enemy may try again on a later frame.
            hasTriedToInitiateCombat = false;
        }
    }

    public void TakeDamage(int damage)
    {
        if (statsManager.Health != null && statsManager.Combat != null)
        {
            statsManager.Health.TakeDamage(damage);
        }
    }

    public void ResetCombatState()
    {
        inCombat = false;
        isChasing = false;
        hasTriedToInitiateCombat = false;
        // Sets the start time for the post-battle cooldown that Update checks.
        lastCombatTime = Time.time; // give cooldown after battle
        Debug.Log($"{GetName()} combat state reset - {combatCooldown}s cooldown active");
    }

    private void HandleDeath()
    {
        Debug.Log($"{GetName()} has been defeated!");
        OnDefeated();
    }

    public void OnDefeated()
    {
        if (statsManager.Combat != null)
        {
            Debug.Log($"{GetName()} defeated! Giving rewards: {statsManager.Combat.GetExpReward()} EXP, {statsManager.Combat.GetGoldReward()} Gold");
            
            // Send rewards to player
            if (Player.Instance != null)
            {
                Player.Instance.GainExp(statsManager.Combat.GetExpReward());
                Player.Instance.AddGold(statsManager.Combat.GetGoldReward());
            }
        }

        // Rewards go out before the object is destroyed, and OnDestroy then unsubscribes from
        // OnDeath.
        Destroy(gameObject);
    }

    // Convenience methods to access components from the manager
    public string GetName() => statsManager.Combat?.GetName() ?? "Unknown Enemy";
    public int GetCurrentHealth() => statsManager.Health?.GetCurrentHealth() ?? 0;
    public int GetMaxHealth() => statsManager.Health?.GetMaxHealth() ?? 0;
    public int GetAttack() => statsManager.Combat?.GetAttack() ?? 0;
    public int GetDefense() => statsManager.Combat?.GetDefense() ?? 0;
    public int GetSpeed() => statsManager.Combat?.GetSpeed() ?? 0;
    public int GetLevel() => statsManager.Combat?.GetLevel() ?? 1;
    public float GetDodgeRate() => statsManager.Combat?.GetDodgeRate() ?? 0f;
    public int GetExpReward() => statsManager.Combat?.GetExpReward() ?? 0;
    public int GetGoldReward() => statsManager.Combat?.GetGoldReward() ?? 0;
    public bool IsAlive() => statsManager.Health?.IsAlive() ?? false;

    // The stats manager, for other scripts that need it
    public CharacterStatsManager GetStatsManager() => statsManager;

    // Debug detection radius in editor
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, combatRadius);
    }

    private void OnDestroy()
    {
        if (statsManager != null && statsManager.Health != null)
        {
            // Unsubscribing avoids callbacks into a destroyed enemy if the health component
            // outlives it.
            statsManager.Health.OnDeath -= HandleDeath;
        }
    }
}
