/*
 * Cycles a list of background textures by crossfading between two stacked RawImages: bgA from the
 * inspector, and an overlay child named BG_Overlay that Awake finds or creates. Awake sets up the
 * overlay and the aspect fitters before Start shows the first slide and launches the Run
 * coroutine. Run loops forever, holding each slide for holdTime and then fading over fadeTime. The
 * two images swap front and back roles after each fade, tracked by aIsFront, so the next slide is
 * always loaded into whichever image is currently hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundSlideshow : MonoBehaviour
{
    public RawImage bgA;
    /// <summary>
    /// Overlay image, resolved in Awake rather than assigned in the inspector.
    /// </summary>
    RawImage bgB;

    public List<Texture> slides = new List<Texture>();
    public float holdTime = 4f;
    public float fadeTime = 1.2f;

    int index;
    bool aIsFront = true;

    void Awake()
    {
        // Without bgA there is nothing to build on, so the component disables itself; Start checks
        // enabled for the same reason.
        if (bgA == null) { enabled = false; return; }

        var found = bgA.transform.Find("BG_Overlay");
        if (found != null)
        {
            bgB = found.GetComponent<RawImage>();
            if (bgB == null)
                bgB = found.gameObject.AddComponent<RawImage>();
        }
        else
        {
            var go = new GameObject("BG_Overlay", typeof(RectTransform), typeof(RawImage));
            go.transform.SetParent(bgA.transform, false);

            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            bgB = go.GetComponent<RawImage>();
        }

        // copy look
        bgB.color = bgA.color;
        bgB.uvRect = bgA.uvRect;
        bgB.raycastTarget = false;

        EnsureAspectFitter(bgA);
        EnsureAspectFitter(bgB);

        // start hidden
        SetAlpha(bgB, 0f);
    }

    void Start()
    {
        if (!enabled || slides.Count == 0) return;

        bgA.texture = slides[index];
        ApplyAspect(bgA);
        SetAlpha(bgA, 1f);

        bgB.texture = null;
        SetAlpha(bgB, 0f);

        StartCoroutine(Run());
    }

    IEnumerator Run()
    {
        while (true)
        {
            yield return new WaitForSeconds(holdTime);

            // Wraps to the first slide after the last: with three slides, index runs 0, 1, 2, 0.
            index = (index + 1) % slides.Count;

            RawImage front = aIsFront ? bgA : bgB;
            RawImage back = aIsFront ? bgB : bgA;

            back.texture = slides[index];
            ApplyAspect(back);
            SetAlpha(back, 0f);

            float t = 0f;
            while (t < fadeTime)
            {
                t += Time.deltaTime;
                // With fadeTime 1.2, t of 0.6 gives a = 0.5, so both images sit at half alpha; if
                // fadeTime is zero the loop is skipped and the lines after it switch the alphas at
                // once.
                float a = Mathf.Clamp01(t / fadeTime);

                SetAlpha(back, a);
                SetAlpha(front, 1f - a);
                yield return null;
            }

            SetAlpha(back, 1f);
            SetAlpha(front, 0f);

            aIsFront = !aIsFront;
        }
    }

    void EnsureAspectFitter(RawImage img)
    {
        var f = img.GetComponent<AspectRatioFitter>();
        if (f == null) f = img.gameObject.AddComponent<AspectRatioFitter>();
        f.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
    }

    void ApplyAspect(RawImage img)
    {
        if (img.texture == null) return;

        var f = img.GetComponent<AspectRatioFitter>();
        if (f == null) f = img.gameObject.AddComponent<AspectRatioFitter>();

        f.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        f.aspectRatio = (float)img.texture.width / img.texture.height;
    }

    void SetAlpha(RawImage img, float a)
    {
        var c = img.color;
        c.a = a;
        img.color = c;
    }
}
