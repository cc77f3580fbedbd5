/*
 * Adds a hover glitch to a button drawn by a RawImage: OnEnable slices the image into horizontal
 * stripe copies stacked over it, and while the pointer is over the button Update shifts a random
 * subset of stripes sideways each frame. Each stripe is a masked wrapper holding a full-size copy
 * of the texture, so only its own horizontal band is visible. The pointer handlers only set
 * hovered; Update reads it and hides all stripes when it is false. Cleanup finds stripes again by
 * their Stripe_ name prefix.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RawImage))]
public class ButtonGlitcher : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField][Range(2,64)] private int   stripes            = 16;
    [SerializeField][Range(0f,1f)] private float stripeAlpha        = 0.45f;
    [SerializeField][Range(0f,1f)] private float activeStripePercent= 0.35f;
    [SerializeField] private float maxStripOffsetX                 = 18f;       
    [SerializeField] private float frequency                       = 90f;       

    RectTransform selfRT;
    RawImage      src;
    RectTransform[] stripRT;
    CanvasGroup[]   stripCG;
    Vector2         origPos;
    bool            hovered;

    void Awake()
    {
        selfRT = (RectTransform)transform;
        src    = GetComponent<RawImage>();

        var btn = GetComponent<Button>();
        // Makes the RawImage the button's target graphic so the button's colour transitions apply
        // to it.
        if (btn && btn.targetGraphic != src) btn.targetGraphic = src;
    }

    void OnEnable()
    {
        // With no texture there is nothing to copy into stripes, so the component turns itself
        // off.
        if (!src.texture) { enabled = false; return; }
        Build();
        origPos = selfRT.anchoredPosition;
    }

    void OnDisable()
    {
        Cleanup();
        selfRT.anchoredPosition = origPos;
    }

    void Build()
    {
        Cleanup();

        stripRT = new RectTransform[stripes];
        stripCG = new CanvasGroup[stripes];

        Vector2 size   = selfRT.rect.size;
        // Example: a 64-unit-tall button with 16 stripes gives strips 4 units tall, with the top
        // edge at 32, stripe 0 centred at 30 and stripe 15 at -30; Mathf.Max keeps strips at least
        // 1 unit tall.
        float   stripH = Mathf.Max(1f, size.y / stripes);
        float   topY   = size.y * 0.5f;

        for (int i = 0; i < stripes; i++)
        {

            var wrapGO = new GameObject($"Stripe_{i}", typeof(RectTransform), typeof(CanvasRenderer),
                                        typeof(Image), typeof(RectMask2D));
            wrapGO.transform.SetParent(transform, false);
            var wrapRT = (RectTransform)wrapGO.transform;
            var mask   = wrapGO.GetComponent<Image>();
            mask.color = new Color(1,1,1,0);

            wrapRT.pivot = wrapRT.anchorMin = wrapRT.anchorMax = new Vector2(0.5f,0.5f);
            wrapRT.sizeDelta        = new Vector2(size.x, stripH);
            wrapRT.anchoredPosition = new Vector2(0f, topY - (i + 0.5f) * stripH);


            var innerGO = new GameObject("Inner", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
            innerGO.transform.SetParent(wrapGO.transform, false);
            var innerRT = (RectTransform)innerGO.transform;
            innerRT.pivot = innerRT.anchorMin = innerRT.anchorMax = new Vector2(0.5f,0.5f);
            // The inner copy keeps the full button size and sits on the button's centre, so the mask
            // shows just the matching slice of the image.
            innerRT.sizeDelta = size;
            innerRT.anchoredPosition = new Vector2(0f, -wrapRT.anchoredPosition.y);

            var raw = innerGO.GetComponent<RawImage>();
            raw.texture   = src.texture;
            raw.uvRect    = src.uvRect;
            raw.material  = src.material;
            raw.raycastTarget = false;

            var cg = innerGO.AddComponent<CanvasGroup>();
            cg.alpha = 0f;

            stripRT[i] = innerRT;
            stripCG[i] = cg;
        }
    }

    void Cleanup()
    {
        // Removes only children whose names start with Stripe_, leaving the button's other
        // children alone.
        for (int i = transform.childCount - 1; i >= 0; i--)
            if (transform.GetChild(i).name.StartsWith("Stripe_"))
                Destroy(transform.GetChild(i).gameObject);
    }


    public void OnPointerEnter(PointerEventData e) { hovered = true; }
    public void OnPointerExit(PointerEventData e)  { hovered = false; }


    void Update()
    {
        if (stripRT == null) return;

        if (!hovered)
        {
            for (int i = 0; i < stripes; i++)
            {
                stripRT[i].anchoredPosition = new Vector2(0f, stripRT[i].anchoredPosition.y);
                stripCG[i].alpha = 0f;
            }
            return;
        }

        // Adding i to the phase gives each stripe its own offset, up to maxStripOffsetX; which
        // stripes are active is rerolled every frame, each with chance activeStripePercent.
        float t = Time.time * frequency;
        for (int i = 0; i < stripes; i++)
        {
            bool on = Random.value < activeStripePercent;
            float xOff = on ? Mathf.Sin(t + i) * maxStripOffsetX : 0f;
            stripRT[i].anchoredPosition = new Vector2(xOff, stripRT[i].anchoredPosition.y);
            stripCG[i].alpha = on ? stripeAlpha : 0f;
        }
    }
}
