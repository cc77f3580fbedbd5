/*
 * Toggles a pause menu with Escape and freezes game time and audio while it is open; Start forces
 * the unpaused state.
 */
using UnityEngine;

public class PauseMenuManager : MonoBehaviour
{
    [SerializeField] private GameObject PauseMenuPanel;

    private bool isOpen;

    private void Start()
    {
        ApplyPause(false);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            ApplyPause(!isOpen);
    }

    public void ResumeGame() => ApplyPause(false);

    public void ApplyPause(bool pause)
    {
        isOpen = pause;

        if (PauseMenuPanel) PauseMenuPanel.SetActive(isOpen);

        Time.timeScale = isOpen ? 0f : 1f;
        AudioListener.pause = isOpen;
    }

    private void OnDisable()
    {
        // Restores time and audio so that disabling or unloading this object does not leave the
        // game frozen.
        Time.timeScale = 1f;
        AudioListener.pause = false;
    }
}
