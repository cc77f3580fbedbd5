/*
 * Fills a resolution dropdown from the display's modes, loads the saved resolution, fullscreen and
 * volume settings into the UI and applies them. It then saves each later change to PlayerPrefs
 * immediately. Awake runs these steps in a fixed order and attaches the listeners last.
 */
using UnityEngine;
using UnityEngine.Audio;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class SettingsController : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private TMP_Dropdown resolutionDropdown;
    [SerializeField] private Toggle fullscreenToggle;
    [SerializeField] private Slider volumeSlider;

    [SerializeField] private string mixerVolumeParam = "MasterVolume";

    private Resolution[] allResolutions;
    private List<Resolution> filteredResolutions = new List<Resolution>();
    private int currentResolutionIndex = 0;

    private const string PREF_QUALITY = "pref_quality";
    private const string PREF_RESOLUTION = "pref_resolution";
    private const string PREF_FULLSCREEN = "pref_fullscreen";      
    private const string PREF_VOLUME = "pref_volume";

    private void Awake()
    {
        InitResolutionDropdown();
        LoadSettingsToUI();
        ApplyFromUI();
        // Listeners are hooked after the UI is loaded and applied, so setting the controls' values
        // earlier does not call the setters; ApplyFromUI calls them once itself.
        HookUIEvents();
    }

    private void HookUIEvents()
    {
        if (resolutionDropdown != null)
            resolutionDropdown.onValueChanged.AddListener(SetResolution);

        if (fullscreenToggle != null)
            fullscreenToggle.onValueChanged.AddListener(SetFullscreen);

        if (volumeSlider != null)
            volumeSlider.onValueChanged.AddListener(SetVolume);
    }

    private void InitResolutionDropdown()
    {
        if (resolutionDropdown == null) return;
        allResolutions = Screen.resolutions;
        // Collapses modes that share a size into the one with the highest refresh rate, then sorts
        // by width and height; 1920x1080 at 60 Hz and 144 Hz becomes one 144 Hz entry.
        filteredResolutions = allResolutions
            .GroupBy(r => new { r.width, r.height })
            .Select(g => g.OrderByDescending(x => x.refreshRateRatio.value).First())
            .OrderBy(r => r.width)
            .ThenBy(r => r.height)
            .ToList();

        resolutionDropdown.ClearOptions();

        var options = new List<string>();
        for (int i = 0; i < filteredResolutions.Count; i++)
        {
            var res = filteredResolutions[i];
            options.Add($"{res.width}x{res.height}");

            // Marks the entry matching the current screen size as the default; if none matches,
            // index 0 is used.
            if (res.width == Screen.currentResolution.width &&
                res.height == Screen.currentResolution.height)
            {
                currentResolutionIndex = i;
            }
        }

        resolutionDropdown.AddOptions(options);
    }

    private void LoadSettingsToUI()
    {
        int resIndex = PlayerPrefs.GetInt(PREF_RESOLUTION, currentResolutionIndex);
        // Clamps a saved index that may exceed a shorter list on another display; Max keeps the
        // range valid when the list is empty.
        resIndex = Mathf.Clamp(resIndex, 0, Mathf.Max(0, filteredResolutions.Count - 1));

        if (resolutionDropdown != null)
            resolutionDropdown.value = resIndex;

        int fullscreenInt = PlayerPrefs.GetInt(PREF_FULLSCREEN, (Screen.fullScreen ? 1 : 0));
        if (fullscreenToggle != null)
            fullscreenToggle.isOn = (fullscreenInt == 1);

        float vol = PlayerPrefs.GetFloat(PREF_VOLUME, 0.05f);
        vol = Mathf.Clamp01(vol);
        if (volumeSlider != null)
            volumeSlider.value = vol;

        // No control here shows the quality level, so the saved one is applied directly.
        QualitySettings.SetQualityLevel(PlayerPrefs.GetInt(PREF_QUALITY, QualitySettings.GetQualityLevel()));
    }

    private void ApplyFromUI()
    {
        if (fullscreenToggle != null)
            SetFullscreen(fullscreenToggle.isOn);

        if (resolutionDropdown != null)
            SetResolution(resolutionDropdown.value);

        if (volumeSlider != null)
            SetVolume(volumeSlider.value);

    }

    /// <summary>
    /// Applies and saves a quality level chosen elsewhere; LoadSettingsToUI reads the same key on
    /// start.
    /// </summary>
    public void SetQuality(int qualityIndex)
    {
        QualitySettings.SetQualityLevel(qualityIndex);
        PlayerPrefs.SetInt(PREF_QUALITY, qualityIndex);
        PlayerPrefs.Save();
    }

    public void SetResolution(int resolutionIndex)
    {
        if (filteredResolutions == null || filteredResolutions.Count == 0)
            return;

        resolutionIndex = Mathf.Clamp(resolutionIndex, 0, filteredResolutions.Count - 1);

        var res = filteredResolutions[resolutionIndex];
        // Takes fullscreen from the toggle, so the resolution change keeps the mode shown in the
        // UI.
        bool isFullscreen = (fullscreenToggle != null) ? fullscreenToggle.isOn : Screen.fullScreen;

        Screen.SetResolution(res.width, res.height, isFullscreen);

        PlayerPrefs.SetInt(PREF_RESOLUTION, resolutionIndex);
        PlayerPrefs.Save();
    }

    public void SetFullscreen(bool isFullscreen)
    {
        // Re-applies the selected resolution along with the new mode so both change together.
        Screen.fullScreen = isFullscreen;

        // Without a dropdown, the index found for the current screen size is used.
        int resIndex = (resolutionDropdown != null) ? resolutionDropdown.value : currentResolutionIndex;
        resIndex = Mathf.Clamp(resIndex, 0, Mathf.Max(0, filteredResolutions.Count - 1));

        if (filteredResolutions.Count > 0)
        {
            var res = filteredResolutions[resIndex];
            Screen.SetResolution(res.width, res.height, isFullscreen);
        }

        PlayerPrefs.SetInt(PREF_FULLSCREEN, isFullscreen ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetVolume(float value01)
    {
        value01 = Mathf.Clamp01(value01);

        // Volume is applied globally through AudioListener, so every audio source is scaled by it.
        AudioListener.volume = value01; 

        PlayerPrefs.SetFloat(PREF_VOLUME, value01);
        PlayerPrefs.Save();
    }
}
