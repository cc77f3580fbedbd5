/*
 * Gives a logo RawImage short random glitch bursts. Start builds stripe copies of its texture
 * once, and Update runs a burst timer; while a burst lasts, random stripes are shown shifted
 * sideways and the logo's position jitters. Burst strength falls off quadratically from full to
 * zero across each burst, and between bursts the logo eases back to the position it had in Start.
 * A new burst can begin only after a random cooldown, and then each frame has a small chance of
 * starting one.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class StripGlitch : MonoBehaviour
{
    [SerializeField][Range(2,64)] int   stripes            = 12;
    [SerializeField][Range(0f,1f)] float stripeAlpha       = 0.45f;
    [SerializeField][Range(0f,1f)] float activeStripePercent = 0.25f;
    [SerializeField] float maxStripOffsetX                 = 10f;
    [SerializeField] float logoMoveAmplitude               = 5f;
    [SerializeField] float logoMoveSpeed                   = 30f;
    [SerializeField][Range(0,1)] float burstChancePerSec   = 0.2f;
    /// <summary>
    /// For burstDuration and burstCooldown, x and y are the minimum and maximum seconds passed to
    /// Random.Range.
    /// </summary>
    [SerializeField] Vector2 burstDuration                 = new Vector2(0.05f,0.1f);
    [SerializeField] Vector2 burstCooldown                 = new Vector2(1f,2f);

    RectTransform root;
    RawImage      src;
    RectTransform[] stripRT;
    RawImage        [] stripImg;
    Vector2 origPos;
    /// <summary>
    /// burstTime counts down the current burst, burstLen is that burst's full length, and cooldown
    /// counts down to when a new burst may start.
    /// </summary>
    float burstTime, burstLen, cooldown;

    void Start()
    {
        root = (RectTransform)transform;
        src  = GetComponent<RawImage>();
        if (!src.texture) { enabled = false; return; }

        BuildStripes();
        origPos  = root.anchoredPosition;
        cooldown = Random.Range(0.8f,1.6f);
    }


    void Center(RectTransform rt)
    {
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot     = new Vector2(0.5f, 0.5f);
    }


    void BuildStripes()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            var ch = transform.GetChild(i);
            if (ch.name.StartsWith("Stripe_"))
                Destroy(ch.gameObject);
        }

        stripRT  = new RectTransform[stripes];
        stripImg = new RawImage    [stripes];

        Vector2 sz   = root.rect.size;
        // No minimum height is applied here: a 60-unit-tall logo with 12 stripes gives 5-unit
        // strips centred from 27.5 down to -27.5.
        float stripH = sz.y / stripes;
        float topY   = sz.y * 0.5f;

        for (int i = 0; i < stripes; i++)
        {
            var wrapGO = new GameObject($"Stripe_{i}",
                typeof(RectTransform), typeof(CanvasRenderer),
                typeof(Image), typeof(RectMask2D));

            wrapGO.transform.SetParent(transform, false);
            var wrapRT = (RectTransform)wrapGO.transform;

            Center(wrapRT);
            wrapRT.sizeDelta        = new Vector2(sz.x, stripH);
            wrapRT.anchoredPosition = new Vector2(0f, topY - (i + 0.5f) * stripH);
            wrapGO.GetComponent<Image>().color = new Color(1,1,1,0);

            var innerGO = new GameObject("Inner",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));

            innerGO.transform.SetParent(wrapGO.transform, false);
            var innerRT = (RectTransform)innerGO.transform;

            Center(innerRT);
            innerRT.sizeDelta = sz;
            // Sits on the logo's centre, so the stripe shows its own slice of the image.
            innerRT.anchoredPosition = new Vector2(0f, -wrapRT.anchoredPosition.y);

            var raw = innerGO.GetComponent<RawImage>();
            raw.texture       = src.texture;
            raw.uvRect        = src.uvRect;
            raw.raycastTarget = false;
            // Stripe alpha is fixed here; Update shows or hides each stripe by enabling its
            // RawImage rather than by changing alpha.
            raw.color         = new Color(1,1,1,stripeAlpha);

            stripRT [i] = innerRT;
            stripImg[i] = raw;
        }
    }


    void Update()
    {
        if (burstTime <= 0f)
        {
            cooldown -= Time.deltaTime;
            // Multiplying by deltaTime makes the chance per second rather than per frame: at 60
            // fps with 0.2, each frame has about a 0.0033 chance.
            if (cooldown <= 0f && Random.value < burstChancePerSec * Time.deltaTime)
            {
                burstLen  = Random.Range(burstDuration.x, burstDuration.y);
                burstTime = burstLen;
                cooldown  = Random.Range(burstCooldown.x, burstCooldown.y);
            }
        }
        else burstTime -= Time.deltaTime;

        bool  glitching = burstTime > 0f;
        // Example: a 0.08 s burst with 0.04 s left gives progress 0.5 and k 0.25, so offsets are a
        // quarter of their maximum; k reaches 0 as the burst ends.
        float progress  = (burstLen > 0f) ? Mathf.Clamp01(burstTime / burstLen) : 0f;
        float k         = progress * progress;


        for (int i = 0; i < stripes; i++)
        {
            bool show = glitching && Random.value < activeStripePercent;

            float x = show ? Mathf.Sin(Time.time * 50f + i) * maxStripOffsetX * k : 0f;
            stripRT[i].anchoredPosition = new Vector2(x, stripRT[i].anchoredPosition.y);
            stripImg[i].enabled         = show;
        }


        if (glitching)
        {
            float dx = Mathf.Sin(Time.time * logoMoveSpeed)   * logoMoveAmplitude * k;
            float dy = Mathf.Cos(Time.time * (logoMoveSpeed*1.2f)) * (logoMoveAmplitude*0.5f) * k;
            root.anchoredPosition = origPos + new Vector2(dx, dy);
        }
        else
        {   
            // Moves a fixed fraction of the remaining gap each frame, about a tenth at 60 fps, so
            // the logo settles back smoothly after a burst.
            root.anchoredPosition = Vector2.Lerp(
                root.anchoredPosition, origPos, Time.deltaTime * 6f);
        }
    }
    
}
