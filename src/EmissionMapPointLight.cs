/*
 * Creates a child point light whose colour and intensity come from an emission texture. On enable,
 * GetWeightedAverageColor averages the texture's pixels weighted by luminance, caching the result
 * per texture in a static dictionary shared by all instances. The tinted average sets the light's
 * colour and, through its brightest channel, its intensity. EnsureLight builds the child light
 * once and strips the named layer from its culling mask.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using System.Collections.Generic;

public class EmissionMapPointLight : MonoBehaviour
{
    [Header("Emission source")]
    [SerializeField] Texture2D emissionMap;
    [SerializeField] Color emissionTint = Color.white;
    [SerializeField] bool ignoreDarkPixels = true;

    [Header("Light settings")]
    [SerializeField] float intensityMultiplier = 8f;
    [SerializeField] float minIntensity = 0.25f;
    [SerializeField] float range = 6f;
    [SerializeField] Vector3 localOffset = Vector3.zero;
    [SerializeField] LightShadows shadows = LightShadows.None;

    [Header("Exclude self from lighting")]
    [SerializeField] string excludeLayerName = "Enemy";

    [Header("Sampling")]
    [SerializeField] int targetSamples = 4096;

    /// <summary>
    /// Shared by every instance and not cleared here, so each texture is sampled only once.
    /// </summary>
    static readonly Dictionary<Texture2D, Color> AvgCache = new Dictionary<Texture2D, Color>();
    Light _light;

    void OnEnable()
    {
        if (!emissionMap) return;

        Color avg = GetWeightedAverageColor(emissionMap, targetSamples, ignoreDarkPixels) * emissionTint;

        EnsureLight();
        _light.color = new Color(avg.r, avg.g, avg.b, 1f);
        _light.range = range;
        // An average of (0.5,0.2,0.1) gives 0.5 * 8 = 4, while a near-black average is floored at
        // minIntensity.
        _light.intensity = Mathf.Max(minIntensity, avg.maxColorComponent * intensityMultiplier);
        _light.shadows = shadows;

        var urp = _light.GetComponent<UniversalAdditionalLightData>();
        if (urp == null) urp = _light.gameObject.AddComponent<UniversalAdditionalLightData>();

        urp.usePipelineSettings = false;
        _light.shadowBias = 2f;
    }

    void EnsureLight()
    {
        if (_light) return;

        var child = new GameObject("EmissionPointLight");
        child.transform.SetParent(transform, false);
        child.transform.localPosition = localOffset;

        _light = child.AddComponent<Light>();
        _light.type = LightType.Point;

        int layer = LayerMask.NameToLayer(excludeLayerName);
        if (layer >= 0)
            _light.cullingMask &= ~(1 << layer);
        else
            Debug.LogWarning($"EmissionMapPointLight: Layer '{excludeLayerName}' not found. Create it in Tags & Layers.");
    }

    static Color GetWeightedAverageColor(Texture2D tex, int targetSamples, bool ignoreDark)
    {
        if (AvgCache.TryGetValue(tex, out var cached)) return cached;

        var pixels = tex.GetPixels32();
        if (pixels == null || pixels.Length == 0) return Color.black;

        // A 256x256 texture has 65536 pixels; with 4096 target samples, every 16th pixel is read.
        int stride = Mathf.Max(1, pixels.Length / Mathf.Max(1, targetSamples));
        double totalWeight = 0, sumR = 0, sumG = 0, sumB = 0;

        for (int i = 0; i < pixels.Length; i += stride)
        {
            var p = pixels[i];
            double r = p.r / 255.0, g = p.g / 255.0, b = p.b / 255.0;
            // Rec. 709 luminance: pixels below 0.02 are skipped when ignoreDark is set, and
            // brighter pixels pull the average harder.
            double y = 0.2126 * r + 0.7152 * g + 0.0722 * b;
            if (ignoreDark && y < 0.02) continue;

            totalWeight += y;
            sumR += r * y;
            sumG += g * y;
            sumB += b * y;
        }

        // If every sampled pixel was skipped or black, the result is black and the light falls
        // back to minIntensity.
        Color avg = (totalWeight > 0)
            ? new Color((float)(sumR / totalWeight), (float)(sumG / totalWeight), (float)(sumB / totalWeight), 1f)
            : Color.black;

        AvgCache[tex] = avg;
        return avg;
    }
}
