/*
 * Loops the attached audio and pauses it whenever Time.timeScale is zero, resuming once time runs
 * again.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AmbienceController : MonoBehaviour
{
    AudioSource src;
    bool wasPaused;

    void Awake()
    {
        src = GetComponent<AudioSource>();
        src.loop = true;
        src.ignoreListenerPause = false; // we want it to pause/resume
    }

    void Update()
    {
        bool paused = Time.timeScale == 0f;
        // Acts only on the frame the paused state flips.
        if (paused && !wasPaused) src.Pause();
        if (!paused && wasPaused) src.UnPause();
        wasPaused = paused;
    }
}
