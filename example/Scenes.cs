// Example host: builders for the game's scenes, registered under the names the code loads, each
// holding the objects, components and values that scene holds in the Unity project.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Build;

public static class Scenes
{
    /// <summary>
    /// Each name must match the one the game passes when loading a scene. The main menu's buttons,
    /// for instance, load "upgrades".
    /// </summary>
    public static void Register()
    {
        // Both cutscenes return to MAIN_MENU: the intro after a 5-second clip, the ending after a
        // 6-second one.
        Engine.RegisterScene("INTRO", () => Cutscene("Intro", 5.0, "MAIN_MENU"));
        Engine.RegisterScene("MAIN_MENU", MainMenu);
        Engine.RegisterScene("upgrades", Dungeon.Build);
        Engine.RegisterScene("CombatScene", Combat);
        Engine.RegisterScene("BOSS_CUTSCENE", BossIntro);
        Engine.RegisterScene("ENDING_CUTSCENE", () => Cutscene("Ending", 6.0, "MAIN_MENU"));
    }

    /// <summary>An IntroPlayer with its cover and a VideoPlayer child, going on to nextScene.</summary>
    static void Cutscene(string name, double seconds, string nextScene)
    {
        // A black full-screen cover sits over the video child, and IntroPlayer receives it as its
        // cover.
        var root = Ui(name, null, 1920, 1080);
        var cover = Ui("Cover", root.transform, 1920, 1080);
        cover.Add<Image>().color = Color.black;
        var video = Go("Video", root.transform).Add<VideoPlayer>();
        video.clip = Assets.Video(name, seconds);
        // The video does not start by itself when the player wakes.
        video.playOnAwake = false;
        // IntroPlayer waits 3 seconds after the video ends before moving to nextScene.
        Set(root.Add<IntroPlayer>(), "nextScene", nextScene, "delayAfterEnd", 3f, "cover", cover);
    }

    static void BossIntro()
    {
        // This scene holds only a 3-second clip with playOnAwake off. It has no IntroPlayer and no
        // next scene.
        var video = Go("BossIntro").Add<VideoPlayer>();
        video.clip = Assets.Video("BossIntro", 3.0);
        video.playOnAwake = false;
    }

    static void MainMenu()
    {
        Go("DDOLCleaner").Add<DDOLCleaner>();
        Go("Cursor").Add<CursorManager>();

        var music = Go("MenuMusic");
        var source = music.Add<AudioSource>();
        source.clip = Assets.MenuMusic;
        source.loop = true;
        // The controller is kept so the scene loader can be given it as musicController further
        // down.
        var musicController = Set(music.Add<MenuMusicController>(), "audioSource", source, "fadeDuration", 0.5f);

        var canvas = Ui("Canvas", null, 1920, 1080).transform;
        // The background RawImage is the slideshow's bgA. The three slides differ in shape: wide
        // 192 by 108, 160 by 120, and tall 108 by 192.
        var background = Ui("Background", canvas, 1920, 1080).Add<RawImage>();
        var slideshow = Go("Slideshow", canvas).Add<BackgroundSlideshow>();
        slideshow.bgA = background;
        slideshow.slides = new List<Texture> { BlankTexture(192, 108, Color.blue), BlankTexture(160, 120, Color.green), BlankTexture(108, 192, Color.red) };

        var logo = Ui("Logo", canvas, 600, 200).Add<RawImage>();
        logo.texture = BlankTexture(60, 20, Color.white);
        // The 60 by 20 logo texture fills a 600 by 200 slot, the same 3 to 1 shape, and
        // StripGlitch sits on the same object.
        logo.gameObject.Add<StripGlitch>();

        var logic = Go("MenuLogic");
        // The menu's four logic components share one object. The buttons below call into them
        // through lambdas and method groups.
        var menu = logic.Add<MenuUI>();
        var exit = logic.Add<ExitGame>();
        var panels = logic.Add<MenuPanelController>();
        var loader = logic.Add<SceneLoader>();

        // Both entries set up the game data first, through OnNewGame or OnLoadGame, then fade into
        // the dungeon scene "upgrades".
        MenuButton("NewGame", canvas, "New Game", () => { menu.OnNewGame(); loader.LoadSceneWithFade("upgrades"); });
        var cont = MenuButton("Continue", canvas, "Continue", () => { menu.OnLoadGame(); loader.LoadSceneWithFade("upgrades"); });
        // EnableIfSaveExists is put on the Continue button alone.
        cont.gameObject.Add<EnableIfSaveExists>();
        MenuButton("Settings", canvas, "Settings", panels.OpenSettings);
        MenuButton("Controls", canvas, "Controls", panels.OpenControls);
        MenuButton("Credits", canvas, "Credits", panels.OpenCredits);
        MenuButton("Quit", canvas, "Quit", exit.QuitGame);

        var settingsPanel = Ui("SettingsPanel", canvas, 800, 600);
        // The resolution dropdown starts with no options, while the quality dropdown is given
        // three.
        var resolution = Ui("ResolutionDropdown", settingsPanel.transform).Add<TMP_Dropdown>();
        var fullscreen = Ui("FullscreenToggle", settingsPanel.transform).Add<Toggle>();
        // The third argument of UiSlider is the maximum, so volume runs up to 1.
        var volume = UiSlider("VolumeSlider", settingsPanel.transform, 1f);
        var quality = Ui("QualityDropdown", settingsPanel.transform).Add<TMP_Dropdown>();
        quality.AddOptions(new List<string> { "Low", "Medium", "High" });
        var settings = Set(Go("Settings", canvas).Add<SettingsController>(),
            "resolutionDropdown", resolution, "fullscreenToggle", fullscreen, "volumeSlider", volume);
        // Wired after SettingsController exists, because the listener is that instance's
        // SetQuality. The dropdown passes the chosen index, so 0 means Low.
        quality.onValueChanged.AddListener(settings.SetQuality);
        UiButton("CloseSettings", settingsPanel.transform, "Close", panels.CloseSettings);

        var controlsPanel = Ui("ControlsPanel", canvas, 800, 600);
        Label("ControlsText", controlsPanel.transform, "WASD or arrows: move   E: interact   Escape: pause");
        UiButton("CloseControls", controlsPanel.transform, "Close", panels.CloseControls);

        var creditsPanel = Ui("CreditsPanel", canvas, 800, 600);
        Label("CreditsText", creditsPanel.transform, "Made by the team.");
        UiButton("CloseCredits", creditsPanel.transform, "Close", panels.CloseCredits);
        // The panel controller receives all three panels only after each has been built.
        Set(panels, "settingsPanel", settingsPanel, "controlsPanel", controlsPanel, "creditsPanel", creditsPanel);

        // The fade overlay is the last child made on the canvas: a full-screen black image with a
        // CanvasGroup.
        var fade = Ui("Fade", canvas, 1920, 1080);
        fade.Add<Image>().color = Color.black;
        // The loader fades over 0.8 seconds; the menu music fades over 0.5.
        Set(loader, "fadeGroup", fade.Add<CanvasGroup>(), "fadeDuration", 0.8f, "musicController", musicController);
    }

    /// <summary>A menu button: a RawImage with its texture, the Button and the ButtonGlitcher that uses both.</summary>
    static Button MenuButton(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick)
    {
        // Menu buttons are 320 by 64, showing a gray 32 by 8 texture.
        var go = Ui(name, parent, 320, 64);
        go.Add<RawImage>().texture = BlankTexture(32, 8, Color.gray);
        var button = go.Add<Button>();
        // The click listener is added before ButtonGlitcher, and the text label comes last as a
        // child.
        button.onClick.AddListener(onClick);
        go.Add<ButtonGlitcher>();
        Label("Text", go.transform, label);
        return button;
    }

    static void Combat()
    {
        var root = Ui("Battle", null, 1920, 1080);
        var t = root.transform;

        // Both local helpers parent what they make to the battle root t.
        Slider Bar(string name, float max) => UiSlider(name, t, max);
        Image Portrait(string name) => Ui(name, t, 128, 128).Add<Image>();

        var actionMenu = Ui("ActionMenu", t, 400, 200);
        var attackMenu = Ui("AttackMenu", t, 400, 200);
        var dialog = Ui("DialogPanel", t, 1200, 120);

        // The attack button prefab's three labels are children named AttackNameText,
        // StaminaCostText and DamageText, added before AttackButtonUI.
        var buttonPrefab = Engine.Prefab("AttackButton");
        buttonPrefab.Add<RectTransform>();
        buttonPrefab.Add<Image>();
        buttonPrefab.Add<Button>();
        Label("AttackNameText", buttonPrefab.transform, "");
        Label("StaminaCostText", buttonPrefab.transform, "");
        Label("DamageText", buttonPrefab.transform, "");
        buttonPrefab.Add<AttackButtonUI>();

        var system = root.Add<BattleSystem>();
        var ui = root.Add<BattleUI>();
        // The health bars go up to 100 and the stamina bar to 10, matching the Hero's max health
        // and stamina.
        Set(ui,
            "enemyNameText", Label("EnemyName", t, ""), "enemyHealthBar", Bar("EnemyHealthBar", 100), "enemyHealthText", Label("EnemyHealth", t, ""),
            "enemySprite", Portrait("EnemyPortrait"),
            "playerNameText", Label("PlayerName", t, ""), "playerHealthBar", Bar("PlayerHealthBar", 100), "playerHealthText", Label("PlayerHealth", t, ""),
            "playerStaminaBar", Bar("PlayerStaminaBar", 10), "playerSTAText", Label("PlayerStamina", t, ""), "playerSprite", Portrait("PlayerPortrait"),
            "actionMenuPanel", actionMenu,
            "attackButton", UiButton("Attack", actionMenu.transform, "Attack"), "defendButton", UiButton("Defend", actionMenu.transform, "Defend"),
            "itemButton", UiButton("Item", actionMenu.transform, "Item"), "fleeButton", UiButton("Flee", actionMenu.transform, "Flee"),
            "attackMenuPanel", attackMenu, "attackDisplayContainer", Ui("AttackDisplay", attackMenu.transform).transform, "attackButtonPrefab", buttonPrefab,
            "backFromAttackButton", UiButton("BackFromAttack", attackMenu.transform, "Back"),
            "leftArrowButton", UiButton("LeftArrow", attackMenu.transform, "<"), "rightArrowButton", UiButton("RightArrow", attackMenu.transform, ">"),
            "pageIndicatorText", Label("PageIndicator", attackMenu.transform, ""),
            "backFromItemButton", UiButton("BackFromItem", t, "Back"),
            "dialogPanel", dialog, "dialogText", Label("DialogText", dialog.transform, ""));
        // Only the attack menu starts hidden; the action menu stays visible.
        attackMenu.SetActive(false);

        var upgrades = Ui("UpgradeSelection", t, 1200, 600);
        var choicePrefab = Engine.Prefab("UpgradeChoice");
        choicePrefab.Add<RectTransform>();
        choicePrefab.Add<Image>();
        choicePrefab.Add<Button>();
        Label("Label", choicePrefab.transform, "");
        var cardPrefab = Engine.Prefab("SlotCard");
        cardPrefab.Add<RectTransform>();
        var cardImage = cardPrefab.Add<Image>();
        cardPrefab.Add<Button>();
        // The card's background is the Image on the card itself.
        Set(cardPrefab.Add<EquippedUpgradeCardUI>(), "background", cardImage, "nameText", Label("Name", cardPrefab.transform, ""));
        var selection = Set(upgrades.Add<UpgradeSelectionUI>(),
            "choicesContainer", Ui("Choices", upgrades.transform).transform, "slotsContainer", Ui("Slots", upgrades.transform).transform,
            "choiceButtonPrefab", choicePrefab.GetComponent<Button>(), "equippedCardPrefab", cardPrefab.GetComponent<EquippedUpgradeCardUI>(),
            "skipButton", UiButton("Skip", upgrades.transform, "Skip"), "hintText", Label("Hint", upgrades.transform, ""));
        // BattleSystem is wired only after both BattleUI and UpgradeSelectionUI exist.
        upgrades.SetActive(false);
        Set(system, "battleUI", ui, "upgradeSelectionUI", selection);

        var inventory = Ui("Inventory", t, 400, 400);
        var panel = Ui("InventoryPanel", inventory.transform, 400, 400);
        var itemPrefab = Engine.Prefab("ItemButton");
        itemPrefab.Add<RectTransform>();
        itemPrefab.Add<Image>();
        itemPrefab.Add<Button>();
        Label("Label", itemPrefab.transform, "");
        // The inventory prefab is handed over as its Button, the same way the upgrade choice
        // prefab is.
        Set(inventory.Add<InventoryUI>(), "panel", panel, "itemListContainer", Ui("ItemList", panel.transform).transform,
            "itemButtonPrefab", itemPrefab.GetComponent<Button>());

        // TempCombatController sits on its own object outside the battle canvas.
        Go("TempCombatController").Add<TempCombatController>();
    }
}
