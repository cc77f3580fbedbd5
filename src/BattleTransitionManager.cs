/*
 * Keeps a single persistent manager that moves the game between the overworld scene and an
 * additively loaded combat scene. A battle request records the enemy and disables its component,
 * stops the player's movement and physics, and deactivates every overworld root object.
 * TransitionToBattle then loads an optional boss intro scene and the combat scene. EndBattle and
 * FleeBattle run TransitionToOverworld, which unloads combat, restores the frozen state, pays
 * rewards on a win, and destroys or restores the enemy object. After a boss win it asks a
 * LevelGenerator for the next level. The isTransitioning flag and HasEnemy stop a second
 * transition from overlapping a running one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Video;

public class BattleTransitionManager : MonoBehaviour
{
    public static BattleTransitionManager Instance { get; private set; }

    [Header("Scene Settings - Use Scene Names")]
    [SerializeField] private string overworldSceneName = "upgrades";
    [SerializeField] private string combatSceneName = "CombatScene";

    [Header("Boss Intro (optional)")]
    [SerializeField] private string bossIntroSceneName = "BOSS_CUTSCENE";
    /// <summary>
    /// Upper limit, in unscaled seconds, on how long the boss intro video may play before the
    /// transition continues.
    /// </summary>
    [SerializeField] private float introSafetyTimeout = 30f;

    [Header("Transition Settings")]
    [SerializeField] private float transitionDelay = 0.5f;
    [SerializeField] private bool useFadeTransition = true;
    
    // Battle data
    private Enemy currentEnemy;
    private GameObject enemyGameObject;
    private bool playerWonLastBattle = false;
    private bool isTransitioning = false;
    private bool playBossIntro = false;
    /// <summary>
    /// Set only by StartBossBattle. It makes the enemy object be destroyed on exit whatever the
    /// outcome, and marks the fight as a boss fight for level progression.
    /// </summary>
    private bool destroyEnemyOnExit = false;

    // Player physics state saved while in battle
    private Rigidbody playerRb;
    private bool hadRb;
    private bool oldKinematic;
    private bool oldUseGravity;
    private CharacterController playerCC;
    private bool hadCC;

    // Overworld root objects disabled while in battle
    private readonly List<GameObject> cachedOverworldRoots = new List<GameObject>();

    public Enemy CurrentEnemy => currentEnemy;
    public bool HasEnemy => currentEnemy != null;
    /// <summary>
    /// True from the battle request until the return trip clears the enemy, including the scene
    /// loads in between.
    /// </summary>
    public bool IsInCombat => HasEnemy || isTransitioning;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // The first instance survives scene changes. Any later copy destroys itself, so
            // Instance always points to the first one.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public bool StartBattle(Enemy enemy, GameObject enemyObject)
    {
        playBossIntro = false;
        destroyEnemyOnExit = false;
        return StartBattleInternal(enemy, enemyObject);
    }

    public bool StartBossBattle(Enemy enemy, GameObject enemyObject)
    {
        playBossIntro = true;
        destroyEnemyOnExit = true;
        return StartBattleInternal(enemy, enemyObject);
    }

    private bool StartBattleInternal(Enemy enemy, GameObject enemyObject)
    {
        // Refuses a new battle while a transition runs or a battle is active, and returns false so
        // the caller knows nothing started.
        if (isTransitioning || HasEnemy || enemy == null) return false;

        isTransitioning = true;

        // Without a separate object, the enemy component's own GameObject is the one later
        // destroyed or reactivated.
        enemyGameObject = enemyObject != null ? enemyObject : enemy.gameObject;
        currentEnemy = enemy;
        // Disabling the Enemy component stops its overworld behaviour while the fight runs.
        currentEnemy.enabled = false;

        if (Player.Instance != null)
        {
            Player.Instance.DisableMovement();
        }

        FreezePlayerPhysics();
        FreezeOverworldScene();

        StartCoroutine(TransitionToBattle());
        return true;
    }

    private void FreezeOverworldScene()
    {
        Scene overworldScene = SceneManager.GetSceneByName(overworldSceneName);
        // If the overworld scene is not loaded under the configured name, nothing is cached and
        // nothing is deactivated.
        if (!overworldScene.isLoaded) return;

        cachedOverworldRoots.Clear();
        foreach (var root in overworldScene.GetRootGameObjects())
        {
            if (root == null) continue;

            cachedOverworldRoots.Add(root);
            root.SetActive(false); // <- freeze
        }
    }

    private void UnfreezeOverworldScene()
    {
        for (int i = 0; i < cachedOverworldRoots.Count; i++)
        {
            var root = cachedOverworldRoots[i];
            if (root != null) root.SetActive(true);
        }
        cachedOverworldRoots.Clear();
    }

    private void FreezePlayerPhysics()
    {
        if (Player.Instance == null) return;

        playerRb = Player.Instance.GetComponent<Rigidbody>();
        hadRb = playerRb != null;

        if (hadRb)
        {
            oldKinematic = playerRb.isKinematic;
            oldUseGravity = playerRb.useGravity;

            // Velocities are zeroed before switching to kinematic, so no motion carries over when
            // the body is restored.
            playerRb.linearVelocity = Vector3.zero;
            playerRb.angularVelocity = Vector3.zero;

            playerRb.useGravity = false;
            playerRb.isKinematic = true;
        }

        playerCC = Player.Instance.GetComponent<CharacterController>();
        hadCC = playerCC != null;
        // The CharacterController is disabled, and UnfreezePlayerPhysics turns it back on only if
        // it was present here.
        if (hadCC) playerCC.enabled = false;
    }

    private void UnfreezePlayerPhysics()
    {
        // Only isKinematic and useGravity are restored. The velocities stay at the zero set while
        // freezing.
        if (hadCC && playerCC != null) playerCC.enabled = true;

        if (hadRb && playerRb != null)
        {
            playerRb.isKinematic = oldKinematic;
            playerRb.useGravity = oldUseGravity;
        }

        playerRb = null;
        playerCC = null;
        hadRb = false;
        hadCC = false;
    }

    private IEnumerator TransitionToBattle()
    {
        if (useFadeTransition)
            yield return new WaitForSecondsRealtime(transitionDelay);

        if (playBossIntro && !string.IsNullOrWhiteSpace(bossIntroSceneName))
        {
            // The intro scene is loaded additively, on top of the frozen overworld, and made
            // active while it plays.
            yield return SceneManager.LoadSceneAsync(bossIntroSceneName, LoadSceneMode.Additive);

            Scene introScene = SceneManager.GetSceneByName(bossIntroSceneName);
            if (introScene.isLoaded)
            {
                SceneManager.SetActiveScene(introScene);
                yield return PlayIntroVideoInScene(introScene);
            }

            // Unloads the intro only if it actually loaded, before the combat scene is requested.
            if (introScene.isLoaded)
                yield return SceneManager.UnloadSceneAsync(bossIntroSceneName);
        }

        yield return SceneManager.LoadSceneAsync(combatSceneName, LoadSceneMode.Additive);

        SceneManager.SetActiveScene(SceneManager.GetSceneByName(combatSceneName));

        // HasEnemy still guards against new battles after this flag clears, until the return trip
        // finishes.
        isTransitioning = false;
    }

    private IEnumerator PlayIntroVideoInScene(Scene introScene)
    {
        VideoPlayer vp = null;

        foreach (var root in introScene.GetRootGameObjects())
        {
            if (root == null) continue;
            // The true argument also finds a VideoPlayer on an inactive child object.
            vp = root.GetComponentInChildren<VideoPlayer>(true);
            if (vp != null) break;
        }

        if (vp == null)
        {
            // No video in the intro scene, so just wait a tiny bit for setup
            yield return new WaitForSeconds(0.2f);
            yield break;
        }

        bool finished = false;
        // The handler is kept in a variable so that exactly this delegate can be unsubscribed
        // afterwards.
        VideoPlayer.EventHandler onFinished = _ => finished = true;
        vp.loopPointReached += onFinished;

        vp.Prepare();
        float prepElapsed = 0f;
        // Preparation is given at most five unscaled seconds. Play is called afterwards even if
        // the video is not ready.
        while (!vp.isPrepared && prepElapsed < 5f)
        {
            prepElapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        
        vp.Play();

        float elapsed = 0f;
        // Playback ends when the video reaches its end or after introSafetyTimeout unscaled
        // seconds, whichever comes first.
        while (!finished && elapsed < introSafetyTimeout)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        vp.loopPointReached -= onFinished;
    }

    public void EndBattle(bool playerWon)
    {
        // Ignores an end request while another transition is running, so the scene is unloaded
        // only once.
        if (isTransitioning) return;

        isTransitioning = true;
        playerWonLastBattle = playerWon;

        StartCoroutine(TransitionToOverworld());
    }

    private IEnumerator TransitionToOverworld()
    {
        // Captured before destroyEnemyOnExit is reset below, so the boss check at the end still
        // sees it.
        bool wasBossFight = destroyEnemyOnExit;
        // Uses real time, so a fight that ends while the time scale is zero still unloads.
        if (useFadeTransition)
            yield return new WaitForSecondsRealtime(transitionDelay);

        yield return SceneManager.UnloadSceneAsync(combatSceneName);

        Scene overworldScene = SceneManager.GetSceneByName(overworldSceneName);

        // Overworld roots and physics are restored only after combat has unloaded, so the two
        // scenes are never active together.
        UnfreezeOverworldScene();
        UnfreezePlayerPhysics();

        SceneManager.SetActiveScene(overworldScene);

        Time.timeScale = 1f;

        // Waits one frame after reactivating the overworld before turning movement back on and
        // paying rewards.
        yield return null;

        if (Player.Instance != null)
        {
            Player.Instance.EnableMovement();

            // Rewards are read from currentEnemy before the references are cleared below.
            if (playerWonLastBattle && currentEnemy != null)
            {
                Player.Instance.GainExp(currentEnemy.GetExpReward());
                Player.Instance.AddGold(currentEnemy.GetGoldReward());
            }
        }

        if (destroyEnemyOnExit && enemyGameObject != null)
        {
            Destroy(enemyGameObject);
        }
        else if (playerWonLastBattle && enemyGameObject != null)
        {
            Destroy(enemyGameObject);
        }
        else if (!playerWonLastBattle && currentEnemy != null && enemyGameObject != null)
        {
            // After a loss or a flee, a normal enemy is switched back on and its combat state is
            // reset so it can be fought again.
            enemyGameObject.SetActive(true);
            currentEnemy.enabled = true;
            currentEnemy.ResetCombatState();
        }

        currentEnemy = null;
        enemyGameObject = null;
        destroyEnemyOnExit = false;

        isTransitioning = false;

        // After a boss win, go to next level without losing powerups
        if (playerWonLastBattle & wasBossFight)
        {
            // The level generator is found by a scene search, so progression is skipped if none is
            // present.
            LevelGenerator lg = FindFirstObjectByType<LevelGenerator>();
            if (lg != null)
                lg.GenerateNextLevelKeepProgress();
        }
    }

    // Handle player fleeing
    public void FleeBattle()
    {
        if (isTransitioning) return;
        
        // A flee takes the same path as a loss, so a normal enemy returns to the overworld and no
        // rewards are paid.
        isTransitioning = true;
        playerWonLastBattle = false;
        StartCoroutine(TransitionToOverworld());
    }
}
