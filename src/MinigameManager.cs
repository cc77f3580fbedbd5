/*
 * Keeps one scene-persistent manager that switches between two minigame panels and shows at most
 * one at a time. It also freezes game time while either panel is open. Opening a panel sets
 * IsMinigameActive and sets Time.timeScale to 0, and closing hides both panels and restores a time
 * scale of 1.
 */
using UnityEngine;

public class MinigameManager : MonoBehaviour
{
    public static MinigameManager Instance { get; private set; }

    [Header("Minigame Panels")]
    public GameObject pipeMinigamePanel;
    public GameObject switchMinigamePanel;

    public bool IsMinigameActive { get; private set; }

    void Awake()
    {
        // A second copy, for example one in a reloaded scene, destroys itself so Instance keeps
        // pointing at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void OpenPipeMinigame()
    {
        if (switchMinigamePanel != null)
            switchMinigamePanel.SetActive(false);

        if (pipeMinigamePanel != null)
            pipeMinigamePanel.SetActive(true);

        IsMinigameActive = true;
        Time.timeScale = 0f;
    }

    public void OpenSwitchMinigame()
    {
        if (pipeMinigamePanel != null)
            pipeMinigamePanel.SetActive(false);

        if (switchMinigamePanel != null)
            switchMinigamePanel.SetActive(true);

        IsMinigameActive = true;
        Time.timeScale = 0f;
    }

    public void ClosePipeMinigame()
    {
        if (pipeMinigamePanel != null)
            pipeMinigamePanel.SetActive(false);

        if (switchMinigamePanel != null)
            switchMinigamePanel.SetActive(false);

        IsMinigameActive = false;
        Time.timeScale = 1f;
    }
}
