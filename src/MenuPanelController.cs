/*
 * Controls three optional menu panels: all start hidden, buttons open or close each one, and
 * Escape closes whichever are open. Every method ignores a panel that is not assigned.
 */
using UnityEngine;

public class MenuPanelController : MonoBehaviour
{
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private GameObject controlsPanel;
    [SerializeField] private GameObject creditsPanel;

    private void Start()
    {
        // Hides each assigned panel at start, whatever its state in the scene.
        if (settingsPanel != null)
            settingsPanel.SetActive(false);

        if (controlsPanel != null)
            controlsPanel.SetActive(false);

        if (creditsPanel != null)
            creditsPanel.SetActive(false);

    }

    private void Update()
    {
        // Allow closing settings with ESC
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (settingsPanel != null && settingsPanel.activeSelf)
            {
                CloseSettings();
            }
        }
        // Each Escape check is separate, so a single press closes every panel that is open, not
        // just the first.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (controlsPanel != null && controlsPanel.activeSelf)
            {
                CloseControls();
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (creditsPanel != null && creditsPanel.activeSelf)
            {
                CloseCredits();
            }
        }
    }

    /// <summary>
    /// Opening one panel leaves the others as they are, so several can be open at once.
    /// </summary>
    public void OpenSettings()
    {
        if (settingsPanel == null) return;

        settingsPanel.SetActive(true);
    }

    public void CloseSettings()
    {
        if (settingsPanel == null) return;


        settingsPanel.SetActive(false);
    }

    public void OpenControls()
    {
        if (controlsPanel == null) return;

        controlsPanel.SetActive(true);
    }

    public void CloseControls()
    {
        if (controlsPanel == null) return;

        controlsPanel.SetActive(false);
    }

    public void OpenCredits()
    {
        if (creditsPanel == null) return;

        creditsPanel.SetActive(true);
    }

    public void CloseCredits()
    {
        if (creditsPanel == null) return;

        creditsPanel.SetActive(false);
    }
}
