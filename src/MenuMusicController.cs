/*
 * Fades the menu music to silence, stops it, and then destroys the GameObject carrying this
 * component.
 */
using System.Collections;
using UnityEngine;

public class MenuMusicController : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private float fadeDuration = 0.5f;

    private bool fading;

    void Awake()
    {
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();
    }

    public void FadeOutAndStop()
    {
        // The fading flag is never cleared, so later calls are ignored until the object is gone.
        if (fading) return;
        StartCoroutine(FadeOut());
    }

    IEnumerator FadeOut()
    {
        fading = true;

        float startVol = audioSource.volume;

        for (float t = 0; t < fadeDuration; t += Time.deltaTime)
        {
            // Linear fade: with fadeDuration 0.5 and a start volume of 0.8, the volume is 0.4 at t
            // = 0.25.
            audioSource.volume = Mathf.Lerp(startVol, 0f, t / fadeDuration);
            yield return null;
        }

        audioSource.volume = 0f;
        audioSource.Stop();

        Destroy(gameObject);
    }
}
