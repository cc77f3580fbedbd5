/*
 * Runs whole play sessions through Play, Engine and Host and checks the dungeon HUD: the minimap's
 * fog of war and player icon, Escape pausing time and sound, and point lights built from an
 * emission map. Each test starts from a new game or from Engine.Reset, and its steps must run in
 * order because later asserts read what earlier frames drew.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
    [Fact]
    public void Job17_TheMinimapShowsWhatIsNearInFullAndWhatWasSeenDimmed()
    {
        var gen = Play.NewGame();
        Play.ClearEnemies();
        Assert.NotNull(Play.Find("Minimap"));
        var map = (Texture2D)Play.Find("MinimapImage").GetComponent<RawImage>().texture;
        var player = Player.Instance.transform;
        // Maps the player's world position to a minimap pixel by dividing by the tile size and
        // rounding, so the texture holds one pixel per tile.
        Vector2Int Tile() => new Vector2Int(Mathf.RoundToInt(player.position.x / gen.TileSizeX), Mathf.RoundToInt(player.position.z / gen.TileSizeZ));
        var start = Tile();
        Assert.Equal(new Color32(255, 255, 255, 255), (Color32)map.GetPixel(start.x, start.y));
        var boss = gen.CaptureSave().rooms[gen.CaptureSave().bossRoomIndex];
        // One column and one row past the boss room's origin lies inside the room, and before any
        // exploring that pixel is fully transparent.
        Assert.Equal(0, ((Color32)map.GetPixel(boss.x + 1, boss.y + 1)).a);

        player.GetComponent<Rigidbody>().position = new Vector3((boss.x + 1) * gen.TileSizeX, 1f, (boss.y + 1) * gen.TileSizeZ);
        player.rotation = Quaternion.Euler(0f, 90f, 0f);
        Engine.Run(0.2f);
        // With the player now in the boss room, the start tile is no longer near, so it keeps the
        // dimmed grey of a seen tile instead of white.
        Assert.Equal(new Color32(89, 89, 89, 255), (Color32)map.GetPixel(start.x, start.y));
        Assert.Equal(255, ((Color32)map.GetPixel(boss.x + 1, boss.y + 1)).r);
        var icon = (RectTransform)Play.Find("PlayerIcon").transform;
        // The icon's x is the tile column as a fraction of the map width, recentred on zero and
        // spread over 256 units.
        Assert.Equal(((boss.x + 1) / (gen.MapWidth - 1f) - 0.5f) * 256f, icon.anchoredPosition.x, 1);
        // A yaw of 90 degrees reads back as a z of 270, so subtracting 360 checks that the icon
        // turns by the negated yaw.
        Assert.Equal(-90f, icon.localRotation.eulerAngles.z - 360f, 1);
    }

    [Fact]
    public void Job18_EscapePausesTimeAndSoundAndAgainResumes()
    {
        Play.NewGame();
        var ambience = Play.Find("Ambience").GetComponent<AudioSource>();
        var music = Play.Find("HUDMusic").GetComponent<AudioSource>();
        Assert.True(ambience.isPlaying && music.isPlaying && music.loop);
        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
        Assert.NotNull(Play.Find("PausePanel"));
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);
        Engine.Frame();
        Assert.False(ambience.isPlaying);
        Engine.PressKey(KeyCode.Escape);
        Engine.Run(0.1f);
        Assert.Null(Play.Find("PausePanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(ambience.isPlaying);

        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
        Host.Click("Resume");
        Assert.Equal(1f, Time.timeScale);
        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
        // Loading the menu while paused must leave time running and the listener unpaused, so a
        // pause never carries into the next scene.
        UnityEngine.SceneManagement.SceneManager.LoadScene("MAIN_MENU");
        Engine.Frame();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void Job20_AnEmissionMapLightsAChildPointLightThatLeavesItsLayerOut()
    {
        var gen = Play.NewGame();
        var goblin = Object.Instantiate(Play.Get<System.Collections.Generic.List<GameObject>>(gen, "enemyPrefabs")[1]);
        var light = goblin.transform.Find("EmissionPointLight").GetComponent<Light>();
        Assert.Equal(LightType.Point, light.type);
        Assert.Equal(0.9f, light.color.r, 2);
        Assert.Equal(0.4f, light.color.g, 2);
        Assert.Equal(0.1f, light.color.b, 2);
        Assert.Equal(light.color.r * 8f, light.intensity, 3);
        Assert.Equal(6f, light.range);
        // The enemy layer's bit must be clear in the culling mask while layer 0 stays lit, so
        // objects on the enemy layer get no light from it.
        Assert.Equal(0, light.cullingMask & (1 << Dungeon.EnemyLayer));
        Assert.NotEqual(0, light.cullingMask & 1);
    }

    [Fact]
    public void EmissionLightsSkipDarkPixelsOnlyWhenAsked()
    {
        Engine.Reset();
        float Red(bool skip)
        {
            var map = new Texture2D(2, 1);
            map.SetPixel(0, 0, Color.red);
            map.SetPixel(1, 0, new Color(0.05f, 0f, 0f));
            var go = new GameObject("Lamp");
            // The object stays inactive while the fields are injected, so the component
            // initialises only on SetActive(true) and sees the map and the flag.
            go.SetActive(false);
            var lamp = go.AddComponent<EmissionMapPointLight>();
            Play.Put(lamp, "emissionMap", map);
            Play.Put(lamp, "ignoreDarkPixels", skip);
            go.SetActive(true);
            return go.GetComponentInChildren<Light>().color.r;
        }
        Assert.Equal(1f, Red(true), 3);
        // When dark pixels are kept, the faint pixel only slightly lowers the red, to between 0.9
        // and 0.99.
        Assert.InRange(Red(false), 0.9f, 0.99f);
    }
}
