/*
 * Draws a top-down minimap of a generated level into a point-filtered texture and covers it with a
 * fog of war. Once the generator reports it is done, tiles are coloured from the level grid into
 * baseMap, the texture is filled with the unseen colour, saved explored tiles are restored and the
 * fog refresh starts. Each refresh dims the tiles lit last time, then lights and marks explored
 * every tile near the player. RebuildMap repeats this setup for a new generator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MinimapPanelFogController : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private LevelGenerator generator;
    [SerializeField] private Transform player;
    [SerializeField] private GameObject minimapRoot; // панелът, който да крием/показваме

    [Header("UI")]
    [SerializeField] private RawImage minimapRaw;
    [SerializeField] private RectTransform playerIcon;

    [Header("Map Colors")]
    [SerializeField] private Color32 floorColor = new Color32(255, 255, 255, 255);
    [SerializeField] private Color32 wallColor = new Color32(0, 0, 0, 255);
    [SerializeField] private Color32 emptyColor = new Color32(0, 0, 0, 0);

    [Header("Fog of War")]
    [SerializeField] private Color32 unseenColor = new Color32(0, 0, 0, 0); 
    [Range(0.05f, 1f)]
    [SerializeField] private float exploredDim = 0.35f;     
    [SerializeField] private int revealRadiusTiles = 8;      
    [SerializeField] private bool circularReveal = true;

    [SerializeField] private float fogUpdateInterval = 0.05f; 

    [Header("Player Icon")]
    [SerializeField] private bool rotateIconWithPlayer = true;

    // runtime
    private Texture2D tex;
    private int w, h;
    /// <summary>
    /// baseMap and explored are indexed row-major as x + y * w, so on a 10-wide map tile (3, 2) is
    /// index 23.
    /// </summary>
    private Color32[] baseMap;     
    private bool[] explored;        
    /// <summary>
    /// Indices lit by the previous UpdateFog; they are dimmed back to the explored colour at the
    /// start of the next one.
    /// </summary>
    private readonly List<int> lastVisible = new List<int>();
    private Coroutine fogLoop;
    private bool initialized = false;

    private void Awake()
    {
        // Hidden until the map is built, so an empty or unfogged texture is not shown.
        if (minimapRoot != null)
            minimapRoot.SetActive(false);
    }

    private void Start()
    {
        StartCoroutine(InitWhenReady());
    }

    private void OnEnable()
    {
        if (initialized && fogUpdateInterval > 0f && fogLoop == null)
            fogLoop = StartCoroutine(FogLoop());
    }

    private void OnDisable()
    {
        if (fogLoop != null)
        {
            StopCoroutine(fogLoop);
            fogLoop = null;
        }
    }

    private IEnumerator InitWhenReady()
    {
        // Polls once per frame because the grid size and tiles are not known until generation
        // ends.
        while (generator == null || !generator.IsGenerated)
            yield return null;

        BuildBaseMap();
        BuildFogTexture();
        SaveManager saveManager = SaveManager.Instance;
        if (saveManager != null && saveManager.HasSave())
        {
            GameSave save = saveManager.Load();
            if (save != null && save.minimapExplored != null)
                ImportMinimapExplored(save.minimapExplored);
        }
        // Repaints around the player after the import, since the import redraws every explored
        // tile dimmed.
        UpdateFog();

        if (minimapRoot != null)
            minimapRoot.SetActive(true);

        initialized = true;

        if (fogUpdateInterval > 0f && fogLoop == null)
            fogLoop = StartCoroutine(FogLoop());
    }

    private IEnumerator FogLoop()
    {
        while (true)
        {
            UpdateFog();
            // The realtime wait keeps the fog updating while Time.timeScale is 0, such as in a
            // paused game or an open minigame.
            yield return new WaitForSecondsRealtime(fogUpdateInterval);
        }
    }

    private void BuildBaseMap()
    {
        w = generator.MapWidth;
        h = generator.MapHeight;

        baseMap = new Color32[w * h];
        explored = new bool[w * h];

        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                int i = x + y * w;

                // Floor is checked before wall, so a tile reporting both gets the floor colour;
                // tiles that are neither get emptyColor, and its alpha of 0 makes the fog passes
                // skip them.
                if (generator.IsFloor(x, y)) baseMap[i] = floorColor;
                else if (generator.IsWall(x, y)) baseMap[i] = wallColor;
                else baseMap[i] = emptyColor;
            }
        }
    }

    private void BuildFogTexture()
    {
        tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;

        var unseenPixels = new Color32[w * h];
        for (int i = 0; i < unseenPixels.Length; i++) unseenPixels[i] = unseenColor;
        tex.SetPixels32(unseenPixels);
        tex.Apply(false);

        if (minimapRaw != null)
        {
            minimapRaw.texture = tex;
            minimapRaw.uvRect = new Rect(0, 0, 1, 1);
        }

        UpdateFog();
    }

    private void Update()
    {
        if (tex == null || player == null || generator == null) return;

        // A zero or negative interval means no coroutine runs, so the fog is refreshed every frame
        // here instead.
        if (fogUpdateInterval <= 0f)
            UpdateFog();

        UpdatePlayerIconPosition();

        if (rotateIconWithPlayer && playerIcon != null)
        {
            float yaw = player.eulerAngles.y;
            // Yaw is negated because a UI rotation about Z turns counter-clockwise on screen,
            // while positive world yaw turns clockwise seen from above.
            playerIcon.localRotation = Quaternion.Euler(0f, 0f, -yaw);
        }
    }

    private void UpdateFog()
    {
        if (tex == null || generator == null || player == null) return;
        if (baseMap == null || explored == null) return;

        for (int i = 0; i < lastVisible.Count; i++)
        {
            int idx = lastVisible[i];
            if (idx < 0 || idx >= explored.Length) continue;
            if (!explored[idx]) continue;

            var c = baseMap[idx];
            if (c.a == 0) continue;

            int xx = idx % w;
            int yy = idx / w;
            tex.SetPixel(xx, yy, Dim(c, exploredDim));
        }
        lastVisible.Clear();

        // World position divided by tile size and rounded gives the tile under the player,
        // treating the world origin as tile (0, 0).
        int px = Mathf.RoundToInt(player.position.x / generator.TileSizeX);
        int pz = Mathf.RoundToInt(player.position.z / generator.TileSizeZ);

        // A radius below 1 still reveals at least the player's neighbours.
        int r = Mathf.Max(1, revealRadiusTiles);
        int r2 = r * r;

        // Clamping keeps the scan box on the map: with r = 8 and the player at tile (3, 40), minX
        // becomes 0 rather than -5.
        int minX = Mathf.Clamp(px - r, 0, w - 1);
        int maxX = Mathf.Clamp(px + r, 0, w - 1);
        int minY = Mathf.Clamp(pz - r, 0, h - 1);
        int maxY = Mathf.Clamp(pz + r, 0, h - 1);

        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                int dx = x - px;
                int dy = y - pz;

                // With circularReveal the square box is trimmed to a disc: at r = 8, a tile 6
                // across and 6 up has 72 > 64 and is skipped.
                if (circularReveal && (dx * dx + dy * dy > r2))
                    continue;

                int idx = x + y * w;
                var c = baseMap[idx];
                if (c.a == 0) continue;

                explored[idx] = true;
                tex.SetPixel(x, y, c);
                lastVisible.Add(idx);
            }
        }

        tex.Apply(false);
    }


    private void UpdatePlayerIconPosition()
    {
        if (playerIcon == null || minimapRaw == null || generator == null || player == null)
            return;

        float gridX = player.position.x / generator.TileSizeX;
        float gridZ = player.position.z / generator.TileSizeZ;

        // Divides by size minus one so the last tile maps to 1; on a 51-wide map, grid x 25 gives
        // 0.5.
        float normX = Mathf.Clamp01(gridX / (generator.MapWidth - 1f));
        float normZ = Mathf.Clamp01(gridZ / (generator.MapHeight - 1f));

        RectTransform mapRect = minimapRaw.rectTransform;
        Vector2 size = mapRect.rect.size;
        Vector2 pivot = mapRect.pivot;

        // Offsets from the pivot: with pivot 0.5 and a 200-unit-wide image, normX 0.5 gives local
        // x 0 and normX 1 gives 100.
        float localX = (normX - pivot.x) * size.x;
        float localY = (normZ - pivot.y) * size.y;

        playerIcon.anchoredPosition = new Vector2(localX, localY);
    }

    private static Color32 Dim(Color32 c, float factor)
    {
        // Scales RGB and keeps alpha; for example, 255 at factor 0.35 becomes 89.25, which is
        // truncated to 89.
        return new Color32(
            (byte)Mathf.Clamp(c.r * factor, 0, 255),
            (byte)Mathf.Clamp(c.g * factor, 0, 255),
            (byte)Mathf.Clamp(c.b * factor, 0, 255),
            c.a
        );
    }

    public byte[] ExportMinimapExplored()
    {
        if (explored == null)
            return null;
        byte[] data = new byte[explored.Length];
        for (int i = 0; i < explored.Length; i++)
            data[i] = (byte)(explored[i] ? 1 : 0);
        return data;
    }

    public void ImportMinimapExplored(byte[] data)
    {
        if (data == null || explored == null)
            return;
        // A saved array from a map of another size is rejected whole rather than applied in part.
        if (data.Length != explored.Length)
        {
            Debug.LogWarning($"Minimap explored size mismatch: data={data.Length}, expected={explored.Length}");
            return;
        }
        for (int i = 0; i < explored.Length; i++)
            explored[i] = data[i] != 0;
        RedrawFogFromExplored();
    }

    private void RedrawFogFromExplored()
    {
        if (tex == null || baseMap == null || explored == null)
            return;

        var colors = new Color32[w * h];
        for (int i = 0; i < colors.Length; i++)
        {
            var c = baseMap[i];
            // Empty tiles get emptyColor here, while BuildFogTexture had painted them unseenColor.
            if (c.a == 0)
            {
                colors[i] = emptyColor;
            }
            else
            {
                colors[i] = explored[i] ? Dim(c, exploredDim) : unseenColor;
            }
        }
        tex.SetPixels32(colors);
        tex.Apply(false);
        // The whole texture was just repainted, so there are no lit tiles left to dim.
        lastVisible.Clear();
    }

    public void RebuildMap(LevelGenerator newGen, bool clearExplored = true, byte[] exploredData = null)
    {
        if (newGen == null)
            return;

        generator = newGen;

        if (fogLoop != null)
        {
            StopCoroutine(fogLoop);
            fogLoop = null;
        }

        initialized = false;

        if (tex != null)
        {
            Destroy(tex);
            tex = null;
        }

        if (minimapRoot != null)
            minimapRoot.SetActive(false);

        BuildBaseMap();
        BuildFogTexture();

        if (clearExplored)
        {
            // BuildBaseMap has just set every explored flag to false, so this redraw shows each
            // non-empty tile as unseen and empty tiles in emptyColor.
            RedrawFogFromExplored();
        }
        else if (exploredData != null)
        {
            ImportMinimapExplored(exploredData);
        }

        UpdateFog();

        if (minimapRoot != null)
            minimapRoot.SetActive(true);

        initialized = true;
        if (fogUpdateInterval > 0f && fogLoop == null)
            fogLoop = StartCoroutine(FogLoop());
    }
}
