using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the switch puzzle. Every opening deals the switches random states with at least one off,
/// and turning them all on opens the door.
/// </summary>
public class SwitchMinigameController : MonoBehaviour
{
    [Header("World References")]
    public DoorController door;
    public Interactable interactable;

    [Header("References")]
    public SwitchTile[] switches;

    [Header("UI")]
    public Button quitButton;
    public TextMeshProUGUI resultText;

    private const float CloseDelay = 1.5f;

    private bool solved = false;

    // ========= Unity lifecycle =========

    void OnEnable()
    {
        // Runs every time the panel opens, so each opening gets a fresh random start.
        solved = false;

        if (resultText != null)
        {
            resultText.gameObject.SetActive(false);
            resultText.text = "";
        }

        HookButtons();
        InitSwitches();
    }

    private void HookButtons()
    {
        if (quitButton != null)
        {
            quitButton.onClick.RemoveAllListeners();
            quitButton.onClick.AddListener(() =>
            {
                MinigameManager.Instance.ClosePipeMinigame();
            });
        }
    }

    private void InitSwitches()
    {
        if (switches == null || switches.Length == 0) return;

        bool[] startOn = new bool[switches.Length];
        bool allOn = true;

        for (int i = 0; i < startOn.Length; i++)
        {
            startOn[i] = Random.value < 0.5f;
            if (!startOn[i])
                allOn = false;
        }

        // A start with every switch on would already be solved, so one random switch is turned off.
        if (allOn)
            startOn[Random.Range(0, startOn.Length)] = false;

        for (int i = 0; i < switches.Length; i++)
            switches[i].Init(this, i, startOn[i]);
    }

    // ========= Switch input =========

    public void OnSwitchClicked(int index)
    {
        if (solved) return;
        if (switches == null || index < 0 || index >= switches.Length) return;

        switches[index].Toggle();

        if (AllSwitchesOn())
            HandleWin();
    }

    private bool AllSwitchesOn()
    {
        foreach (SwitchTile tile in switches)
        {
            if (!tile.IsOn)
                return false;
        }

        return true;
    }

    // ========= WIN behaviour =========

    private void HandleWin()
    {
        // Blocks further clicks during the closing delay.
        solved = true;

        if (resultText != null)
        {
            resultText.gameObject.SetActive(true);
            resultText.text = "The door opened";
        }

        if (door != null)
            door.OpenDoor();

        if (interactable != null)
            interactable.MarkPuzzleSolved();

        StartCoroutine(CloseAfterDelay(CloseDelay));
    }

    /// <summary>
    /// Real time, because the manager has set timeScale to 0 while the panel is open.
    /// </summary>
    private IEnumerator CloseAfterDelay(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        MinigameManager.Instance.ClosePipeMinigame();
    }
}
