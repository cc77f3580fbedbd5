/*
 * Builds a tile-grid dungeon from a seed, turns it into scene objects, and saves or restores it.
 * GenerateNewLevel carves rooms, a boss room, tree corridors and shortcut loops into map, rings
 * the floor with walls, then instantiates and merges floor and wall meshes. It then raycasts onto
 * that geometry to place items, boss stairs and enemies. Every step shares rooms (index 0 is the
 * start room), bossRoomIndex and levelSeed, which drives both UnityEngine.Random and a per-cell
 * hash. Saving records tiles, rooms and SaveEntity-tagged objects, and BuildFromSave rebuilds from
 * those without rerunning generation.
 */
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;



public class LevelGenerator : MonoBehaviour
{
    /// <summary>
    /// False from ClearOldLevelIfAny until DelayedTeleport or DelayedTeleport_Loaded has finished
    /// placing the player. SaveAfterInit and GenerateNextLevelKeepProgress_Routine wait on it
    /// before applying progress or saving.
    /// </summary>
    public bool IsGenerated { get; private set; }

    /// <summary>
    /// Grid size in tiles. BuildFromSave overwrites both with the saved size, so a loaded level
    /// keeps its own dimensions whatever the inspector says.
    /// </summary>
    [Header("Map Settings")]
    [SerializeField] int mapWidth = 100;
    [SerializeField] int mapHeight = 100;
    /// <summary>
    /// Number of random placements tried. Rejected ones are dropped, so the level holds at most
    /// this many rooms before the boss room is added.
    /// </summary>
    [SerializeField] int roomAttempts = 50;
    /// <summary>
    /// Room sides come from Random.Range with an exclusive upper bound, so with 6 and 15 each side
    /// is 6 to 14 tiles.
    /// </summary>
    [SerializeField] int minRoomSize = 6;
    [SerializeField] int maxRoomSize = 15;
    /// <summary>
    /// Padding in tiles added on every side of a candidate room before the overlap test. With 2,
    /// neighbouring rooms keep at least two empty tiles between them.
    /// </summary>
    [SerializeField] int minRoomSpacing = 2;
    /// <summary>
    /// Length in tiles of the straight stub a corridor runs out of each room before the L-shaped
    /// join.
    /// </summary>
    [SerializeField] int corridorOffset = 3;

    /// <summary>
    /// Target count only: SpawnItems gives up after itemsToSpawn * 50 tries, so fewer items can
    /// appear.
    /// </summary>
    [SerializeField] int itemsToSpawn = 50;
    /// <summary>
    /// Tiles kept free along each room edge when picking item cells. Rooms too narrow for this
    /// margin fall back to using the whole room.
    /// </summary>
    [SerializeField] int itemInnerSpawnMargin = 2;

    /// <summary>
    /// Per floor prefab, the world-space lift that puts its renderer bottom on floorBaselineY.
    /// AutoDetectSizes fills it, and BuildLevel reads it, using zero for any prefab not found here.
    /// </summary>
    private Dictionary<GameObject, float> floorBottomOffsetY = new Dictionary<GameObject, float>();

    [Header("Shortcut Loops")]
    [SerializeField] int shortcutCount = 3;
    /// <summary>
    /// Largest centre-to-centre distance, in tiles, for a shortcut. It is compared against squared
    /// distances, so 40 allows up to 1600.
    /// </summary>
    [SerializeField] float maxShortcutDist = 40f;
    /// <summary>
    /// When set, no shortcut corridor starts or ends in the boss room.
    /// </summary>
    [SerializeField] bool excludeBossFromShortcuts = true;

    [Header("Boss Room")]
    [SerializeField] int bossRoomWidth = 14;
    [SerializeField] int bossRoomHeight = 14;
    /// <summary>
    /// Random positions tried for a new boss room; of those that fit, the one farthest from the
    /// start room wins.
    /// </summary>
    [SerializeField] int bossRoomAttempts = 200;
    /// <summary>
    /// Added to minRoomSpacing when padding boss room candidates, keeping other rooms farther from
    /// it.
    /// </summary>
    [SerializeField] int bossRoomExtraSpacing = 3;

    /// <summary>
    /// Applied directly as the stairs' local scale, not multiplied by worldScale.
    /// </summary>
    [SerializeField] Vector3 bossStairsLocalScale = Vector3.one;

    /// <summary>
    /// One prefab per level. portalIndex selects the one shown on the boss stairs, and the list
    /// length is the number of levels.
    /// </summary>
    [SerializeField] List<GameObject> bossPortalPrefabs = new List<GameObject>();
    [SerializeField] float bossPortalTopOffsetY = 0.1f;
    [SerializeField] Vector3 bossPortalLocalOffset = Vector3.zero;

    [Header("Scaling")]
    [SerializeField] float worldScale = 2f;

    /// <summary>
    /// Extra height above the floor from which the player is dropped into the start room.
    /// </summary>
    [SerializeField] float spawnFallHeight = 5f;
    [SerializeField] float spawnAboveFloorOffset = 0.1f;

    /// <summary>
    /// Next SaveEntity id for generated doors, items, stairs and enemies. It resets to 1 with each
    /// cleared level, so ids are unique only within one level.
    /// </summary>
    int nextEntityId = 1;
    /// <summary>
    /// World size of one tile: cell (x, y) sits at world X = x * tileSizeX and world Z = y *
    /// tileSizeZ. AutoDetectSizes replaces these from the first floor prefab.
    /// </summary>
    float tileSizeX = 1f;
    float tileSizeZ = 1f;
    /// <summary>
    /// Wall depth in world units, used to push wall prefabs against the tile edge that faces the
    /// floor.
    /// </summary>
    float wallThickness = 0.1f;

    /// <summary>
    /// Maps a room index to its chosen classic floor prefab index, so every cell of one room uses
    /// the same floor. It is cleared with the level.
    /// </summary>
    Dictionary<int, int> roomClassicFloorIdx = new Dictionary<int, int>();

    [Header("Player Settings")]
    [SerializeField] Transform player;

    [Header("Prefabs")]
    [SerializeField] List<GameObject> floorPrefabsClassic = new List<GameObject>();
    [SerializeField] List<GameObject> floorPrefabsSpecial = new List<GameObject>();

    [Range(0f, 1f)]
    [SerializeField] float specialFloorChance = 0.05f;

    [SerializeField] bool specialOnlyInRooms = true;
    [SerializeField] bool avoidStartRoomForSpecial = true;
    [SerializeField] bool avoidBossRoomForSpecial = true;
    [SerializeField] bool avoidSpecialNearCorridors = true;
    /// <summary>
    /// Radius of a square neighbourhood in tiles: 1 checks the eight surrounding cells.
    /// </summary>
    [SerializeField, Min(1)] int specialAvoidCorridorRadius = 1;
    /// <summary>
    /// Square radius within which an earlier special floor blocks another one.
    /// </summary>
    [SerializeField, Min(1)] int specialMinDistance = 2;

    [SerializeField] List<GameObject> wallPrefabs;
    [SerializeField] List<GameObject> doorPrefabs;
    [SerializeField] GameObject doorInteractiblePrefab;
    [SerializeField] List<GameObject> itemPrefabs;
    [SerializeField] List<GameObject> enemyPrefabs;

    [SerializeField] bool avoidBossRoomForItems = true;
    /// <summary>
    /// Half-size in tiles of the square around the boss room centre that is kept free of items; 2
    /// clears a 5 by 5 block.
    /// </summary>
    [SerializeField] int bossStairsItemExcludeRadius = 2;
    /// <summary>
    /// Height of an item's renderer bottom above the floor hit point.
    /// </summary>
    [SerializeField] float itemSpawnYOffset = 0.2f;

    [Header("Enemies")]
    [SerializeField] int enemiesToSpawn = 30;
    /// <summary>
    /// Tiles kept free along each room edge for enemy cells. Rooms too narrow for this margin fall
    /// back to the whole room.
    /// </summary>
    [SerializeField] int enemyInnerMargin = 2;
    [SerializeField] bool avoidStartRoomForEnemies = true;
    [SerializeField] bool avoidBossRoomForEnemies = true;
    /// <summary>
    /// Radius of the free-space sphere tested above each enemy spawn point.
    /// </summary>
    [SerializeField] float enemySpawnCheckRadius = 3f;

    /// <summary>
    /// Values are written to saves as bytes (Empty 0, Floor 1, Wall 2), so reordering them would
    /// change what old saves decode to.
    /// </summary>
    enum Tile { Empty, Floor, Wall }
    Tile[,] map;

    /// <summary>
    /// Undirected room graph built by ConnectRoomsMST and AddShortcuts. adj lists each room's
    /// neighbours and degree counts them, so degree 1 marks a dead-end room.
    /// </summary>
    List<List<int>> adj;
    int[] degree;
    /// <summary>
    /// EdgeKey values of every carved room connection, used to avoid joining the same pair twice.
    /// </summary>
    HashSet<ulong> roomEdges = new HashSet<ulong>();

    /// <summary>
    /// Boss room in tile coordinates. bossRoomIndex is its position in rooms, or -1 when there is
    /// no boss room.
    /// </summary>
    Rect bossRoomRect;
    int bossRoomIndex = -1;

    /// <summary>
    /// Parent of every spawned level object; destroying it removes the whole level.
    /// </summary>
    Transform root;
    List<GameObject> spawnedFloors = new List<GameObject>();
    List<GameObject> spawnedWalls = new List<GameObject>();
    /// <summary>
    /// Room rectangles in tile coordinates with half-open bounds. Index 0 is the start room, and a
    /// newly placed boss room is last.
    /// </summary>
    List<Rect> rooms = new List<Rect>();

    /// <summary>
    /// Zero means GenerateNewLevel draws a fresh seed; any other value reproduces the same layout.
    /// </summary>
    [SerializeField] int levelSeed;
    /// <summary>
    /// World Y at which floor bottoms are placed.
    /// </summary>
    [SerializeField] float floorBaselineY;

    [SerializeField] GameObject bossStairsPrefab;
    [SerializeField] float bossStairsYOffset;

    /// <summary>
    /// Zero-based level index. It picks the portal prefab and drives LevelNumber and IsFinalLevel.
    /// </summary>
    [SerializeField] private int portalIndex;

    [Header("Ending")]
    [SerializeField] string endingCutsceneSceneName = "ENDING_CUTSCENE";

    public int MapWidth => mapWidth;
    public int MapHeight => mapHeight;

    public float TileSizeX => tileSizeX;
    public float TileSizeZ => tileSizeZ;

    /// <summary>
    /// No bounds check: callers must pass x from 0 to MapWidth - 1 and y from 0 to MapHeight - 1.
    /// </summary>
    public bool IsFloor(int x, int y) => map[x, y] == Tile.Floor;
    public bool IsWall(int x, int y) => map[x, y] == Tile.Wall;
    public int PortalIndex => portalIndex;

    public int LevelNumber => portalIndex + 1;
    public int TotalLevels => (bossPortalPrefabs != null) ? bossPortalPrefabs.Count : 0;
    /// <summary>
    /// With three portal prefabs, portalIndex 2 is the final level; with none, no level is final.
    /// </summary>
    public bool IsFinalLevel => (TotalLevels > 0) && (portalIndex >= TotalLevels - 1);

    public string GetLevelLabel()
    {
        if (IsFinalLevel)
            return $"LEVEL: {LevelNumber} (final)";
        return $"LEVEL: {LevelNumber}";
    }

    void Start()
    {
        // Reads the requested start mode once and resets it to Auto, so a later Start without a
        // new request takes the default path below.
        var save = SaveManager.Instance;

        var mode = GameStartContext.Mode;
        GameStartContext.Mode = StartMode.Auto; 

        // For a new game, the save is deleted and the index and seed are reset, so a fresh seed is
        // drawn and the first portal is used.
        if (mode == StartMode.NewGame)
        {
            save?.DeleteSave();
            portalIndex = 0;
            levelSeed = 0;

            GenerateNewLevel();
            StartCoroutine(DelayedTeleport());
            StartCoroutine(SaveAfterInit());
            return;
        }

        if (mode == StartMode.LoadGame)
        {
            // A load falls back to fresh generation when there is no save or the save cannot be
            // read.
            if (save != null && save.HasSave())
            {
                var data = save.Load();
                if (data != null)
                {
                    BuildFromSave(data);
                    StartCoroutine(DelayedTeleport_Loaded(data));
                    return;
                }
            }

            GenerateNewLevel();
            StartCoroutine(DelayedTeleport());
            StartCoroutine(SaveAfterInit());
            return;
        }

        // Any other mode generates with the serialized levelSeed and portalIndex, so a nonzero
        // seed set in the inspector reproduces the same layout.
        GenerateNewLevel();
        StartCoroutine(DelayedTeleport());
        StartCoroutine(SaveAfterInit());
    }


    void Update()
    {
        // Checked every frame: once the player's health reaches zero, the last save is loaded and
        // the level is rebuilt from it.
        if (SaveManager.Instance == null) return;
        if (player != null)
        {
            var hp = player.GetComponent<HealthComponent>();
            if (hp != null && hp.GetCurrentHealth() <= 0)
            {
                var data = SaveManager.Instance.Load();
                if (data != null)
                {
                    BuildFromSave(data);
                    StartCoroutine(DelayedTeleport_Loaded(data));
                }
                return;
            }
        }
    }

    /// <summary>
    /// Steps run in a fixed order. Sizes come before anything that uses tile sizes, and rooms
    /// before the boss room that must avoid them. The tree comes before the shortcuts that need its
    /// degrees, and walls after all carving. Mesh merging comes before the raycasting spawners that
    /// need floor colliders. UnityEngine.Random is seeded once here, so changing the order or
    /// number of random calls changes the layout a given seed produces.
    /// </summary>
    void GenerateNewLevel()
    {
        if (levelSeed == 0)
            levelSeed = System.Environment.TickCount;
        Random.InitState(levelSeed);

        ClearOldLevelIfAny();

        // A fresh root at the world origin. Merged meshes depend on it staying there, because
        // their vertices are in world space.
        root = new GameObject("LEVEL").transform;
        map = new Tile[mapWidth, mapHeight];

        AutoDetectSizes();

        GenerateRooms();
        GenerateBossRoomFixed();

        ConnectRoomsMST();
        AddShortcuts(shortcutCount);

        AddWalls();
        BuildLevel();
        SpawnDoors();

        CombineLevelMeshes();
        // Makes the merged colliders visible to the raycasts in the spawners below.
        Physics.SyncTransforms();

        SpawnItems();
        SpawnBossStairs();

        SpawnEnemies();

        Physics.SyncTransforms();
    }

    /// <summary>
    /// Saves once the first player placement is done. After one end-of-frame and one physics step,
    /// it waits up to one second of unscaled time for the inventory, upgrades and minimap objects.
    /// It then saves whether or not they appeared.
    /// </summary>
    IEnumerator SaveAfterInit()
    {
        while (!IsGenerated) yield return null;
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();

        float t = 0f;
        while (t < 1f)
        {
            bool invReady = InventoryManager.Instance != null;
            bool upgReady = UpgradesManager.Instance != null;
            bool minimapReady = FindFirstObjectByType<MinimapPanelFogController>() != null;

            if (invReady && upgReady && minimapReady) break;

            t += Time.unscaledDeltaTime;
            yield return null;
        }

        yield return null;

        SaveManager.Instance?.Save(CaptureSave());
    }


    /// <summary>
    /// Advances to the next level while keeping player progress. Past the last portal prefab, it
    /// loads the ending scene instead.
    /// </summary>
    public void GenerateNextLevelKeepProgress()
    {
        if (!HasNextPortal())
        {
            PlayEndingCutscene();
            return;
        }


        // Incremented before generation so the new boss stairs carry the next portal prefab.
        portalIndex++;

        // Player stats, upgrades and inventory ids are captured before the new level is built, and
        // reapplied once the player has been placed.
        var progress = new ProgressSnapshot
        {
            playerStats = CapturePlayerStats(),
            upgrades = CaptureUpgrades(),
            inventory = (InventoryManager.Instance != null)
                ? new InventorySave { itemIds = new List<string>() }
                : null
        };

        if (progress.inventory != null)
        {
            foreach (var it in InventoryManager.Instance.items)
            {
                if (it != null && !string.IsNullOrEmpty(it.id))
                    progress.inventory.itemIds.Add(it.id);
            }
        }

        StartCoroutine(GenerateNextLevelKeepProgress_Routine(progress));
    }

    private void PlayEndingCutscene()
    {
        if (!string.IsNullOrWhiteSpace(endingCutsceneSceneName))
            SceneManager.LoadScene(endingCutsceneSceneName);
    }

    /// <summary>
    /// levelSeed is zeroed so GenerateNewLevel draws a new seed. Stored progress is applied only
    /// after IsGenerated turns true. Then the minimap is rebuilt with its explored area cleared,
    /// and the new level is saved.
    /// </summary>
    IEnumerator GenerateNextLevelKeepProgress_Routine(ProgressSnapshot progress)
    {
        levelSeed = 0;
        GenerateNewLevel();
        StartCoroutine(DelayedTeleport());
        while (!IsGenerated) yield return null;

        ApplyInventory(progress.inventory);
        ApplyUpgrades(progress.upgrades);
        ApplyPlayerStats(progress.playerStats);

        FindFirstObjectByType<MinimapPanelFogController>()?.RebuildMap(this, clearExplored: true);

        SaveManager.Instance?.Save(CaptureSave());
    }

    /// <summary>
    /// Holds progress across the regeneration; null members are skipped when applied.
    /// </summary>
    private struct ProgressSnapshot
    {
        public PlayerStatsSave playerStats;
        public UpgradesSave upgrades;
        public InventorySave inventory;
    }

    /// <summary>
    /// Resets every per-level collection and counter. Destroy takes effect at the end of the frame,
    /// so the old objects are still present until then.
    /// </summary>
    void ClearOldLevelIfAny()
    {
        if (root != null) Destroy(root.gameObject);

        spawnedFloors.Clear();
        spawnedWalls.Clear();
        rooms.Clear();
        roomEdges.Clear();
        bossRoomIndex = -1;

        IsGenerated = false;

        roomClassicFloorIdx.Clear();

        nextEntityId = 1;
    }

    /// <summary>
    /// Row-major with x varying fastest: cell (x, y) goes to index y * mapWidth + x, so on a 100 by
    /// 100 map cell (3, 2) is byte 203. ImportTilesFromBytes reads in the same order.
    /// </summary>
    byte[] ExportTilesToBytes()
    {
        var bytes = new byte[mapWidth * mapHeight];
        int k = 0;
        for (int y = 0; y < mapHeight; y++)
            for (int x = 0; x < mapWidth; x++)
                bytes[k++] = (byte)map[x, y];
        return bytes;
    }

    /// <summary>
    /// The saved size replaces the inspector values. The caller checks that bytes holds exactly w *
    /// h entries.
    /// </summary>
    void ImportTilesFromBytes(int w, int h, byte[] bytes)
    {
        mapWidth = w;
        mapHeight = h;

        map = new Tile[mapWidth, mapHeight];
        int k = 0;
        for (int y = 0; y < mapHeight; y++)
            for (int x = 0; x < mapWidth; x++)
                map[x, y] = (Tile)bytes[k++];
    }

    /// <summary>
    /// Builds a GameSave from the current level and player. Doors, items, enemies and boss stairs
    /// are found as SaveEntity components under root, including inactive ones. Rooms are stored
    /// rounded to ints, and the minimap's explored state is added when a fog controller exists.
    /// </summary>
    public GameSave CaptureSave()
    {
        var s = new GameSave();

        s.seed = levelSeed;
        s.mapWidth = mapWidth;
        s.mapHeight = mapHeight;
        s.tiles = ExportTilesToBytes();
        s.worldScale = worldScale;

        s.portalIndex = portalIndex;

        if (player != null)
        {
            s.player = new PlayerSave
            {
                position = player.position,
                rotation = player.rotation,
                hp = 100
            };
        }

        if (InventoryManager.Instance != null)
        {
            s.inventory = new InventorySave();
            foreach (var it in InventoryManager.Instance.items)
            {
                if (it == null) continue;
                if (string.IsNullOrEmpty(it.id)) continue;
                s.inventory.itemIds.Add(it.id);
            }
        }

        if (root != null)
        {
            var entities = root.GetComponentsInChildren<SaveEntity>(true);
            foreach (var e in entities)
            {
                switch (e.type)
                {
                    case SaveEntityType.Door:
                        s.doors.Add(CaptureDoor(e));
                        break;

                    case SaveEntityType.Item:
                        s.items.Add(CaptureItem(e));
                        break;

                    case SaveEntityType.Enemy:
                        s.enemies.Add(CaptureEnemy(e));
                        break;

                    // Only one stairs record is kept; if several objects are marked BossStairs,
                    // the last one found is stored.
                    case SaveEntityType.BossStairs:
                        s.bossStairs = new BossStairsSave
                        {
                            position = e.transform.position,
                            rotation = e.transform.rotation
                        };
                        break;
                }
            }
        }

        s.rooms.Clear();
        foreach (var r in rooms)
        {
            s.rooms.Add(new RoomSave
            {
                x = Mathf.RoundToInt(r.xMin),
                y = Mathf.RoundToInt(r.yMin),
                w = Mathf.RoundToInt(r.width),
                h = Mathf.RoundToInt(r.height)
            });
        }

        s.bossRoomIndex = bossRoomIndex;
        s.bossRoom = new RoomSave
        {
            x = Mathf.RoundToInt(bossRoomRect.xMin),
            y = Mathf.RoundToInt(bossRoomRect.yMin),
            w = Mathf.RoundToInt(bossRoomRect.width),
            h = Mathf.RoundToInt(bossRoomRect.height)
        };

        s.playerStats = CapturePlayerStats();
        s.upgrades = CaptureUpgrades();
        var fog = FindFirstObjectByType<MinimapPanelFogController>();
        if (fog != null)
            s.minimapExplored = fog.ExportMinimapExplored();
        return s;
    }

    DoorSave CaptureDoor(SaveEntity e)
    {
        bool isOpen = false;
        bool isLocked = false;

        return new DoorSave
        {
            id = e.id,
            prefabIndex = e.prefabIndex,
            position = e.transform.position,
            rotation = e.transform.rotation,
            isOpen = isOpen,
            isLocked = isLocked
        };
    }

    ItemSave CaptureItem(SaveEntity e)
    {
        return new ItemSave
        {
            id = e.id,
            prefabIndex = e.prefabIndex,
            position = e.transform.position,
            rotation = e.transform.rotation,
            pickedUp = false
        };
    }

    /// <summary>
    /// An enemy without a HealthComponent is stored with hp 0.
    /// </summary>
    EnemySave CaptureEnemy(SaveEntity e)
    {
        var hp = e.GetComponent<HealthComponent>();
        int curHp = 0;
        if (hp != null) curHp = hp.GetCurrentHealth();

        return new EnemySave
        {
            id = e.id,
            prefabIndex = e.prefabIndex,
            position = e.transform.position,
            rotation = e.transform.rotation,
            hp = curHp,
            isDead = false
        };
    }

    /// <summary>
    /// Returns null without a player; each missing component leaves its fields at their defaults.
    /// </summary>
    PlayerStatsSave CapturePlayerStats()
    {
        if (player == null) return null;

        var s = new PlayerStatsSave();

        var hp = player.GetComponent<HealthComponent>();
        if (hp != null) s.hp = hp.GetCurrentHealth();

        var st = player.GetComponent<StaminaComponent>();
        if (st != null) s.stamina = st.GetCurrentStamina();

        var exp = player.GetComponent<ExperienceComponent>();
        if (exp != null)
        {
            s.level = exp.GetCurrentLevel();
            s.xp = exp.GetCurrentExp();
        }

        return s;
    }

    /// <summary>
    /// Returns null without an UpgradesManager. Null upgrades are skipped, and the rest are stored
    /// by id, name, tier and bonuses.
    /// </summary>
    UpgradesSave CaptureUpgrades()
    {
        var um = UpgradesManager.Instance;
        if (um == null) return null;

        var s = new UpgradesSave();

        foreach (var u in um.Equipped)
        {
            if (u == null) continue;
            s.equipped.Add(new RuntimeUpgradeSave
            {
                id = u.id,
                displayName = u.displayName,
                tier = u.tier,
                bonuses = u.bonuses
            });
        }

        return s;
    }

    /// <summary>
    /// Rebuilds a level from a save without rerunning room generation. Tiles and rooms come from
    /// the save. Floor and wall variants, special floors and door minigames are recomputed through
    /// HashU from the restored seed, tiles and rooms, giving the same choices as when the level was
    /// made. Saved entities are instantiated at their stored transforms, and the player is placed
    /// afterwards by DelayedTeleport_Loaded.
    /// </summary>
    void BuildFromSave(GameSave save)
    {
        levelSeed = save.seed;
        Random.InitState(levelSeed);

        ClearOldLevelIfAny();

        root = new GameObject("LEVEL").transform;

        // A missing or wrongly sized tile array falls back to generating afresh with the saved
        // seed.
        if (save.tiles == null || save.tiles.Length != (save.mapWidth * save.mapHeight))
        {
            GenerateNewLevel();
            return;
        }
        ImportTilesFromBytes(save.mapWidth, save.mapHeight, save.tiles);

        rooms.Clear();
        if (save.rooms != null && save.rooms.Count > 0)
        {
            foreach (var r in save.rooms)
                rooms.Add(new Rect(r.x, r.y, r.w, r.h));
        }

        bossRoomIndex = save.bossRoomIndex;

        bossRoomRect = new Rect(save.bossRoom.x, save.bossRoom.y, save.bossRoom.w, save.bossRoom.h);

        portalIndex = save.portalIndex;

        worldScale = save.worldScale;

        AutoDetectSizes();

        // Saves without any wall tiles get walls added again; saves that carry walls use them as
        // stored.
        bool hasAnyWall = false;
        for (int i = 0; i < save.tiles.Length; i++)
        {
            if (save.tiles[i] == (byte)Tile.Wall)
            {
                hasAnyWall = true;
                break;
            }
        }

        if (!hasAnyWall)
            AddWalls();
        // Doors, items and boss stairs are spawned before merging, which touches only the floor
        // and wall lists. Enemies follow once the merged colliders exist.
        BuildLevel();
        SpawnDoors_FromSave(save);
        SpawnItems_FromSave(save);
        SpawnBossStairs_FromSave(save);


        CombineLevelMeshes();

        SpawnEnemies_FromSave(save);

        Physics.SyncTransforms();

        ApplyInventory(save.inventory);
        ApplyUpgrades(save.upgrades);
        ApplyPlayerStats(save.playerStats);
    }

    /// <summary>
    /// Replaces the inventory with the saved ids, dropping any id ItemDatabase cannot resolve. The
    /// UI is refreshed only when it is open.
    /// </summary>
    void ApplyInventory(InventorySave invSave)
    {
        if (invSave == null) return;
        if (InventoryManager.Instance == null) return;

        var inv = InventoryManager.Instance;

        inv.items.Clear();

        foreach (var id in invSave.itemIds)
        {
            var item = ItemDatabase.GetById(id); 
            if (item != null)
                inv.items.Add(item);
        }

        if (InventoryUI.Instance != null && InventoryUI.Instance.IsOpen)
            InventoryUI.Instance.RequestRefresh();
    }

    /// <summary>
    /// Clears all equipped upgrades and re-equips each saved one through TryEquip; entries without
    /// bonuses are skipped.
    /// </summary>
    void ApplyUpgrades(UpgradesSave s)
    {
        if (s == null) return;

        var um = UpgradesManager.Instance;
        if (um == null) return;

        um.ClearAll();

        foreach (var us in s.equipped)
        {
            if (us == null || us.bonuses == null) continue;

            var ru = new RuntimeUpgrade(us.tier, us.bonuses, us.displayName);
            ru.id = us.id;

            um.TryEquip(ru);
        }
    }

    /// <summary>
    /// Experience is set first. Health and stamina then take the same level before their current
    /// values are set, because the maximums depend on level. The combat stats take it too.
    /// </summary>
    void ApplyPlayerStats(PlayerStatsSave s)
    {
        if (s == null) return;
        if (player == null) return;

        var exp = player.GetComponent<ExperienceComponent>();
        if (exp != null)
        {
            exp.SetLevelAndExp(s.level, s.xp);
        }

        var hp = player.GetComponent<HealthComponent>();
        if (hp != null)
        {
            hp.SetLevel(s.level);
            hp.SetCurrentHealth(s.hp);
        }

        var st = player.GetComponent<StaminaComponent>();
        if (st != null)
        {
            st.SetLevel(s.level);
            st.SetCurrentStamina(s.stamina);
        }

        player.GetComponent<CombatStatsComponent>()?.SetLevel(s.level);
    }



    /// <summary>
    /// Restores the saved player transform. The body is made kinematic and its velocities are
    /// zeroed for one physics step so that it does not keep moving or fall while being moved.
    /// IsGenerated is set only once the player has been placed, as in DelayedTeleport.
    /// </summary>
    IEnumerator DelayedTeleport_Loaded(GameSave save)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();

        if (player != null && save != null && save.player != null)
        {
            var rb = player.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            player.position = save.player.position;
            player.rotation = save.player.rotation;

            Physics.SyncTransforms();
            yield return new WaitForFixedUpdate();

            if (rb != null) rb.isKinematic = false;
        }

        // Also reached when there is no player or no saved transform, so coroutines waiting on
        // IsGenerated do not wait forever.
        IsGenerated = true;
    }



    /// <summary>
    /// Doors are restored from their saved transforms. The minigame type is worked out again from
    /// the seed and the cell the door was generated for: the world position less the half tile it
    /// was placed off that cell, along the door's facing.
    /// </summary>
    void SpawnDoors_FromSave(GameSave save)
    {
        if (save == null || save.doors == null) return;

        foreach (var d in save.doors)
        {
            // Indexes refer to doorPrefabs in the order it had when saved; out-of-range entries
            // are skipped.
            if (d.prefabIndex < 0 || d.prefabIndex >= doorPrefabs.Count) continue;

            var door = Instantiate(doorPrefabs[d.prefabIndex], d.position, d.rotation, root);
            door.transform.localScale = Vector3.one * worldScale;

            var se = door.AddComponent<SaveEntity>();
            se.id = d.id;
            se.prefabIndex = d.prefabIndex;
            se.type = SaveEntityType.Door;

            var dc = door.GetComponent<DoorController>();

            if (doorInteractiblePrefab != null)
            {
                var marker = Instantiate(doorInteractiblePrefab, door.transform);
                marker.transform.localPosition = Vector3.zero;

                var link = marker.GetComponent<Interactable>();

                // A door saved from cell (10, 5) facing +X with tileSizeX 2 was placed at x 21 by
                // PlaceDoorAt, and 21 / 2 - 0.5 rounds back to 10. The tile sizes must match those
                // at save time, which holds while the floor prefab and worldScale are unchanged.
                Vector3 facing = d.rotation * Vector3.right;
                int cellX = Mathf.RoundToInt(d.position.x / tileSizeX - facing.x / 2f);
                int cellY = Mathf.RoundToInt(d.position.z / tileSizeZ - facing.z / 2f);

                if (link != null)
                {
                    link.SetMinigameType(PickMinigameTypeFromSeed(cellX, cellY));
                    link.LinkedDoor = dc;
                }
            }
        }
    }

    void SpawnItems_FromSave(GameSave save)
    {
        if (save == null || save.items == null) return;

        foreach (var it in save.items)
        {
            // Picked-up items are not recreated. The rest reappear at their saved transform
            // without the floor alignment used during generation.
            if (it.pickedUp) continue;
            if (it.prefabIndex < 0 || it.prefabIndex >= itemPrefabs.Count) continue;

            var go = Instantiate(itemPrefabs[it.prefabIndex], it.position, it.rotation, root);
            var se = go.AddComponent<SaveEntity>();
            se.id = it.id;
            se.prefabIndex = it.prefabIndex;
            se.type = SaveEntityType.Item;
        }
    }

    void SpawnEnemies_FromSave(GameSave save)
    {
        if (save == null || save.enemies == null) return;

        foreach (var en in save.enemies)
        {
            if (en.isDead) continue;
            if (en.prefabIndex < 0 || en.prefabIndex >= enemyPrefabs.Count) continue;

            var go = Instantiate(enemyPrefabs[en.prefabIndex], en.position, en.rotation, root);
            var hp = go.GetComponent<HealthComponent>();
            // Saved health replaces the prefab's starting value.
            if (hp != null) hp.SetCurrentHealth(en.hp);
            var se = go.AddComponent<SaveEntity>();
            se.id = en.id;
            se.prefabIndex = en.prefabIndex;
            se.type = SaveEntityType.Enemy;
        }
    }

    void SpawnBossStairs_FromSave(GameSave save)
    {
        if (save?.bossStairs == null) return;
        if (bossStairsPrefab == null) return;

        var go = Instantiate(bossStairsPrefab, save.bossStairs.position, save.bossStairs.rotation, root);
        go.transform.localScale = bossStairsLocalScale;

        SpawnPortalOnBossStairs(go);

        var se = go.AddComponent<SaveEntity>();
        // Restored stairs take a fixed id instead of one from nextEntityId.
        se.id = 999999;
        se.prefabIndex = 0;
        se.type = SaveEntityType.BossStairs;
    }

    /// <summary>
    /// Moves the player to the start room after one end-of-frame and one physics step. Collisions
    /// and the collider are off while the body is moved, then turned back on after one more physics
    /// step. IsGenerated is set last, including when the player exists but there is no start room.
    /// </summary>
    IEnumerator DelayedTeleport()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();

        if (player == null) yield break;

        var rb = player.GetComponent<Rigidbody>();
        var col = player.GetComponent<Collider>();

        if (rb != null)
        {
            rb.isKinematic = true;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.detectCollisions = false;
        }

        if (col != null) col.enabled = false;

        TeleportPlayerToStart();

        Physics.SyncTransforms();
        yield return new WaitForFixedUpdate();

        if (col != null) col.enabled = true;

        if (rb != null)
        {
            rb.detectCollisions = true;
            rb.isKinematic = false;
        }

        IsGenerated = true;
    }


    /// <summary>
    /// Casts down from y 100 over the centre of rooms[0] and places the player above the hit. For a
    /// hit at y 0, a collider half-height of 1, an offset of 0.1 and a fall height of 5, the target
    /// is y 6.1. Nothing moves when there are no rooms or the ray misses.
    /// </summary>
    void TeleportPlayerToStart()
    {
        if (player == null) return;

        if (rooms == null || rooms.Count == 0)
        {
            return;
        }

        Rect startRoom = rooms[0];
        Vector2 c = startRoom.center;

        // Room centres are in tiles, so they are scaled by the tile sizes to get world X and Z.
        if (Physics.Raycast(new Vector3(c.x * tileSizeX, 100f, c.y * tileSizeZ), Vector3.down, out RaycastHit hit, 500f))
        {
            float halfHeight = 1.0f;
            var pCol = player.GetComponent<Collider>();
            if (pCol != null)
                halfHeight = pCol.bounds.extents.y;

            Vector3 target = hit.point
                           + Vector3.up * (halfHeight + spawnAboveFloorOffset)
                           + Vector3.up * spawnFallHeight;

            var rb = player.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // The position is set on the body, which is left dynamic with zero velocity.
                rb.isKinematic = false;
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.position = target;
            }
            else
            {
                player.position = target;
            }

            Physics.SyncTransforms();
        }
    }

    /// <summary>
    /// Renderer bounds with min.y -0.25 give 0.25, the lift that puts the model's bottom at zero
    /// before scaling.
    /// </summary>
    float GetBottomAlignOffsetY(GameObject prefab)
    {
        var b = GetModelBounds(prefab);
        return -b.min.y;
    }

    /// <summary>
    /// Measures the first classic floor prefab, or the first special one when there are no classic
    /// ones, and scales it by worldScale to get tile sizes; a 1 by 1 floor at worldScale 2 gives
    /// 2-unit tiles. Wall thickness is the thinner horizontal side of the first wall prefab. Tile
    /// sizes are left unchanged when no floor prefab is available.
    /// </summary>
    void AutoDetectSizes()
    {
        GameObject sample = null;
        if (floorPrefabsClassic != null && floorPrefabsClassic.Count > 0)
            sample = floorPrefabsClassic[0];
        else if (floorPrefabsSpecial != null && floorPrefabsSpecial.Count > 0)
            sample = floorPrefabsSpecial[0];

        if (sample != null)
        {
            var b = GetModelBounds(sample);
            tileSizeX = b.size.x * worldScale;
            tileSizeZ = b.size.z * worldScale;
        }

        if (wallPrefabs.Count > 0)
        {
            var b = GetModelBounds(wallPrefabs[0]);
            wallThickness = Mathf.Min(b.size.x, b.size.z) * worldScale;
        }

        floorBottomOffsetY.Clear();

        // Each prefab is measured once, even if it appears in both lists.
        void CacheList(List<GameObject> list)
        {
            if (list == null) return;
            foreach (var p in list)
            {
                if (p == null) continue;
                if (floorBottomOffsetY.ContainsKey(p)) continue;
                floorBottomOffsetY[p] = GetBottomAlignOffsetY(p) * worldScale;
            }
        }

        CacheList(floorPrefabsClassic);
        CacheList(floorPrefabsSpecial);
    }

    /// <summary>
    /// Tests room rectangles, not tile types. The boss room is in rooms, so its cells count as room
    /// floor.
    /// </summary>
    bool IsRoomFloor(int x, int y)
    {
        foreach (var r in rooms)
        {
            if (x >= r.xMin && x < r.xMax && y >= r.yMin && y < r.yMax)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A cell counts as corridor only when it is floor lying outside every room rectangle.
    /// </summary>
    bool IsCorridorFloor(int x, int y)
    {
        return map[x, y] == Tile.Floor && !IsRoomFloor(x, y);
    }

    /// <summary>
    /// Scans the square of side 2 * radius + 1 around the cell, skipping the cell itself and
    /// anything off the map.
    /// </summary>
    bool IsNearCorridor(int x, int y, int radius)
    {
        for (int oy = -radius; oy <= radius; oy++)
        {
            for (int ox = -radius; ox <= radius; ox++)
            {
                if (ox == 0 && oy == 0) continue;

                int nx = x + ox;
                int ny = y + oy;

                if (nx < 0 || ny < 0 || nx >= mapWidth || ny >= mapHeight) continue;

                if (IsCorridorFloor(nx, ny))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sees only cells already marked in _specialPlaced. BuildLevel fills it scanning x outer and y
    /// inner, so a special floor can block cells that come later in that order, never earlier ones.
    /// </summary>
    bool IsNearSpecialFloor(int x, int y, int radius)
    {
        for (int oy = -radius; oy <= radius; oy++)
        {
            for (int ox = -radius; ox <= radius; ox++)
            {
                if (ox == 0 && oy == 0) continue;

                int nx = x + ox;
                int ny = y + oy;

                if (nx < 0 || ny < 0 || nx >= mapWidth || ny >= mapHeight) continue;

                if (_specialPlaced != null && _specialPlaced[nx, ny])
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first room containing the cell, or -1 for corridors and empty space.
    /// </summary>
    int GetRoomIndexAt(int x, int y)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            var r = rooms[i];
            if (x >= r.xMin && x < r.xMax && y >= r.yMin && y < r.yMax)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Cells outside rooms use index 0, and the boss room uses the last index. Other rooms are
    /// cached on first use. With one or two prefabs the room index is clamped, so with two prefabs
    /// room 0 gets 0 and every other room gets 1. With more, a hash of seed and room index picks
    /// among the middle entries: five prefabs give 1 + h % 3, so 1 to 3.
    /// </summary>
    int GetClassicFloorIndexForCell(int x, int y)
    {
        if (floorPrefabsClassic == null || floorPrefabsClassic.Count == 0)
            return 0;

        int roomIndex = GetRoomIndexAt(x, y);
        if (roomIndex < 0) return 0;

        if (bossRoomIndex >= 0 && roomIndex == bossRoomIndex)
            return floorPrefabsClassic.Count - 1;

        if (roomClassicFloorIdx.TryGetValue(roomIndex, out int idx))
            return idx;

        int n = floorPrefabsClassic.Count;

        int pick;
        if (n <= 2)
        {
            pick = Mathf.Clamp(roomIndex, 0, n - 1);
        }
        else
        {
            uint h = HashU(levelSeed, roomIndex, 0, 3100);
            pick = 1 + (int)(h % (uint)(n - 2));
        }

        roomClassicFloorIdx[roomIndex] = pick;
        return pick;
    }

    /// <summary>
    /// Only room floor qualifies. The start room, the boss room, and cells near corridors or
    /// earlier special floors can each be excluded by their flags. The per-cell hash with salt 9001
    /// decides last. That hash depends only on seed and cell, so the same seed and tiles give the
    /// same pattern on rebuild.
    /// </summary>
    bool ShouldUseSpecialFloor(int x, int y)
    {
        if (floorPrefabsSpecial == null || floorPrefabsSpecial.Count == 0) return false;
        if (map[x, y] != Tile.Floor) return false;

        if (IsCorridorFloor(x, y)) return false;

        int roomIndex = GetRoomIndexAt(x, y);
        bool inRoom = roomIndex >= 0;

        if (specialOnlyInRooms && !inRoom) return false;

        if (avoidStartRoomForSpecial && roomIndex == 0) return false;
        if (avoidBossRoomForSpecial && bossRoomIndex >= 0 && roomIndex == bossRoomIndex) return false;

        if (avoidSpecialNearCorridors && IsNearCorridor(x, y, specialAvoidCorridorRadius))
            return false;

        if (specialMinDistance > 0 && IsNearSpecialFloor(x, y, specialMinDistance))
            return false;

        float r = Hash01(levelSeed, x, y, 9001);
        return r < specialFloorChance;
    }

    /// <summary>
    /// Instantiates a temporary copy to read its renderer bounds; Destroy removes the copy at the
    /// end of the frame. Bounds start as a zero-size box at the copy's position, so the pivot is
    /// always inside. Renderers spanning y 0.1 to 0.3 above a pivot at 0 give min.y 0, not 0.1.
    /// </summary>
    Bounds GetModelBounds(GameObject prefab)
    {
        var inst = Instantiate(prefab);
        var b = new Bounds(inst.transform.position, Vector3.zero);
        foreach (var r in inst.GetComponentsInChildren<Renderer>())
            b.Encapsulate(r.bounds);
        Destroy(inst);
        return b;
    }

    /// <summary>
    /// Tries roomAttempts random rectangles and keeps each one whose padded copy overlaps no
    /// accepted room, filling its cells with Floor. The first accepted room becomes rooms[0], the
    /// start room.
    /// </summary>
    void GenerateRooms()
    {
        for (int i = 0; i < roomAttempts; i++)
        {
            int w = Random.Range(minRoomSize, maxRoomSize);
            int h = Random.Range(minRoomSize, maxRoomSize);

            // x runs from 1 to mapWidth - w - 2, leaving at least one empty column at the low edge
            // and two at the high edge for walls. With mapWidth 100 and w 10, x is at most 88 and
            // the room ends at column 97.
            int x = Random.Range(1, mapWidth - w - 1);
            int y = Random.Range(1, mapHeight - h - 1);

            Rect room = new Rect(x, y, w, h);

            bool overlaps = false;
            // Rect.Overlaps treats touching edges as separate. With spacing 2, a room ending
            // before column 20 lets a new room start no lower than column 22.
            Rect grown = new Rect(
                room.x - minRoomSpacing,
                room.y - minRoomSpacing,
                room.width + minRoomSpacing * 2,
                room.height + minRoomSpacing * 2
            );

            foreach (var existing in rooms)
                if (grown.Overlaps(existing))
                    overlaps = true;

            if (!overlaps)
            {
                rooms.Add(room);

                for (int rx = x; rx < x + w; rx++)
                    for (int ry = y; ry < y + h; ry++)
                        map[rx, ry] = Tile.Floor;
            }
        }
    }

    /// <summary>
    /// Tries bossRoomAttempts positions for a fixed-size room padded by both spacings, and keeps
    /// the free one whose centre is farthest from the start room. If none fits, the existing room
    /// farthest from the start becomes the boss room instead. With only one room, there is no boss
    /// room.
    /// </summary>
    void GenerateBossRoomFixed()
    {
        bossRoomIndex = -1;

        if (rooms.Count == 0)
            return;

        Vector2 startCenter = rooms[0].center;

        Rect bestFree = default;
        float bestDist = -1f;
        bool found = false;

        int bw = bossRoomWidth;
        int bh = bossRoomHeight;

        for (int attempt = 0; attempt < bossRoomAttempts; attempt++)
        {
            int x = Random.Range(1, mapWidth - bw - 1);
            int y = Random.Range(1, mapHeight - bh - 1);

            Rect candidate = new Rect(x, y, bw, bh);

            int pad = Mathf.Max(minRoomSpacing, 0) + Mathf.Max(bossRoomExtraSpacing, 0);
            Rect grown = new Rect(candidate.x - pad, candidate.y - pad, candidate.width + pad * 2, candidate.height + pad * 2);

            bool overlaps = false;
            foreach (var r in rooms)
            {
                if (grown.Overlaps(r))
                {
                    overlaps = true;
                    break;
                }
            }
            if (overlaps)
                continue;

            float d = (candidate.center - startCenter).sqrMagnitude;
            if (d > bestDist)
            {
                bestDist = d;
                bestFree = candidate;
                found = true;
            }
        }

        if (!found)
        {
            float bestDist2 = -1f;
            int bestIdx = -1;

            for (int i = 1; i < rooms.Count; i++)
            {
                float d = (rooms[i].center - startCenter).sqrMagnitude;
                if (d > bestDist2)
                {
                    bestDist2 = d;
                    bestIdx = i;
                }
            }

            if (bestIdx >= 0)
            {
                bossRoomIndex = bestIdx;
                bossRoomRect = rooms[bestIdx];
            }
            return;
        }

        // Added last, so ConnectRoomsMST joins it like any other room.
        rooms.Add(bestFree);
        bossRoomIndex = rooms.Count - 1;
        bossRoomRect = bestFree;

        for (int x = (int)bestFree.xMin; x < (int)bestFree.xMax; x++)
            for (int y = (int)bestFree.yMin; y < (int)bestFree.yMax; y++)
                map[x, y] = Tile.Floor;
    }

    /// <summary>
    /// Casts down onto the boss room centre, ignoring triggers. It then lifts the stairs so their
    /// bounds' bottom sits bossStairsYOffset above the hit. With a hit at 0.5, offset 0 and a
    /// bottom at 0.2, the stairs move up 0.3. A missed ray uses y 0.
    /// </summary>
    void SpawnBossStairs()
    {
        if (bossStairsPrefab == null) return;
        if (bossRoomIndex < 0) return;

        Vector2 cRoom = bossRoomRect.center;
        Vector3 bossPos = new Vector3(cRoom.x * tileSizeX, 100f, cRoom.y * tileSizeZ);

        float topY = 0f;
        if (Physics.Raycast(bossPos, Vector3.down, out RaycastHit hit, 500f, ~0, QueryTriggerInteraction.Ignore))
            topY = hit.point.y;

        Vector3 spawnPos = new Vector3(bossPos.x, topY, bossPos.z);

        var go = Instantiate(bossStairsPrefab, spawnPos, Quaternion.identity, root);
        go.transform.localScale = bossStairsLocalScale;

        Bounds b = GetWorldBounds(go);
        float bottomOffset = topY + bossStairsYOffset - b.min.y;
        go.transform.position += Vector3.up * bottomOffset;

        var se = go.AddComponent<SaveEntity>();
        se.id = nextEntityId++;
        se.prefabIndex = 0;
        se.type = SaveEntityType.BossStairs;

        SpawnPortalOnBossStairs(go);
    }

    GameObject GetCurrentPortalPrefab()
    {
        if (bossPortalPrefabs == null) return null;
        if (portalIndex < 0 || portalIndex >= bossPortalPrefabs.Count) return null;
        return bossPortalPrefabs[portalIndex];
    }

    /// <summary>
    /// With three portal prefabs, indexes 0 and 1 have a next portal and index 2 leads to the
    /// ending.
    /// </summary>
    bool HasNextPortal()
    {
        return bossPortalPrefabs != null && (portalIndex + 1) < bossPortalPrefabs.Count;
    }



    /// <summary>
    /// Adds the portal prefab for portalIndex to the stairs; nothing is added when portalIndex is
    /// past the end of bossPortalPrefabs.
    /// </summary>
    void SpawnPortalOnBossStairs(GameObject stairsGO)
    {
        var portalPrefab = GetCurrentPortalPrefab();
        if (portalPrefab == null || stairsGO == null) return;

        Transform stairsT = stairsGO.transform;
        Transform spawnPoint = stairsT.Find("PortalSpawn");

        Vector3 wPos;

        if (spawnPoint != null)
        {
            wPos = spawnPoint.position;
            wPos += stairsT.TransformVector(bossPortalLocalOffset);
        }
        else
        {
            Bounds b = GetWorldBounds(stairsGO);
            wPos = new Vector3(b.center.x, b.max.y, b.center.z);

            wPos += new Vector3(bossPortalLocalOffset.x, 0f, bossPortalLocalOffset.z);
        }

        wPos += Vector3.up * bossPortalTopOffsetY;

        // The portal is parented to the stairs with a fixed local position, rotation and scale, so
        // it moves and scales with them.
        var portal = GameObject.Instantiate(portalPrefab, stairsGO.transform);
        portal.transform.localPosition = new Vector3(0.0723f, -0.075f, 0f);
        portal.transform.localRotation = Quaternion.identity;
        portal.transform.localScale = new Vector3(0.10f, 0.10f, 0.10f);



    }

    /// <summary>
    /// Uses renderer bounds, else collider bounds, else a zero box at the object's position. Unlike
    /// GetModelBounds, it starts from the first bounds found, so the pivot is not forced inside.
    /// </summary>
    Bounds GetWorldBounds(GameObject go)
    {
        var rends = go.GetComponentsInChildren<Renderer>();
        if (rends != null && rends.Length > 0)
        {
            var b = rends[0].bounds;
            for (int i = 1; i < rends.Length; i++)
                b.Encapsulate(rends[i].bounds);
            return b;
        }

        var cols = go.GetComponentsInChildren<Collider>();
        if (cols != null && cols.Length > 0)
        {
            var b = cols[0].bounds;
            for (int i = 1; i < cols.Length; i++)
                b.Encapsulate(cols[i].bounds);
            return b;
        }

        return new Bounds(go.transform.position, Vector3.zero);
    }

    /// <summary>
    /// The smaller index goes in the high 32 bits, so (5, 2) and (2, 5) give the same key.
    /// </summary>
    ulong EdgeKey(int a, int b)
    {
        int lo = Mathf.Min(a, b);
        int hi = Mathf.Max(a, b);
        return ((ulong)(uint)lo << 32) | (uint)hi;
    }

    bool HasEdge(int a, int b) => roomEdges.Contains(EdgeKey(a, b));

    /// <summary>
    /// Keeps roomEdges, degree and adj in step; call it once per carved connection.
    /// </summary>
    void RegisterEdge(int a, int b)
    {
        roomEdges.Add(EdgeKey(a, b));
        degree[a]++;
        degree[b]++;
        adj[a].Add(b);
        adj[b].Add(a);
    }

    /// <summary>
    /// Grows a spanning tree from room 0 in the manner of Prim's algorithm. Each round joins the
    /// closest pair, by squared centre distance, of one connected and one unconnected room, and
    /// carves a corridor between them. n rooms get n - 1 corridors, and ties keep the first pair
    /// found.
    /// </summary>
    void ConnectRoomsMST()
    {
        roomEdges.Clear();
        adj = new List<List<int>>(rooms.Count);
        degree = new int[rooms.Count];

        for (int i = 0; i < rooms.Count; i++)
            adj.Add(new List<int>());

        // adj and degree are sized before this early return, so later passes can index them even
        // with one room or none.
        if (rooms.Count < 2) return;

        List<int> connected = new List<int> { 0 };
        List<int> unconnected = new List<int>();

        for (int i = 1; i < rooms.Count; i++) unconnected.Add(i);

        while (unconnected.Count > 0)
        {
            float best = float.MaxValue;
            int bestA = -1;
            int bestB = -1;

            foreach (int a in connected)
            {
                foreach (int b in unconnected)
                {
                    float distSq = (rooms[a].center - rooms[b].center).sqrMagnitude;
                    if (distSq < best)
                    {
                        best = distSq;
                        bestA = a;
                        bestB = b;
                    }
                }
            }

            CreateOffsetCorridor(rooms[bestA], rooms[bestB]);

            RegisterEdge(bestA, bestB);

            connected.Add(bestB);
            unconnected.Remove(bestB);
        }
    }

    /// <summary>
    /// Adds up to count loops. Each round takes the dead-end room farthest along the tree from room
    /// 0 and joins it to the nearest room within maxShortcutDist that it is not already joined to.
    /// Every leaf examined is banned afterwards, joined or not, and a skipped boss leaf still uses
    /// up a round.
    /// </summary>
    void AddShortcuts(int count)
    {
        if (rooms.Count < 3) return;
        if (count <= 0) return;

        int start = 0;

        float maxDistSq = maxShortcutDist * maxShortcutDist;

        HashSet<int> bannedLeaves = new HashSet<int>();

        for (int t = 0; t < count; t++)
        {
            int leaf = FindFarthestLeafByGraphDistance(start, bannedLeaves);
            if (leaf < 0) break;

            if (excludeBossFromShortcuts && bossRoomIndex >= 0 && leaf == bossRoomIndex)
            {
                bannedLeaves.Add(leaf);
                continue;
            }

            int best = -1;
            float bestDist = float.MaxValue;

            Vector2 leafCenter = rooms[leaf].center;

            for (int i = 0; i < rooms.Count; i++)
            {
                if (i == leaf) continue;

                if (excludeBossFromShortcuts && bossRoomIndex >= 0 && i == bossRoomIndex)
                    continue;

                if (HasEdge(leaf, i)) continue;

                float d = (leafCenter - rooms[i].center).sqrMagnitude;
                if (d > maxDistSq) continue;

                if (d < bestDist)
                {
                    bestDist = d;
                    best = i;
                }
            }

            bannedLeaves.Add(leaf);

            if (best >= 0)
            {
                CreateOffsetCorridor(rooms[leaf], rooms[best]);
                RegisterEdge(leaf, best);
            }
        }
    }

    /// <summary>
    /// Runs Dijkstra with an O(n^2) scan instead of a heap, weighting each edge by the straight
    /// distance between room centres. It returns the unbanned room with degree 1 and the greatest
    /// finite distance, skipping the start room and, when excluded, the boss room. Returns -1 when
    /// no room qualifies.
    /// </summary>
    int FindFarthestLeafByGraphDistance(int start, HashSet<int> bannedLeaves)
    {
        int n = rooms.Count;
        if (start < 0 || start >= n) return -1;

        float[] dist = new float[n];
        bool[] visited = new bool[n];

        for (int i = 0; i < n; i++)
            dist[i] = float.PositiveInfinity;

        dist[start] = 0f;

        for (int iter = 0; iter < n; iter++)
        {
            int best = -1;
            float bestVal = float.PositiveInfinity;

            for (int i = 0; i < n; i++)
            {
                if (!visited[i] && dist[i] < bestVal)
                {
                    bestVal = dist[i];
                    best = i;
                }
            }

            if (best == -1) break;

            visited[best] = true;

            foreach (int nb in adj[best])
            {
                float w = Vector2.Distance(rooms[best].center, rooms[nb].center);
                float alt = dist[best] + w;

                if (alt < dist[nb])
                    dist[nb] = alt;
            }
        }

        int farthestLeaf = -1;
        float maxDist = -1f;

        for (int i = 0; i < n; i++)
        {
            if (i == start) continue;
            if (degree[i] != 1) continue;

            if (bannedLeaves != null && bannedLeaves.Contains(i)) continue;
            if (excludeBossFromShortcuts && bossRoomIndex >= 0 && i == bossRoomIndex) continue;

            if (float.IsInfinity(dist[i])) continue;

            if (dist[i] > maxDist)
            {
                maxDist = dist[i];
                farthestLeaf = i;
            }
        }

        return farthestLeaf;
    }
    /// <summary>
    /// Each room is left through the side facing the other, on the axis with the larger centre gap
    /// (vertical on ties), at its centre row or column. A stub of corridorOffset tiles runs
    /// outward, and an L joins the stub ends. For room A at (10, 10), size 6 (centre (13, 13)), and
    /// room B centred at (40, 15), A exits at (15, 13). With offset 3, its stub ends at (18, 13).
    /// </summary>
    void CreateOffsetCorridor(Rect roomA, Rect roomB)
    {
        Vector2 a = roomA.center;
        Vector2 b = roomB.center;

        float dx = b.x - a.x;
        float dy = b.y - a.y;

        Vector2 exitA;
        Vector2 exitAout;

        if (Mathf.Abs(dx) > Mathf.Abs(dy))
        {
            float dir = dx > 0 ? 1f : -1f;

            float exitX = dx > 0
                ? roomA.xMax - 1
                : roomA.xMin;

            // The exit cell is the room's own last column, so carving skips it and only the stub
            // outside becomes new floor.
            exitA = new Vector2(exitX, (int)a.y);
            exitAout = exitA + new Vector2(dir * corridorOffset, 0);
        }
        else
        {
            float dir = dy > 0 ? 1f : -1f;

            float exitY = dy > 0
                ? roomA.yMax - 1
                : roomA.yMin;

            exitA = new Vector2((int)a.x, exitY);
            exitAout = exitA + new Vector2(0, dir * corridorOffset);
        }

        Vector2 exitB;
        Vector2 exitBout;

        if (Mathf.Abs(dx) > Mathf.Abs(dy))
        {
            float dir = dx > 0 ? -1f : 1f;

            float exitX = dx > 0
                ? roomB.xMin
                : roomB.xMax - 1;

            exitB = new Vector2(exitX, (int)b.y);
            exitBout = exitB + new Vector2(dir * corridorOffset, 0);
        }
        else
        {
            float dir = dy > 0 ? -1f : 1f;

            float exitY = dy > 0
                ? roomB.yMin
                : roomB.yMax - 1;

            exitB = new Vector2((int)b.x, exitY);
            exitBout = exitB + new Vector2(0, dir * corridorOffset);
        }

        CarveLine(exitA, exitAout);
        CarveLine(exitB, exitBout);

        CarveLShapedCorridor(exitAout, exitBout);
    }

    /// <summary>
    /// Stubs are always axis-aligned, so equal x means a vertical run and anything else a
    /// horizontal run along from.y.
    /// </summary>
    void CarveLine(Vector2 from, Vector2 to)
    {
        int x1 = (int)from.x;
        int y1 = (int)from.y;
        int x2 = (int)to.x;
        int y2 = (int)to.y;

        if (x1 == x2)
            CarveY(Mathf.Min(y1, y2), Mathf.Max(y1, y2), x1);
        else
            CarveX(Mathf.Min(x1, x2), Mathf.Max(x1, x2), y1);
    }

    /// <summary>
    /// One Random.value per corridor picks which leg comes first, so the bend sits at (x2, y1) or
    /// at (x1, y2).
    /// </summary>
    void CarveLShapedCorridor(Vector2 a, Vector2 b)
    {
        int x1 = (int)a.x;
        int y1 = (int)a.y;

        int x2 = (int)b.x;
        int y2 = (int)b.y;

        if (Random.value < 0.5f)
        {
            CarveX(Mathf.Min(x1, x2), Mathf.Max(x1, x2), y1);
            CarveY(Mathf.Min(y1, y2), Mathf.Max(y1, y2), x2);
        }
        else
        {
            CarveY(Mathf.Min(y1, y2), Mathf.Max(y1, y2), x1);
            CarveX(Mathf.Min(x1, x2), Mathf.Max(x1, x2), y2);
        }
    }

    /// <summary>
    /// Inclusive of both ends. Cells off the map are skipped, and room cells are left as they are.
    /// </summary>
    void CarveX(int xStart, int xEnd, int y)
    {
        for (int x = xStart; x <= xEnd; x++)
        {
            if (x >= 0 && x < mapWidth && y >= 0 && y < mapHeight)
            {
                if (!IsRoomFloor(x, y))
                    map[x, y] = Tile.Floor;
            }
        }
    }

    void CarveY(int yStart, int yEnd, int x)
    {
        for (int y = yStart; y <= yEnd; y++)
        {
            if (x >= 0 && x < mapWidth && y >= 0 && y < mapHeight)
            {
                if (!IsRoomFloor(x, y))
                    map[x, y] = Tile.Floor;
            }
        }
    }



    /// <summary>
    /// Flood-fills each connected corridor region through its four neighbours and gathers every
    /// spot where a corridor cell touches room floor. One random candidate per region gets a door.
    /// A corridor joining two rooms, or several corridors that merged, therefore get a single door,
    /// and regions that touch no room get none.
    /// </summary>
    void SpawnDoors()
    {
        bool IsCorridor(int x, int y) =>
            map[x, y] == Tile.Floor && !IsRoomFloor(x, y);

        if (doorPrefabs.Count == 0) return;

        bool[,] visited = new bool[mapWidth, mapHeight];
        Vector2Int[] dirs = {
            new Vector2Int(0,1), new Vector2Int(0,-1),
            new Vector2Int(1,0), new Vector2Int(-1,0)
        };

        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapHeight; y++)
            {
                if (!IsCorridor(x, y) || visited[x, y]) continue;

                var queue = new Queue<Vector2Int>();
                queue.Enqueue(new Vector2Int(x, y));
                visited[x, y] = true;

                List<DoorCandidate> candidates = new();

                while (queue.Count > 0)
                {
                    var cur = queue.Dequeue();

                    foreach (var d in dirs)
                    {
                        int nx = cur.x + d.x;
                        int ny = cur.y + d.y;

                        if (nx < 0 || ny < 0 || nx >= mapWidth || ny >= mapHeight) continue;
                        if (map[nx, ny] != Tile.Floor) continue;

                        if (IsRoomFloor(nx, ny))
                        {
                            // dx and dy point from the room cell toward the corridor cell, e.g.
                            // (1, 0) when the corridor lies to the east.
                            int dx = cur.x - nx;
                            int dy = cur.y - ny;

                            candidates.Add(new DoorCandidate(nx, ny, dx, dy));
                            continue;
                        }

                        if (!visited[nx, ny] && IsCorridor(nx, ny))
                        {
                            visited[nx, ny] = true;
                            queue.Enqueue(new Vector2Int(nx, ny));
                        }
                    }
                }

                if (candidates.Count > 0)
                {
                    var pick = candidates[Random.Range(0, candidates.Count)];
                    PlaceDoorAt(pick.roomX, pick.roomY, pick.dx, pick.dy);
                }
            }
        }
    }

    /// <summary>
    /// A room cell next to a corridor, plus the step toward that corridor.
    /// </summary>
    private struct DoorCandidate
    {
        public int roomX, roomY, dx, dy;
        public DoorCandidate(int rx, int ry, int dx, int dy)
        {
            roomX = rx; roomY = ry; this.dx = dx; this.dy = dy;
        }
    }

    /// <summary>
    /// The lowest bit of a salted hash of seed and room cell picks the type, so SpawnDoors_FromSave
    /// can recompute it from the door's position.
    /// </summary>
    Interactable.MinigameType PickMinigameTypeFromSeed(int x, int y)
    {
        uint hv = HashU(levelSeed, x, y, 7777);
        return ((hv & 1u) != 0u)
            ? Interactable.MinigameType.Switch
            : Interactable.MinigameType.Pipe;
    }

    /// <summary>
    /// Always uses doorPrefabs[0], placed half a tile from the room cell toward the corridor at
    /// height 0.3 * worldScale and turned to face the corridor. With tileSizeX 2, cell (10, 5) and
    /// dx 1, the door sits at x 21.
    /// </summary>
    void PlaceDoorAt(int x, int y, int dx, int dy)
    {
        GameObject doorPrefab = doorPrefabs[0];

        float doorX = x * tileSizeX + dx * tileSizeX / 2f;
        float doorZ = y * tileSizeZ + dy * tileSizeZ / 2f;

        Vector3 doorPos = new Vector3(doorX, 0.3f * worldScale, doorZ);

        Quaternion rot = Quaternion.identity;
        if (dx == 1) rot = Quaternion.Euler(0f, 0f, 0f);
        else if (dx == -1) rot = Quaternion.Euler(0f, 180f, 0f);
        else if (dy == 1) rot = Quaternion.Euler(0f, 270f, 0f);
        else if (dy == -1) rot = Quaternion.Euler(0f, 90f, 0f);

        var door = Instantiate(doorPrefab, doorPos, rot, root);

        var se = door.AddComponent<SaveEntity>();
        se.id = nextEntityId++;
        se.prefabIndex = 0;
        se.type = SaveEntityType.Door;
        door.transform.localScale = Vector3.one * worldScale;

        var dc = door.GetComponent<DoorController>();

        if (doorInteractiblePrefab != null)
        {
            var marker = Instantiate(doorInteractiblePrefab, door.transform);
            marker.transform.localPosition = Vector3.zero;

            var link = marker.GetComponent<Interactable>();
            if (link != null)
            {
                link.LinkedDoor = dc;


                link.SetMinigameType(PickMinigameTypeFromSeed(x, y));
            }
        }
    }

    /// <summary>
    /// Marks every empty cell in the eight-neighbourhood of a floor cell as Wall; including
    /// diagonals closes outer corners. This must run after all carving, because only Empty cells
    /// change.
    /// </summary>
    void AddWalls()
    {
        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapHeight; y++)
            {
                if (map[x, y] != Tile.Floor) continue;

                TryMarkWall(x + 1, y);
                TryMarkWall(x - 1, y);
                TryMarkWall(x, y + 1);
                TryMarkWall(x, y - 1);

                TryMarkWall(x + 1, y + 1);
                TryMarkWall(x + 1, y - 1);
                TryMarkWall(x - 1, y + 1);
                TryMarkWall(x - 1, y - 1);
            }
        }
    }

    void TryMarkWall(int x, int y)
    {
        if (x < 0 || y < 0 || x >= mapWidth || y >= mapHeight) return;
        if (map[x, y] != Tile.Empty) return;
        map[x, y] = Tile.Wall;
    }

    /// <summary>
    /// Mixes seed, cell and a salt into a 32-bit value using wrapping arithmetic. It does not touch
    /// UnityEngine.Random, so choices made with it stay fixed for a seed and cell even when the
    /// random call sequence changes. Different salts keep separate uses independent.
    /// </summary>
    uint HashU(int seed, int x, int y, int salt)
    {
        unchecked
        {
            int h = seed ^ (int)0x9E3779B9;
            h = (h * 397) ^ x;
            h = (h * 397) ^ y;
            h = (h * 397) ^ salt;

            uint uh = (uint)h;
            uh ^= uh >> 16;
            uh *= 0x7feb352d;
            uh ^= uh >> 15;
            uh *= 0x846ca68b;
            uh ^= uh >> 16;
            return uh;
        }
    }

    /// <summary>
    /// Keeps the low 24 bits and divides by 2^24, giving a value in [0, 1); low bits of 0x800000
    /// give 0.5.
    /// </summary>
    float Hash01(int seed, int x, int y, int salt)
    {
        uint uh = HashU(seed, x, y, salt);
        return (uh & 0x00FFFFFF) / 16777216f;
    }

    /// <summary>
    /// Index 0 has weight firstMultiplier, and every other index has weight 1. With count 4 and
    /// multiplier 10, the total is 13: r below 10 gives 0, 10 to 11 gives 1, 11 to 12 gives 2, and
    /// the rest gives 3. A multiplier of 1 makes every index equally likely, and the clamp keeps
    /// values at the very top inside the range.
    /// </summary>
    int PickIndexWeightedFirst(int seed, int x, int y, int count, int salt, float firstMultiplier = 10f)
    {
        if (count <= 0) return 0;
        if (count == 1) return 0;

        float total = firstMultiplier + (count - 1);
        float r = Hash01(seed, x, y, salt) * total;

        if (r < firstMultiplier) return 0;

        int idx = 1 + Mathf.FloorToInt(r - firstMultiplier);
        return Mathf.Clamp(idx, 1, count - 1);
    }



    /// <summary>
    /// Multiplies each axis of the prefab's own local scale by worldScale.
    /// </summary>
    Vector3 WorldScaled(GameObject prefab)
    {
        return Vector3.Scale(prefab.transform.localScale, Vector3.one * worldScale);
    }

    /// <summary>
    /// Cells given a special floor in the current BuildLevel pass. IsNearSpecialFloor uses it to
    /// space special floors apart, and SpawnItems uses it to keep items off them.
    /// </summary>
    bool[,] _specialPlaced;

    /// <summary>
    /// Instantiates one floor or wall object per non-empty cell at (x * tileSizeX, y * tileSizeZ),
    /// scanning x outer and y inner. That order matters because special-floor spacing only looks at
    /// cells already placed. Prefab choices come from hashes of the seed, not from
    /// UnityEngine.Random, so rebuilding from a save repeats them.
    /// </summary>
    void BuildLevel()
    {
        _specialPlaced = new bool[mapWidth, mapHeight];

        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapHeight; y++)
            {
                Vector3 pos = new Vector3(x * tileSizeX, 0f, y * tileSizeZ);

                // ---------------- FLOOR ----------------
                if (map[x, y] == Tile.Floor)
                {
                    bool usesSpecial = ShouldUseSpecialFloor(x, y);

                    if (usesSpecial) _specialPlaced[x, y] = true;

                    GameObject prefab = null;
                    Quaternion floorRot = Quaternion.identity;

                    if (usesSpecial)
                    {
                        var pool = floorPrefabsSpecial;
                        if (pool == null || pool.Count == 0)
                            pool = (floorPrefabsClassic != null && floorPrefabsClassic.Count > 0) ? floorPrefabsClassic : floorPrefabsSpecial;

                        int seedSalt = 1102;
                        int idx = PickIndexWeightedFirst(levelSeed, x, y, pool.Count, seedSalt, 1f);

                        prefab = pool[idx];

                        // Two low hash bits pick a turn of 0, 90, 180 or 270 degrees.
                        int step = (int)(HashU(levelSeed, x, y, 9100) & 3);
                        floorRot = Quaternion.Euler(0f, 90f * step, 0f);
                    }
                    else
                    {
                        // Without classic prefabs, plain cells draw from the special list, where
                        // the first entry is ten times as likely as each other entry.
                        if (floorPrefabsClassic == null || floorPrefabsClassic.Count == 0)
                        {
                            var pool = (floorPrefabsSpecial != null && floorPrefabsSpecial.Count > 0) ? floorPrefabsSpecial : null;
                            if (pool != null && pool.Count > 0)
                            {
                                int seedSalt = 1101;
                                int idx = PickIndexWeightedFirst(levelSeed, x, y, pool.Count, seedSalt, 10f);
                                prefab = pool[idx];
                            }
                        }
                        else
                        {
                            int idx = GetClassicFloorIndexForCell(x, y);
                            idx = Mathf.Clamp(idx, 0, floorPrefabsClassic.Count - 1);
                            prefab = floorPrefabsClassic[idx];
                        }
                    }

                    if (prefab != null)
                    {
                        float yOffset = 0f;
                        float cachedOffset;
                        if (floorBottomOffsetY.TryGetValue(prefab, out cachedOffset))
                            yOffset = cachedOffset;

                        // floorBaselineY plus the cached lift puts the prefab's bottom on the
                        // baseline.
                        Vector3 floorPos =
                            new Vector3(x * tileSizeX, floorBaselineY + yOffset, y * tileSizeZ);

                        GameObject go = Instantiate(prefab, floorPos, floorRot, root);
                        go.transform.localScale = prefab.transform.localScale * worldScale;

                        spawnedFloors.Add(go);
                    }
                }

                // ---------------- WALL ----------------
                if (map[x, y] == Tile.Wall)
                {
                    bool floorN = (y + 1 < mapHeight && map[x, y + 1] == Tile.Floor);
                    bool floorS = (y - 1 >= 0 && map[x, y - 1] == Tile.Floor);
                    bool floorE = (x + 1 < mapWidth && map[x + 1, y] == Tile.Floor);
                    bool floorW = (x - 1 >= 0 && map[x - 1, y] == Tile.Floor);

                    bool wallN = (y + 1 < mapHeight && map[x, y + 1] == Tile.Wall);
                    bool wallS = (y - 1 >= 0 && map[x, y - 1] == Tile.Wall);
                    bool wallE = (x + 1 < mapWidth && map[x + 1, y] == Tile.Wall);
                    bool wallW = (x - 1 >= 0 && map[x - 1, y] == Tile.Wall);

                    // Corners are wall cells with floor on two perpendicular sides. Pillars have
                    // no orthogonal floor but walls on two perpendicular sides, such as the outer
                    // corner of a room that touches floor only diagonally.
                    int floorCount = (floorN ? 1 : 0) + (floorS ? 1 : 0) + (floorE ? 1 : 0) + (floorW ? 1 : 0);

                    bool isCorner =
                        floorCount == 2 &&
                        ((floorN && floorE) || (floorN && floorW) || (floorS && floorE) || (floorS && floorW));

                    bool isVerticalPillar =
                        floorCount == 0 &&
                        ((wallN && wallE) || (wallN && wallW) || (wallS && wallE) || (wallS && wallW));

                    if (isCorner || isVerticalPillar)
                    {
                        // Corners and pillars get a tile-sized cube instead of a wall prefab. It
                        // is centred at 0.3 * worldScale with height 0.6 * worldScale, so its
                        // bottom is at zero; at worldScale 2 it spans y 0 to 1.2. It takes the
                        // first wall prefab's material.
                        GameObject block = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        block.transform.SetParent(root);
                        block.transform.position = pos + new Vector3(0, 0.3f * worldScale, 0);
                        block.transform.localScale = new Vector3(tileSizeX, 0.6f * worldScale, tileSizeZ);

                        if (wallPrefabs.Count > 0)
                        {
                            var src = wallPrefabs[0].GetComponentInChildren<Renderer>();
                            var dst = block.GetComponent<Renderer>();
                            if (src != null && dst != null)
                                dst.sharedMaterial = src.sharedMaterial;
                        }

                        spawnedWalls.Add(block);
                        continue;
                    }

                    Quaternion rot = Quaternion.identity;
                    Vector3 offset = Vector3.zero;

                    // The first orthogonal floor found, checked north, south, east, then west,
                    // decides facing. The wall is pushed to that tile edge less half its
                    // thickness: with tileSizeZ 2 and thickness 0.2, it moves 0.9 north. A wall
                    // with no orthogonal floor that is not a pillar keeps zero offset and no turn.
                    if (floorN)
                    {
                        rot = Quaternion.Euler(0, 180, 0);
                        offset = new Vector3(0f, 0.3f * worldScale, tileSizeZ / 2 - wallThickness / 2);
                    }
                    else if (floorS)
                    {
                        rot = Quaternion.Euler(0, 0, 0);
                        offset = new Vector3(0f, 0.3f * worldScale, -(tileSizeZ / 2 - wallThickness / 2));
                    }
                    else if (floorE)
                    {
                        rot = Quaternion.Euler(0, 270, 0);
                        offset = new Vector3(tileSizeX / 2 - wallThickness / 2, 0.3f * worldScale, 0f);
                    }
                    else if (floorW)
                    {
                        rot = Quaternion.Euler(0, 90, 0);
                        offset = new Vector3(-(tileSizeX / 2 - wallThickness / 2), 0.3f * worldScale, 0f);
                    }

                    int wSeed = 2002;
                    int wIdx = PickIndexWeightedFirst(levelSeed, x, y, wallPrefabs.Count, wSeed, 10f);
                    var wallPrefab = wallPrefabs[wIdx];

                    // The prefab's own rotation is applied after the facing turn.
                    rot *= wallPrefab.transform.localRotation;

                    GameObject wall = Instantiate(wallPrefab, pos + offset, rot, root);
                    wall.transform.localScale = WorldScaled(wallPrefab);

                    spawnedWalls.Add(wall);
                }
            }
        }
    }

    /// <summary>
    /// Merges floors and walls into one object each, with a non-convex mesh collider, and removes
    /// the originals; both lists are empty afterwards.
    /// </summary>
    void CombineLevelMeshes()
    {
        CombineListIntoSingleMesh(spawnedFloors, "COMBINED_FLOORS", addCollider: true, keepOriginalColliders: false);
        CombineListIntoSingleMesh(spawnedWalls, "COMBINED_WALLS", addCollider: true, keepOriginalColliders: false);

        Physics.SyncTransforms();
    }

    /// <summary>
    /// Collects every MeshFilter under the sources and bakes them into world space, leaving out
    /// unreadable meshes, filters without a renderer and null materials. With an override material,
    /// only submesh 0 of each mesh is merged under that one material. Otherwise submeshes are
    /// grouped by material, with one merged mesh per group. Vertices keep world coordinates, which
    /// display correctly because the result sits at root's origin with an identity transform.
    /// </summary>
    GameObject CombineListIntoSingleMesh(
    List<GameObject> sourceObjects,
    string combinedName,
    bool addCollider,
    bool keepOriginalColliders = false,
    Material overrideMaterial = null
)
    {
        if (sourceObjects == null || sourceObjects.Count == 0) return null;

        var filters = new List<MeshFilter>();
        foreach (var go in sourceObjects)
        {
            if (go == null) continue;
            var f = go.GetComponentsInChildren<MeshFilter>();
            if (f != null && f.Length > 0) filters.AddRange(f);
        }
        if (filters.Count == 0) return null;

        if (overrideMaterial != null)
        {
            var combine = new List<CombineInstance>();
            foreach (var mf in filters)
            {
                if (mf == null) continue;
                var src = mf.sharedMesh;
                if (src == null || !src.isReadable) continue;

                combine.Add(new CombineInstance
                {
                    mesh = src,
                    subMeshIndex = 0,
                    transform = mf.transform.localToWorldMatrix
                });
            }
            if (combine.Count == 0) return null;

            var combinedGO = new GameObject(combinedName);
            combinedGO.transform.SetParent(root, false);
            combinedGO.transform.localPosition = Vector3.zero;
            combinedGO.transform.localRotation = Quaternion.identity;
            combinedGO.transform.localScale = Vector3.one;
            combinedGO.layer = sourceObjects[0].layer;

            // 32-bit indices allow a merged mesh to exceed 65,535 vertices.
            var mesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.CombineMeshes(combine.ToArray(), mergeSubMeshes: true, useMatrices: true);

            var outFilter = combinedGO.AddComponent<MeshFilter>();
            outFilter.sharedMesh = mesh;

            var outRenderer = combinedGO.AddComponent<MeshRenderer>();
            outRenderer.sharedMaterial = overrideMaterial;

            if (addCollider)
            {
                var col = combinedGO.AddComponent<MeshCollider>();
                col.sharedMesh = mesh;
                col.convex = false;
            }

            CleanupSources(sourceObjects, keepOriginalColliders);
            return combinedGO;
        }

        var groups = new Dictionary<Material, List<CombineInstance>>();

        foreach (var mf in filters)
        {
            if (mf == null) continue;
            var src = mf.sharedMesh;
            if (src == null || !src.isReadable) continue;

            var mr = mf.GetComponent<Renderer>();
            if (mr == null) continue;

            var mats = mr.sharedMaterials;
            // Only submeshes that have a matching material slot are used.
            int subCount = Mathf.Min(src.subMeshCount, mats.Length);

            for (int sub = 0; sub < subCount; sub++)
            {
                var mat = mats[sub];
                if (mat == null) continue;

                if (!groups.TryGetValue(mat, out var list))
                {
                    list = new List<CombineInstance>();
                    groups.Add(mat, list);
                }

                list.Add(new CombineInstance
                {
                    mesh = src,
                    subMeshIndex = sub,
                    transform = mf.transform.localToWorldMatrix
                });
            }
        }

        if (groups.Count == 0) return null;

        var combinedMeshes = new List<Mesh>();
        var subInstances = new List<CombineInstance>();
        var materials = new List<Material>();

        foreach (var kv in groups)
        {
            var mat = kv.Key;
            var instances = kv.Value;
            if (instances.Count == 0) continue;

            var m = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.CombineMeshes(instances.ToArray(), true, true);

            combinedMeshes.Add(m);
            materials.Add(mat);

            subInstances.Add(new CombineInstance
            {
                mesh = m,
                subMeshIndex = 0,
                transform = Matrix4x4.identity
            });
        }


        var combinedObject = new GameObject(combinedName);
        combinedObject.transform.SetParent(root, false);
        combinedObject.transform.localPosition = Vector3.zero;
        combinedObject.transform.localRotation = Quaternion.identity;
        combinedObject.transform.localScale = Vector3.one;
        combinedObject.layer = sourceObjects[0].layer;

        var finalMesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        // Each group mesh becomes one submesh, in the same order as materials, so each material
        // lines up with its own submesh.
        finalMesh.CombineMeshes(subInstances.ToArray(), mergeSubMeshes: false, useMatrices: false);
        // The per-material meshes are no longer needed once they are copied into finalMesh.
        foreach (var m in combinedMeshes) Destroy(m);

        var filter = combinedObject.AddComponent<MeshFilter>();
        filter.sharedMesh = finalMesh;

        var renderer = combinedObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = materials.ToArray();

        if (addCollider)
        {
            var col = combinedObject.AddComponent<MeshCollider>();
            col.sharedMesh = finalMesh;
            col.convex = false;
        }

        CleanupSources(sourceObjects, keepOriginalColliders);

        return combinedObject;
    }

    /// <summary>
    /// With keepCols, each source object stays, stripped only of its own MeshFilter and
    /// MeshRenderer, so its colliders remain; otherwise each object is destroyed. The list is
    /// cleared either way.
    /// </summary>
    void CleanupSources(List<GameObject> sources, bool keepCols)
    {
        foreach (var go in sources)
        {
            if (!go) continue;

            if (keepCols)
            {
                var mf = go.GetComponent<MeshFilter>();
                if (mf) Destroy(mf);

                var mr = go.GetComponent<MeshRenderer>();
                if (mr) Destroy(mr);
            }
            else
            {
                Destroy(go);
            }
        }

        sources.Clear();
    }



    /// <summary>
    /// Picks random rooms and cells until itemsToSpawn items exist or itemsToSpawn * 50 tries are
    /// spent. A cell is rejected if it is not floor, has a special floor, lies near the boss stairs
    /// or was tried already. Otherwise a ray finds the floor below, and the item's bounds bottom is
    /// set itemSpawnYOffset above the hit.
    /// </summary>
    void SpawnItems()
    {
        if (itemPrefabs == null || itemPrefabs.Count == 0) return;
        if (rooms.Count == 0) return;

        HashSet<Vector2Int> used = new HashSet<Vector2Int>();

        Vector2Int bossStairsCell = Vector2Int.zero;
        // The stairs cell is the rounded boss room centre; a 14 by 14 room at (20, 20) gives (27,
        // 27).
        if (bossRoomIndex >= 0)
        {
            bossStairsCell = new Vector2Int(
                Mathf.RoundToInt(bossRoomRect.center.x),
                Mathf.RoundToInt(bossRoomRect.center.y)
            );
        }

        int spawned = 0;
        int attempts = itemsToSpawn * 50;

        while (spawned < itemsToSpawn && attempts-- > 0)
        {
            int ri = Random.Range(0, rooms.Count);

            if (avoidBossRoomForItems && bossRoomIndex >= 0 && ri == bossRoomIndex)
                continue;

            Rect room = rooms[ri];

            // With margin 2, a room starting at column 10 with width 6 yields x 12 or 13. A width
            // of 4 leaves no cells, so the whole room is used.
            int minX = (int)room.xMin + itemInnerSpawnMargin;
            int maxX = (int)room.xMax - itemInnerSpawnMargin;
            int minY = (int)room.yMin + itemInnerSpawnMargin;
            int maxY = (int)room.yMax - itemInnerSpawnMargin;

            if (minX >= maxX || minY >= maxY)
            {
                minX = (int)room.xMin;
                maxX = (int)room.xMax;
                minY = (int)room.yMin;
                maxY = (int)room.yMax;
            }

            int x = Random.Range(minX, maxX);
            int y = Random.Range(minY, maxY);

            if (map[x, y] != Tile.Floor) continue;

            if (_specialPlaced != null && _specialPlaced[x, y]) continue;

            if (bossRoomIndex >= 0 && ri == bossRoomIndex)
            {
                if (Mathf.Abs(x - bossStairsCell.x) <= bossStairsItemExcludeRadius &&
                    Mathf.Abs(y - bossStairsCell.y) <= bossStairsItemExcludeRadius)
                    continue;
            }

            Vector2Int cell = new Vector2Int(x, y);
            if (used.Contains(cell)) continue;
            // The cell is marked before the ray, so a cell whose ray misses is not tried again.
            used.Add(cell);

            Vector3 rayStart = new Vector3(x * tileSizeX, 100f, y * tileSizeZ);
            if (!Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, 500f)) continue;

            float floorY = hit.point.y;

            int idx = Random.Range(0, itemPrefabs.Count);
            GameObject prefab = itemPrefabs[idx];
            if (prefab == null) continue;

            Vector3 spawnPos = new Vector3(hit.point.x, floorY + 0.01f, hit.point.z);

            GameObject go = Instantiate(prefab, spawnPos, Quaternion.identity, root);

            Bounds b = GetWorldBounds(go);
            float desiredY = floorY + itemSpawnYOffset;
            float bottomOffset = desiredY - b.min.y;
            go.transform.position += Vector3.up * bottomOffset;

            var se = go.AddComponent<SaveEntity>();
            se.id = nextEntityId++;
            se.prefabIndex = idx;
            se.type = SaveEntityType.Item;

            spawned++;
        }
    }


    /// <summary>
    /// Uses the same room and cell sampling as SpawnItems, skipping the start and boss rooms when
    /// their flags are set. Enemies appear 2 units above the floor hit, and only if a sphere of
    /// radius enemySpawnCheckRadius resting on that point overlaps no non-trigger collider. With
    /// radius 3, that sphere covers 2 to 8 units above the floor.
    /// </summary>
    void SpawnEnemies()
    {
        if (enemyPrefabs == null || enemyPrefabs.Count == 0) return;
        if (rooms.Count == 0) return;

        int spawned = 0;
        int attempts = enemiesToSpawn * 50;

        while (spawned < enemiesToSpawn && attempts-- > 0)
        {
            int ri = Random.Range(0, rooms.Count);

            if (avoidStartRoomForEnemies && ri == 0) continue;
            if (avoidBossRoomForEnemies && bossRoomIndex >= 0 && ri == bossRoomIndex) continue;

            Rect room = rooms[ri];

            int minX = (int)room.xMin + enemyInnerMargin;
            int maxX = (int)room.xMax - enemyInnerMargin;
            int minY = (int)room.yMin + enemyInnerMargin;
            int maxY = (int)room.yMax - enemyInnerMargin;

            if (minX >= maxX || minY >= maxY)
            {
                minX = (int)room.xMin;
                maxX = (int)room.xMax;
                minY = (int)room.yMin;
                maxY = (int)room.yMax;
            }

            int x = Random.Range(minX, maxX);
            int y = Random.Range(minY, maxY);

            if (map[x, y] != Tile.Floor) continue;

            Vector3 rayStart = new Vector3(x * tileSizeX, 100f, y * tileSizeZ);
            if (!Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, 500f)) continue;

            Vector3 p = hit.point + Vector3.up * 2f;

            if (Physics.CheckSphere(p + Vector3.up * enemySpawnCheckRadius, enemySpawnCheckRadius, ~0, QueryTriggerInteraction.Ignore))
                continue;

            int idx = Random.Range(0, enemyPrefabs.Count);
            var enemyPrefab = enemyPrefabs[idx];
            if (enemyPrefab == null) continue;

            var go = Instantiate(enemyPrefab, p, Quaternion.identity, root);

            var se = go.AddComponent<SaveEntity>();
            se.id = nextEntityId++;
            se.prefabIndex = idx;
            se.type = SaveEntityType.Enemy;

            spawned++;
        }
    }

    /// <summary>
    /// A weighted pick like PickIndexWeightedFirst, but drawn from UnityEngine.Random, so each call
    /// advances the seeded sequence.
    /// </summary>
    GameObject Rand(List<GameObject> list, float firstMultiplier = 10f)
    {
        float total = firstMultiplier + (list.Count - 1);
        float r = Random.value * total;

        if (r < firstMultiplier) return list[0];

        int idx = 1 + Mathf.FloorToInt(r - firstMultiplier);
        return list[idx];
    }


}
