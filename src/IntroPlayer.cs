/*
 * Plays an intro video from a child VideoPlayer, then loads nextScene delayAfterEnd seconds after
 * the video ends, or at once when Return is pressed. The video is prepared first, and the cover
 * object is hidden only once it is ready to play.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class IntroPlayer : MonoBehaviour
{
    [SerializeField] private string nextScene = "MAIN_MENU";
    [SerializeField] private float delayAfterEnd = 3f;

    [SerializeField] private GameObject cover;

    bool loading;
    VideoPlayer vp;

    void Start()
    {
        vp = GetComponentInChildren<VideoPlayer>();
        vp.playOnAwake   = false;
        vp.isLooping     = false;

        vp.prepareCompleted += OnPrepared;
        vp.loopPointReached += OnVideoEnd;
        vp.Prepare();
    }

    void OnPrepared(VideoPlayer p)
    {
        if (cover != null) cover.SetActive(false);
        vp.Play();
    }

    void Update()
    {
        if (!loading && Input.GetKeyDown(KeyCode.Return))
            LoadNext();
    }

    void OnVideoEnd(VideoPlayer p)
    {
        if (!loading) Invoke(nameof(LoadNext), delayAfterEnd);
    }

    void LoadNext()
    {
        // Stops a second load when a Return press and the delayed Invoke both fire.
        if (loading) return;
        loading = true;
        SceneManager.LoadScene(nextScene);
    }
}
