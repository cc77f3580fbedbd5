// Example host: the dungeon scene ("upgrades"): the level generator with its prefabs, the player, the
// camera, the managers kept across scenes, the puzzle panels, the HUD with minimap and pause menu,
// and the sound.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class Dungeon
{
    /// <summary>
    /// Every enemy and boss built through Enemy() is put on this layer.
    /// </summary>
    public const int EnemyLayer = 8;

    public static void Build()
    {
        // Names the layer before any object is placed on it.
        LayerMask.SetLayerName(EnemyLayer, "Enemy");

        // The player is built first, because the GameInput link and the camera's follow target
        // both need it.
        var player = Player();
        var input = Go("GameInput").Add<GameInput>();
        // Set writes fields by name. Here the Player component's gameInput field receives the
        // GameInput just made.
        Set(player.GetComponent<Player>(), "gameInput", input);

        // The camera starts 10 units up and 20 back from the origin; the player stands at (0, 1,
        // 0).
        var camera = Go("Main Camera", null, new Vector3(0, 10, -20));
        camera.tag = "MainCamera";
        camera.Add<Camera>();
        Set(camera.Add<CameraFollow>(), "player", player.transform);

        Go("BattleTransitionManager").Add<BattleTransitionManager>();
        Go("SaveManager").Add<SaveManager>();
        Go("UpgradesManager").Add<UpgradesManager>();
        // The same Potion asset appears twice, so the starting list holds two potions and one
        // elixir.
        Go("InventoryManager").Add<InventoryManager>().items = new List<ItemData> { Assets.Potion, Assets.Potion, Assets.Elixir };

        var generator = Go("LevelGenerator").Add<LevelGenerator>();
        // The arguments after the generator are name and value pairs, and each name must match a
        // field of LevelGenerator. Enemy prefabs are the slime, built inline, and the goblin. Boss
        // portals come in the order Golem, then Lich.
        Set(generator,
            "mapWidth", 48, "mapHeight", 48, "roomAttempts", 30, "minRoomSize", 6, "maxRoomSize", 11,
            "itemsToSpawn", 8, "shortcutCount", 2, "maxShortcutDist", 30f,
            "bossRoomWidth", 10, "bossRoomHeight", 10, "bossRoomExtraSpacing", 2,
            "enemiesToSpawn", 6, "enemySpawnCheckRadius", 1.5f,
            "player", player.transform,
            "floorPrefabsClassic", new List<GameObject> { Floor("Floor", new Color(0.5f, 0.45f, 0.4f)), Floor("FloorMoss", new Color(0.3f, 0.5f, 0.3f)), Floor("FloorBoss", new Color(0.5f, 0.2f, 0.2f)) },
            "floorPrefabsSpecial", new List<GameObject> { Floor("FloorRune", new Color(0.3f, 0.3f, 0.8f)) },
            "wallPrefabs", new List<GameObject> { Wall() },
            "doorPrefabs", new List<GameObject> { Door() },
            "doorInteractiblePrefab", DoorSwitch(),
            "itemPrefabs", new List<GameObject> { Pickup("PotionPickup", Color.red), Pickup("ElixirPickup", Color.yellow) },
            "enemyPrefabs", new List<GameObject> { Enemy(Engine.Prefab("Slime"), Assets.Slime, Color.green), Goblin() },
            "bossStairsPrefab", Stairs(),
            "bossPortalPrefabs", new List<GameObject> { Portal("Portal1", Assets.BossGolem), Portal("Portal2", Assets.BossLich) });

        // These come after the generator because the HUD's level text and minimap fog are given a
        // reference to it.
        Minigames();
        Hud(generator, player.transform);

        // Each sound object gets its AudioSource and clip before its controller is added, so the
        // source is already on the object when the controller arrives.
        var ambience = Go("Ambience");
        ambience.Add<AudioSource>().clip = Assets.Ambience;
        ambience.Add<AmbienceController>();
        var music = Go("HUDMusic");
        music.Add<AudioSource>().clip = Assets.HudMusic;
        music.Add<HUDMusic>();
    }

    /// <summary>The components in the order their Awake needs: the stats manager wakes before those that read it.</summary>
    static GameObject Player()
    {
        var go = Go("Player", null, new Vector3(0, 1, 0));
        go.tag = "Player";
        go.Add<Rigidbody>();
        go.Add<AudioSource>();
        // The capsule's center is raised one unit to line up with the body model below, which is
        // also centered at y 1 and is 2 units tall.
        var capsule = go.Add<CapsuleCollider>();
        capsule.center = new Vector3(0, 1, 0);
        // The player's base stats are the Hero asset: 100 health and 10 stamina.
        Set(go.Add<CharacterStatsManager>(), "baseStats", Assets.Hero);
        go.Add<HealthComponent>();
        go.Add<CombatStatsComponent>();
        go.Add<StaminaComponent>();
        go.Add<ExperienceComponent>();
        go.Add<PlayerAttackManager>();
        go.Add<Player>();
        Set(go.Add<PlayerMovement>(), "footstepLoop", Assets.Footsteps);
        // The visible body is a cyan child model, 0.8 by 2 by 0.8, kept apart from the root's
        // collider and rigidbody.
        Model("Body", go.transform, new Vector3(0, 1, 0), new Vector3(0.8f, 2f, 0.8f), Color.cyan);
        return go;
    }

    static GameObject Floor(string name, Color color)
    {
        var prefab = Engine.Prefab(name);
        // Floor tiles are flattened to a fifth of a unit high; only the color tells the variants
        // apart.
        prefab.transform.localScale = new Vector3(1f, 0.2f, 1f);
        return Skin(prefab, color);
    }

    /// <summary>A thin panel three units tall once scaled, so the player's step-up never climbs it.</summary>
    static GameObject Wall()
    {
        var prefab = Engine.Prefab("Wall");
        // The panel is only 0.1 thick along z.
        prefab.transform.localScale = new Vector3(1f, 1.5f, 0.1f);
        return Skin(prefab, new Color(0.35f, 0.3f, 0.3f));
    }

    static GameObject Door()
    {
        var prefab = Engine.Prefab("Door");
        // The door's panel and collider are thin along x, so an offset of one unit on local z
        // moves the door across its own width.
        Set(prefab.Add<DoorController>(), "openOffset", new Vector3(0f, 0f, -1f));
        prefab.Add<BoxCollider>().size = new Vector3(0.1f, 1f, 1f);
        Model("Panel", prefab.transform, Vector3.zero, new Vector3(0.1f, 1f, 1f), new Color(0.4f, 0.25f, 0.1f));
        return prefab;
    }

    /// <summary>The door's interactable: highlighted through its own renderer, with a "Press E" prompt.</summary>
    static GameObject DoorSwitch()
    {
        // The prompt label is a child of this object, so it shares the 0.3 scale set on the root.
        var prefab = Skin(Engine.Prefab("DoorSwitch"), Color.white);
        prefab.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        var prompt = Label("Prompt", prefab.transform, "Press E");
        Set(prefab.Add<Interactable>(), "promptUI", prompt.gameObject);
        return prefab;
    }

    static GameObject Pickup(string name, Color color)
    {
        var prefab = Engine.Prefab(name);
        // The 0.5 cube is raised by half its height, so it rests on the pickup's origin.
        Model("Model", prefab.transform, new Vector3(0, 0.25f, 0), new Vector3(0.5f, 0.5f, 0.5f), color);
        return prefab;
    }

    /// <summary>An enemy with its stats on the enemy layer; it hovers where it spawned, as the generator places it.</summary>
    static GameObject Enemy(GameObject go, CharacterStats stats, Color color)
    {
        // The stats manager is added before health, combat stats and stamina, in the same order as
        // the player. Enemies get no Rigidbody and no ExperienceComponent.
        go.layer = EnemyLayer;
        Set(go.Add<CharacterStatsManager>(), "baseStats", stats);
        go.Add<HealthComponent>();
        go.Add<CombatStatsComponent>();
        go.Add<StaminaComponent>();
        go.Add<Enemy>();
        go.Add<BoxCollider>();
        Model("Body", go.transform, Vector3.zero, Vector3.one, color);
        return go;
    }

    static GameObject Goblin()
    {
        var prefab = Enemy(Engine.Prefab("Goblin"), Assets.Goblin, new Color(0.4f, 0.6f, 0.2f));
        // Only the goblin gets the emission light; the slime is a plain Enemy().
        Set(prefab.Add<EmissionMapPointLight>(), "emissionMap", Assets.GoblinEmission);
        return prefab;
    }

    /// <summary>The stairs' steps sit in a child, since the generator sets the root's scale.</summary>
    static GameObject Stairs()
    {
        var prefab = Engine.Prefab("BossStairs");
        // The steps model is raised 0.25, so the half-unit-high slab sits on the root's origin.
        Model("Steps", prefab.transform, new Vector3(0, 0.25f, 0), new Vector3(3f, 0.5f, 3f), new Color(0.2f, 0.2f, 0.2f));
        return prefab;
    }

    /// <summary>A level's portal brings its boss; the portal is placed at a tenth of its size, so the boss is ten times larger inside it.</summary>
    static GameObject Portal(string name, CharacterStats boss)
    {
        var prefab = Engine.Prefab(name);
        // The gate model is centered at 15, so the 30-tall column runs from 0 to 30 in local
        // space.
        Model("Gate", prefab.transform, new Vector3(0, 15, 0), new Vector3(2f, 30f, 2f), Color.magenta);
        // In world units the boss, at local height 20 with a local scale of 10, comes out at scale
        // 1 and 2 units up once the portal is placed at a tenth.
        var bossGo = Enemy(Go("Boss", prefab.transform, new Vector3(0, 20, 0)), boss, Color.black);
        bossGo.transform.localScale = Vector3.one * 10f;
        return prefab;
    }

    static void Minigames()
    {
        var root = Ui("MinigameManager", null, 1920, 1080);
        var manager = root.Add<MinigameManager>();

        var pipePanel = Ui("PipePanel", root.transform, 600, 600);
        var grid = Ui("Grid", pipePanel.transform, 420, 420);
        // The pipe tile prefab is assembled with its RectTransform first, then the Image and
        // PipeTile.
        var tilePrefab = Engine.Prefab("PipeTile");
        tilePrefab.Add<RectTransform>();
        tilePrefab.Add<Image>();
        tilePrefab.Add<PipeTile>();
        var pipe = pipePanel.Add<PipeMinigameController>();
        // These controller fields are public, so they are assigned directly instead of through
        // Set.
        pipe.gridParent = (RectTransform)grid.transform;
        pipe.tilePrefab = tilePrefab.GetComponent<PipeTile>();
        pipe.straightSprite = BlankSprite("Straight", Color.white);
        pipe.cornerSprite = BlankSprite("Corner", Color.white);
        pipe.crossSprite = BlankSprite("Cross", Color.white);
        // Both arrows are children of the grid, so they share its 420 by 420 space with the tiles.
        pipe.startArrow = (RectTransform)Ui("StartArrow", grid.transform, 32, 32).transform;
        pipe.endArrow = (RectTransform)Ui("EndArrow", grid.transform, 32, 32).transform;
        pipe.quitButton = UiButton("PipeQuit", pipePanel.transform, "Quit");
        pipe.startFlowButton = UiButton("StartFlow", pipePanel.transform, "Start");
        pipe.countdownText = Label("Countdown", pipePanel.transform, "");
        pipe.resultText = Label("PipeResult", pipePanel.transform, "");
        // Each panel is hidden once it is complete. The manager receives both panels only after
        // they are built.
        pipePanel.SetActive(false);

        var switchPanel = Ui("SwitchPanel", root.transform, 600, 300);
        var switchGame = switchPanel.Add<SwitchMinigameController>();
        // Five switch tiles, named Switch1 to Switch5, each 64 by 128.
        var switches = new SwitchTile[5];
        for (int i = 0; i < switches.Length; i++)
        {
            var go = Ui("Switch" + (i + 1), switchPanel.transform, 64, 128);
            var image = go.Add<Image>();
            // Set returns the component it filled, so the same tile is stored in the array and
            // used for the click listener.
            var tile = switches[i] = Set(go.Add<SwitchTile>(), "switchImage", image);
            // Each button calls the OnClick of its own tile, captured per loop pass.
            go.Add<Button>().onClick.AddListener(tile.OnClick);
        }
        switchGame.switches = switches;
        switchGame.quitButton = UiButton("SwitchQuit", switchPanel.transform, "Quit");
        switchGame.resultText = Label("SwitchResult", switchPanel.transform, "");
        switchPanel.SetActive(false);

        manager.pipeMinigamePanel = pipePanel;
        manager.switchMinigamePanel = switchPanel;
    }

    static void Hud(LevelGenerator generator, Transform player)
    {
        var hud = Ui("HUD", null, 1920, 1080).transform;
        // LevelHudUI is given the empty level label and the generator on the HUD root itself.
        Set(hud.gameObject.Add<LevelHudUI>(), "levelText", Label("LevelText", hud, ""), "generator", generator);

        // The minimap image fills its 256 by 256 panel, and the 12 by 12 player icon sits on top
        // of it.
        var minimap = Ui("Minimap", hud, 256, 256);
        var image = Ui("MinimapImage", minimap.transform, 256, 256).Add<RawImage>();
        var icon = Ui("PlayerIcon", minimap.transform, 12, 12);
        icon.Add<Image>();
        // The fog controller sits on a plain child of the HUD and is handed the generator, the
        // player, the minimap root, its RawImage and the icon's transform.
        Set(Go("MinimapFog", hud).Add<MinimapPanelFogController>(),
            "generator", generator, "player", player, "minimapRoot", minimap, "minimapRaw", image, "playerIcon", icon.transform);

        var pausePanel = Ui("PausePanel", hud, 600, 400);
        Label("PausedText", pausePanel.transform, "Paused");
        // The field name is capitalized here, and it must match PauseMenuManager's field exactly.
        var pause = Set(Go("PauseMenu", hud).Add<PauseMenuManager>(), "PauseMenuPanel", pausePanel);
        // The Resume button is made after the manager exists, because its click handler is that
        // instance's ResumeGame.
        UiButton("Resume", pausePanel.transform, "Resume", pause.ResumeGame);
    }
}
