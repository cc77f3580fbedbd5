/*
 * Fades a full-screen CanvasGroup to opaque while fading out the menu music, then loads the named
 * scene asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup fadeGroup;

    [SerializeField]
    private float fadeDuration = 0.8f;

    [SerializeField] private MenuMusicController musicController;


    private void Awake()
    {
        if (!fadeGroup)
        {
            enabled = false;
            return;
        }

        if (fadeGroup)
        {
            fadeGroup.alpha = 0f;
            fadeGroup.blocksRaycasts = false;
            fadeGroup.interactable = false;
        }
    }

    public void LoadSceneWithFade(string sceneName)
    {
        StartCoroutine(FadeAndLoad(sceneName));
    }

    private IEnumerator FadeAndLoad(string sceneName)
    {
        // ако нямаш fade обект, зареди веднага
        if (!fadeGroup)
        {
            SceneManager.LoadSceneAsync(sceneName);
            yield break;
        }
        
        // Blocking raycasts during the fade stops clicks from reaching buttons underneath, such as
        // a second load request.
        fadeGroup.blocksRaycasts = true;
        fadeGroup.interactable = true;
        

        float elapsed = 0f;
        if (musicController != null)
            musicController.FadeOutAndStop();

        while (elapsed < fadeDuration)
        {
            // Unscaled time keeps the fade running when Time.timeScale is 0; with the default 0.8
            // s, alpha is 0.5 after 0.4 s.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / fadeDuration);
            fadeGroup.alpha = t;
            yield return null;
        }

        // Sets full opacity even when fadeDuration is 0 or less and the loop never ran.
        fadeGroup.alpha = 1f;

        SceneManager.LoadSceneAsync(sceneName);
    }
}
