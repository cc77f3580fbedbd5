/*
 * Exercises the front end from the intro video through the main menu: skipping the intro, starting
 * a new game, the panels, settings that apply and persist at once, and the animated background.
 * Tests start from Play.Start or Play.Menu, drive UI controls by object name through Host.Click
 * and Host.SetValue, and advance time with Engine.Run. Scene names such as INTRO, MAIN_MENU and
 * upgrades are compared as literal strings.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class MenuTests
{
    [Fact]
    public void Job01_IntroPlaysThenLoadsTheMenuAfterTheDelay()
    {
        Play.Start();
        Engine.Frame();
        var video = Object.FindFirstObjectByType<VideoPlayer>();
        Assert.True(video.isPrepared && video.isPlaying);
        Assert.Null(Play.Find("Cover"));
        // At 5.5 s the intro is still showing and by 8.5 s the menu has loaded, which brackets the
        // delay before the automatic switch.
        Engine.Run(5.5f);
        Assert.Equal("INTRO", Play.ActiveScene);
        Engine.Run(3f);
        Assert.Equal("MAIN_MENU", Play.ActiveScene);
    }

    [Fact]
    public void Job01_ReturnSkipsTheIntroAndLoadsTheMenuOnce()
    {
        Play.Start();
        Engine.PressKey(KeyCode.Return);
        Engine.Frame();
        Assert.Equal("MAIN_MENU", Play.ActiveScene);
        var menu = Play.Find("MenuLogic");
        Engine.Run(10f);
        // The same MenuLogic object ten seconds later shows that the delayed load did not fire a
        // second time after the skip.
        Assert.Same(menu, Play.Find("MenuLogic"));
    }

    [Fact]
    public void Job02_NewGameFadesOutTheMenuAndLoadsTheDungeon()
    {
        Play.Menu();
        Assert.False(Play.Find("Continue").GetComponent<Button>().interactable);
        var fade = Play.Find("Fade").GetComponent<CanvasGroup>();
        var music = Play.Find("MenuMusic").GetComponent<AudioSource>();
        Host.Click("NewGame");
        Assert.Equal(StartMode.NewGame, GameStartContext.Mode);
        // Time is frozen here, so the fade still reaching about half at 0.4 s shows that it runs
        // on unscaled time.
        Time.timeScale = 0f;
        Engine.Run(0.4f);
        Assert.InRange(fade.alpha, 0.4f, 0.6f);
        Time.timeScale = 1f;
        Engine.Run(0.6f);
        // Comparing with == null holds for a destroyed Unity object, so this checks that the menu
        // music was destroyed.
        Assert.True(music == null);
        Play.RunUntil(() => SaveManager.Instance != null && SaveManager.Instance.HasSave());
        Assert.Equal("upgrades", Play.ActiveScene);

        UnityEngine.SceneManagement.SceneManager.LoadScene("MAIN_MENU");
        Engine.Run(0.5f);
        // Returning to the menu destroys the in-game singletons, and the save written by New Game
        // makes Continue usable.
        Assert.True(Player.Instance == null && SaveManager.Instance == null);
        Assert.True(Play.Find("Continue").GetComponent<Button>().interactable);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void Job03_PanelsOpenAndEscapeClosesThemAll()
    {
        Play.Menu();
        Assert.Null(Play.Find("SettingsPanel"));
        Host.Click("Settings");
        Host.Click("Credits");
        Assert.NotNull(Play.Find("SettingsPanel"));
        Assert.NotNull(Play.Find("CreditsPanel"));
        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.Null(Play.Find("SettingsPanel"));
        Assert.Null(Play.Find("CreditsPanel"));
        Host.Click("Controls");
        Host.Click("CloseControls");
        Assert.Null(Play.Find("ControlsPanel"));
        Host.Click("Quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void Job04_SettingsAreListedAppliedAndSavedAtOnce()
    {
        Play.Menu();
        Host.Click("Settings");
        var resolutions = Play.Find("ResolutionDropdown").GetComponent<TMP_Dropdown>();
        Assert.Equal(new[] { "800x600", "1280x720", "1920x1080" }, resolutions.options.ConvertAll(o => o.text));
        Assert.Equal(2, resolutions.value);
        // The last resolution index is selected and volume starts at 0.05.
        Assert.Equal(0.05f, AudioListener.volume, 3);

        Host.SetValue("VolumeSlider", "0.5");
        Host.SetValue("FullscreenToggle", "false");
        Host.SetValue("ResolutionDropdown", "0");
        Host.SetValue("QualityDropdown", "2");
        Assert.Equal(0.5f, AudioListener.volume);
        Assert.False(Screen.fullScreen);
        Assert.Equal(800, Screen.currentResolution.width);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        // Each setting applies as soon as it changes, and quality is also written to PlayerPrefs
        // under pref_quality.
        Assert.Equal(2, PlayerPrefs.GetInt("pref_quality", 0));

        // Restarting and skipping the intro with Return reloads the menu, and the controls then
        // show the stored values while the engine settings still match them.
        Host.Start();
        Engine.PressKey(KeyCode.Return);
        Engine.Run(0.1f);
        Host.Click("Settings");
        Assert.Equal(0, Play.Find("ResolutionDropdown").GetComponent<TMP_Dropdown>().value);
        Assert.False(Play.Find("FullscreenToggle").GetComponent<Toggle>().isOn);
        Assert.Equal(0.5f, Play.Find("VolumeSlider").GetComponent<Slider>().value);
        Assert.Equal(0.5f, AudioListener.volume);
        Assert.False(Screen.fullScreen);
        Assert.Equal(800, Screen.currentResolution.width);
    }

    [Fact]
    public void Job05_SlideshowCrossfadesAndTheGlitchesBurstAndSettle()
    {
        Play.Menu();
        var slideshow = Object.FindFirstObjectByType<BackgroundSlideshow>();
        var front = slideshow.bgA;
        var overlay = front.transform.Find("BG_Overlay").GetComponent<RawImage>();
        Assert.Same(slideshow.slides[0], front.texture);
        // By 5.3 s the second slide fully covers the first on the overlay, and the front image is
        // transparent.
        Engine.Run(4f + 1.2f + 0.1f);
        Assert.Same(slideshow.slides[1], overlay.texture);
        Assert.Equal(1f, overlay.color.a);
        Assert.Equal(0f, front.color.a);
        Assert.Equal(160f / 120f, overlay.GetComponent<AspectRatioFitter>().aspectRatio, 3);

        var logo = (RectTransform)Play.Find("Logo").transform;
        bool burst = false;
        // Steps up to 1800 frames until the logo first leaves its rest position, which marks a
        // glitch burst.
        for (int i = 0; i < 60 * 30 && !burst; i++) { Engine.Frame(); burst = logo.anchoredPosition != Vector2.zero; }
        Assert.True(burst);
        Engine.Run(3f);
        // Within 3 s of a burst, the logo settles back to within 0.5 of zero.
        Assert.True(logo.anchoredPosition.magnitude < 0.5f);

        Host.Hover("NewGame");
        var stripes = Play.Find("NewGame").GetComponentsInChildren<CanvasGroup>();
        Engine.Run(0.2f);
        Assert.Contains(stripes, s => s.alpha > 0f);
        // Each stripe's y plus its parent's y is zero, so the stripes stay level with the button's
        // row.
        Assert.All(stripes, s => Assert.Equal(0f, ((RectTransform)s.transform).anchoredPosition.y + ((RectTransform)s.transform.parent).anchoredPosition.y, 3));
        Host.Hover("Continue");
        // Hovering another button clears this button's stripes at once, without running any
        // frames.
        Assert.All(stripes, s => Assert.Equal(0f, s.alpha));
    }
}
