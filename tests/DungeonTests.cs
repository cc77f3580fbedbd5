/*
 * Checks level generation and saving. A flood fill proves every floor tile is reachable and walled
 * in, and two runs with one seed must give identical tiles. Continue from the main menu must
 * rebuild the saved map, doors, enemies, items, inventory, upgrades and player. CaptureSave gives
 * the snapshot compared before and after, SaveManager.Save writes it, and the Continue helper
 * reloads through the menu. Further cases cover a save without tiles, an unreadable save file and
 * dying in the dungeon.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DungeonTests
{
    [Fact]
    public void Job06_ALevelIsGeneratedAroundConnectedRoomsWithItsDoorsEntitiesAndStairs()
    {
        var gen = Play.NewGame();
        var save = gen.CaptureSave();
        int w = save.mapWidth, h = save.mapHeight;
        bool Floor(int x, int y) => gen.IsFloor(x, y);

        // Breadth-first fill from the first room's corner cell over the four straight neighbours,
        // marking each floor cell once.
        var seen = new bool[w, h];
        var queue = new Queue<Vector2Int>();
        var start = save.rooms[0];
        queue.Enqueue(new Vector2Int(start.x, start.y));
        seen[start.x, start.y] = true;
        while (queue.Count > 0)
        {
            var c = queue.Dequeue();
            foreach (var d in new[] { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right })
            {
                var n = c + d;
                if (Floor(n.x, n.y) && !seen[n.x, n.y]) { seen[n.x, n.y] = true; queue.Enqueue(n); }
            }
        }
        // Only interior cells are checked; each floor cell must have been reached, and all eight
        // neighbours must be floor or wall so no floor borders empty space.
        for (int x = 1; x < w - 1; x++)
            for (int y = 1; y < h - 1; y++)
                if (Floor(x, y))
                {
                    Assert.True(seen[x, y], $"floor {x},{y} unreachable");
                    for (int dx = -1; dx <= 1; dx++)
                        for (int dy = -1; dy <= 1; dy++)
                            Assert.True(Floor(x + dx, y + dy) || gen.IsWall(x + dx, y + dy));
                }

        // At least three rooms, and the boss room is not room 0, where the player starts.
        Assert.True(save.rooms.Count >= 3 && save.bossRoomIndex > 0);
        Assert.NotEmpty(save.doors);
        Assert.NotEmpty(save.items);
        Assert.NotEmpty(save.enemies);
        Assert.NotNull(save.bossStairs);
        foreach (var e in save.enemies)
        {
            // World position to grid cell by tile size, for example x = 12 with TileSizeX 4 gives
            // cell 3; no enemy may stand in the start room or the boss room.
            var cell = new Vector2Int(Mathf.RoundToInt(e.position.x / gen.TileSizeX), Mathf.RoundToInt(e.position.z / gen.TileSizeZ));
            foreach (int r in new[] { 0, save.bossRoomIndex })
            {
                var room = save.rooms[r];
                Assert.False(cell.x >= room.x && cell.x < room.x + room.w && cell.y >= room.y && cell.y < room.y + room.h);
            }
        }
        Assert.NotNull(Play.Find("Portal1(Clone)"));
        // Floors end up merged into one COMBINED_FLOORS object with a MeshCollider, and no single
        // Floor clone is left.
        Assert.NotNull(Play.Find("COMBINED_FLOORS").GetComponent<MeshCollider>());
        Assert.Null(Play.Find("Floor(Clone)"));

        var p = Player.Instance.transform.position;
        // Player position in tile units must lie within the start room, with one tile of slack on
        // the low side.
        Assert.InRange(p.x / gen.TileSizeX, start.x - 1, start.x + start.w);
        Assert.InRange(p.z / gen.TileSizeZ, start.y - 1, start.y + start.h);
        Assert.Equal("LEVEL: 1", Play.Text("LevelText"));
    }

    [Fact]
    public void Job06_TheSameSeedGivesTheSameTiles()
    {
        byte[] Generate(int seed)
        {
            Play.Start();
            SceneManager.LoadScene("upgrades");
            Engine.Frame();
            var gen = Object.FindFirstObjectByType<LevelGenerator>();
            // The seed is set after one frame, before RunUntil waits for generation to finish.
            Play.Put(gen, "levelSeed", seed);
            Play.RunUntil(() => gen.IsGenerated);
            return gen.CaptureSave().tiles;
        }
        Assert.Equal(Generate(1234), Generate(1234));
        Assert.NotEqual(Generate(1234), Generate(99));
    }

    /// <summary>
    /// Horizontal length only, ignoring height; for example (3, 9, 4) gives 5.
    /// </summary>
    static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

    static LevelGenerator Continue()
    {
        SceneManager.LoadScene("MAIN_MENU");
        Engine.Run(0.5f);
        Host.Click("Continue");
        // The ?. handles frames in which no LevelGenerator exists yet, and == true turns that null
        // into false.
        Play.RunUntil(() => Object.FindFirstObjectByType<LevelGenerator>()?.IsGenerated == true);
        return Object.FindFirstObjectByType<LevelGenerator>();
    }

    [Fact]
    public void Job07_ContinueRebuildsTheSavedLevelAndPlayer()
    {
        var gen = Play.NewGame();
        var player = Player.Instance;
        player.GetComponent<Rigidbody>().position += new Vector3(2f, 0f, 2f);
        Engine.Run(0.5f);
        // 100 experience must take the player to level 2, as asserted after loading.
        player.GainExp(100);
        player.GetHealthComponent().TakeDamage(30);
        UpgradesManager.Instance.TryEquip(new RuntimeUpgrade(UpgradeTier.Rare, new[] { new StatBonus { stat = StatType.Attack, percent = 0.2f } }, "Rare Upgrade"));
        // After one potion is removed, the loaded inventory must read potion, elixir in that
        // order.
        InventoryManager.Instance.RemoveItem(Assets.Potion);
        var stats = CombatStats();
        var kinds = DoorKinds();
        var saved = gen.CaptureSave();
        SaveManager.Instance.Save(saved);

        gen = Continue();
        Assert.True(Flat(saved.player.position - Player.Instance.transform.position) < 0.1f);
        var loaded = gen.CaptureSave();
        Assert.Equal(stats, CombatStats());
        Assert.Equal(kinds, DoorKinds());
        Assert.Equal(saved.tiles, loaded.tiles);
        Assert.Equal(saved.doors.Select(d => d.position), loaded.doors.Select(d => d.position));
        // Enemies are paired in save order and only need to be within 0.5 units horizontally.
        Assert.All(saved.enemies.Zip(loaded.enemies), e => Assert.True(Flat(e.First.position - e.Second.position) < 0.5f));
        Assert.Equal(saved.items.Count, loaded.items.Count);
        Assert.Equal(saved.bossStairs.position, loaded.bossStairs.position);
        Assert.Equal(new[] { "potion", "elixir" }, loaded.inventory.itemIds);
        Assert.Equal("Rare Upgrade", Assert.Single(UpgradesManager.Instance.Equipped).displayName);
        Assert.Equal(2, loaded.playerStats.level);
        Assert.Equal(saved.playerStats.hp, loaded.playerStats.hp);
        Engine.Run(0.2f);
        Assert.Equal(saved.minimapExplored, gen.CaptureSave().minimapExplored);
    }

    static (int, int, int, float) CombatStats()
    {
        var c = Player.Instance.GetCombatStats();
        return (c.GetAttack(), c.GetDefense(), c.GetSpeed(), c.GetDodgeRate());
    }

    /// <summary>
    /// Door kinds keyed by the parent's position; ToDictionary throws if two doors share a
    /// position.
    /// </summary>
    static Dictionary<Vector3, Interactable.MinigameType> DoorKinds() =>
        Play.Find("LEVEL").GetComponentsInChildren<Interactable>().ToDictionary(i => i.transform.parent.position, i => Play.Get<Interactable.MinigameType>(i, "minigameType"));

    [Fact]
    public void Job07_ContinueWithoutTilesRegeneratesTheSeedAndWithAnUnreadableSaveStartsAFreshLevel()
    {
        var gen = Play.NewGame();
        var save = gen.CaptureSave();
        var first = save.tiles;
        // With no tiles in the save, Continue must regenerate the same map from the saved seed.
        save.tiles = null;
        SaveManager.Instance.Save(save);
        gen = Continue();
        Assert.Equal(first, gen.CaptureSave().tiles);
        Play.RunUntil(() => Play.Find("MinimapImage") != null);

        // A save file that is not JSON must lead to a freshly generated, different level, after
        // which a loadable save must exist again.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "save.underbelly"), "{ not json");
        gen = Continue();
        Assert.NotEqual(first, gen.CaptureSave().tiles);
        Play.RunUntil(() => SaveManager.Instance.Load() != null);
    }

    [Fact]
    public void Job07_HealthAtZeroInTheDungeonReloadsTheSave()
    {
        var gen = Play.NewGame();
        var health = Player.Instance.GetHealthComponent();
        var start = Player.Instance.transform.position;
        Player.Instance.GetComponent<Rigidbody>().position += new Vector3(2f, 0f, 0f);
        // Damage far beyond health; within 0.5 s health must be full again and the player back
        // within 0.1 units of the start point.
        health.TakeDamage(1000);
        Engine.Run(0.5f);
        Assert.Equal(health.GetMaxHealth(), health.GetCurrentHealth());
        Assert.True(Flat(start - Player.Instance.transform.position) < 0.1f);
    }
}
