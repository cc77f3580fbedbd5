/*
 * Records whether the player chose a new game or continue in GameStartContext.Mode; it loads no
 * scene itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuUI : MonoBehaviour
{
    // New Game
    public void OnNewGame()
    {
        GameStartContext.Mode = StartMode.NewGame;
    }

    // Continue
    public void OnLoadGame()
    {
        GameStartContext.Mode = StartMode.LoadGame;
    }

}
