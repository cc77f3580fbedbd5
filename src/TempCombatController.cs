/*
 * At scene start, logs the enemy held by BattleTransitionManager, if there is one, as a coloured
 * battle banner in the console.
 */
using UnityEngine;

public class TempCombatController : MonoBehaviour
{
    void Start()
    {
        if (BattleTransitionManager.Instance?.HasEnemy == true)
        {
            var enemy = BattleTransitionManager.Instance.CurrentEnemy;
            Debug.Log($"<color=cyan>=== BATTLE START ===</color>");
            Debug.Log($"Enemy: {enemy.GetName()} (Lv.{enemy.GetLevel()})");
            Debug.Log($"<color=cyan>==================</color>");
        }
    }
}
