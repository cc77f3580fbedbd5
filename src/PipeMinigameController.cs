/*
 * Runs a pipe-rotation puzzle. Each enable lays out PipeTile cells, carves a random route from the
 * left column to the right one, fits straight and corner pieces along it with a cross at the exit,
 * fills other cells randomly and scrambles all rotations. After a countdown or a button press,
 * water spreads breadth-first through cells whose facing sides are both open. Reaching the exit
 * opens the door, marks the interactable solved and closes the minigame; otherwise a failure
 * message stays. Directions index as 0 up, 1 right, 2 down, 3 left, and rotations step in the same
 * quarter turns.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PipeMinigameController : MonoBehaviour
{
    [Header("World References")]
    public DoorController door;
    public Interactable interactable;

    [Header("Grid Settings")]
    public int width = 6;
    public int height = 6;

    [Header("Sprites")]
    public Sprite straightSprite;
    public Sprite cornerSprite;
    public Sprite crossSprite;

    [Header("References")]
    public RectTransform gridParent;
    public PipeTile tilePrefab;
    public RectTransform startArrow;
    public RectTransform endArrow;

    [Header("Layout")]
    public float cellSize = 64f;
    public float spacing = 4f;

    [Header("UI")]
    public Button quitButton;
    public TextMeshProUGUI countdownText;
    public TextMeshProUGUI resultText;

    [Header("Flow Settings")]
    public float countdownTime = 3f;
    public float flowStepDelay = 0.2f;

    public Button startFlowButton;

    /// <summary>
    /// Set once flow begins; StartFlow checks it so the countdown and the start button can't launch
    /// the flow twice, and the countdown loop reads it to stop early.
    /// </summary>
    private bool flowHasStarted = false;
    private Coroutine countdownCoroutine;

    /// <summary>
    /// Indexed [x, y] with x as column and y as row; row 0 is laid out at the top.
    /// </summary>
    private PipeTile[,] tiles;
    /// <summary>
    /// Ordered cells from the entry in column 0 to the exit in the last column, each entry an
    /// orthogonal neighbour of the one before.
    /// </summary>
    private List<Vector2Int> solutionPath;

    private Vector2Int startPos;
    private Vector2Int endPos;

    // ========= Unity lifecycle =========

    void OnEnable()
    {
        // Rebuilding here gives a fresh puzzle on every enable, and it has to come first: with
        // countdownTime at 0 or less the coroutine starts the flow at once and reads the grid.
        BuildGrid();
        HookButtons();

        flowHasStarted = false;
        StartCoroutine(CountdownAndFlow());

        if (resultText != null)
        {
            resultText.gameObject.SetActive(false);
            resultText.text = "";
        }
        
        if (startFlowButton != null)
        {
            startFlowButton.gameObject.SetActive(true);
        }
    }

    private void HookButtons()
    {
        if (quitButton != null)
        {
            // Clearing first keeps repeated enables from stacking duplicate listeners on the same
            // button.
            quitButton.onClick.RemoveAllListeners();
            quitButton.onClick.AddListener(() =>
            {
                MinigameManager.Instance.ClosePipeMinigame();
            });
        }

        if (startFlowButton != null)
        {
            startFlowButton.onClick.RemoveAllListeners();
            startFlowButton.onClick.AddListener(StartFlowEarly);
        }
    }

    // ========= Grid creation =========

    private void BuildGrid()
    {
        if (gridParent == null || tilePrefab == null || straightSprite == null ||
            cornerSprite == null || crossSprite == null)
        {
            Debug.LogError("PipeMinigameController missing references.");
            return;
        }

        // Walks children backwards and keeps the two arrows, which may sit under the same parent;
        // Destroy takes effect at the end of the frame, but the tiles array is replaced below so
        // old tiles are no longer referenced.
        for (int i = gridParent.childCount - 1; i >= 0; i--)
        {
            Transform child = gridParent.GetChild(i);
            if (child == startArrow || child == endArrow)
                continue;

            Destroy(child.gameObject);
        }

        tiles = new PipeTile[width, height];
        CreateGridVisual();

        solutionPath = BuildRandomPathLeftToRight();
        startPos = solutionPath[0];
        endPos = solutionPath[solutionPath.Count - 1];

        ApplyPipesToPath(solutionPath);
        AddRandomPipesOutsidePath(solutionPath);
        PlaceArrows(solutionPath);

        // Runs last because SetupShape puts each tile at its solved rotation; scrambling adds 0 to
        // 3 quarter turns, so some tiles may already sit solved.
        foreach (var tile in tiles)
            tile.Scramble();
    }

    private void CreateGridVisual()
    {
        // Centres the grid on the parent: with 6 cells of 64 and spacing 4, total width is 6*64 +
        // 5*4 = 404, the first centre is at -202 + 32 = -170, and column 5 lands at -170 + 5*68 =
        // 170.
        float totalWidth = width * cellSize + (width - 1) * spacing;
        float totalHeight = height * cellSize + (height - 1) * spacing;

        float startX = -totalWidth / 2f + cellSize / 2f;
        float startY = totalHeight / 2f - cellSize / 2f;

        // Each row subtracts from startY, so larger y sits lower on screen.
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                PipeTile tile = Instantiate(tilePrefab, gridParent);

                RectTransform rt = tile.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(cellSize, cellSize);
                rt.anchoredPosition = new Vector2(
                    startX + x * (cellSize + spacing),
                    startY - y * (cellSize + spacing)
                );

                tile.gridX = x;
                tile.gridY = y;
                tiles[x, y] = tile;
            }
        }
    }

    // ========= Path generation =========

    private List<Vector2Int> BuildRandomPathLeftToRight()
    {
        // Each attempt picks a random entry row in column 0, with a fresh visited array so a
        // failed try can't block the next.
        for (int attempt = 0; attempt < 50; attempt++)
        {
            int startRow = Random.Range(0, height);
            Vector2Int start = new Vector2Int(0, startRow);

            List<Vector2Int> path = new List<Vector2Int>();
            bool[,] visited = new bool[width, height];

            if (DepthFirstSearch(start, visited, path))
                return path;
        }

        Debug.LogWarning("DFS path failed, using fallback snake path.");
        return BuildSnakePath();
    }

    /// <summary>
    /// The path holds the current branch of a depth-first walk: each cell is marked and appended,
    /// any cell in the last column ends the search, and a dead end pops its own cell before
    /// returning false. Visited marks are not cleared on backtrack, so each cell is entered at most
    /// once per search. Shuffled directions let routes wander, including leftward steps, and
    /// recursion can go as deep as width * height.
    /// </summary>
    private bool DepthFirstSearch(Vector2Int current, bool[,] visited, List<Vector2Int> path)
    {
        visited[current.x, current.y] = true;
        path.Add(current);

        if (current.x == width - 1)
            return true;

        var dirs = new List<Vector2Int>
        {
            Vector2Int.right,
            Vector2Int.up,
            Vector2Int.down,
            Vector2Int.left
        };
        Shuffle(dirs);

        foreach (var d in dirs)
        {
            Vector2Int next = current + d;
            if (next.x < 0 || next.x >= width || next.y < 0 || next.y >= height)
                continue;
            if (visited[next.x, next.y])
                continue;

            if (DepthFirstSearch(next, visited, path))
                return true;
        }

        // Removes only this call's cell, so the path again ends at the caller's cell.
        path.RemoveAt(path.Count - 1);
        return false;
    }

    /// <summary>
    /// Walks column 0 with y increasing, column 1 with y decreasing and so on, so each step is to
    /// an adjacent cell; a 2 by 2 grid gives (0,0), (0,1), (1,1), (1,0).
    /// </summary>
    private List<Vector2Int> BuildSnakePath()
    {
        List<Vector2Int> path = new List<Vector2Int>();

        for (int x = 0; x < width; x++)
        {
            if (x % 2 == 0)
            {
                for (int y = 0; y < height; y++)
                    path.Add(new Vector2Int(x, y));
            }
            else
            {
                for (int y = height - 1; y >= 0; y--)
                    path.Add(new Vector2Int(x, y));
            }
        }

        return path;
    }

    /// <summary>
    /// Fisher-Yates shuffle; integer Random.Range excludes its upper bound, so r runs from i to
    /// Count - 1.
    /// </summary>
    private void Shuffle<T>(List<T> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int r = Random.Range(i, list.Count);
            (list[i], list[r]) = (list[r], list[i]);
        }
    }

    /// <summary>
    /// Finds how many quarter turns move the corner's base openings, left (3) and down (2), onto
    /// the two given directions, compared as unordered sets. Example: prev left (3) and next up (0)
    /// give {3, 0}; rot 0 yields {3, 2}, rot 1 yields {0, 3}, so it returns 1. Two opposite
    /// directions match nothing and get 0.
    /// </summary>
    private int GetCornerRotationForDirs(Vector2Int prev, Vector2Int next)
    {
        int[] baseDirs = new int[] { 3, 2 }; // corner sprite default connects from left + down
        HashSet<int> targetDirs = new HashSet<int>
        {
            DirectionToIndex(prev),
            DirectionToIndex(next)
        };

        for (int rot = 0; rot < 4; rot++)
        {
            HashSet<int> rotated = new HashSet<int>
            {
                (baseDirs[0] + rot) % 4,
                (baseDirs[1] + rot) % 4
            };

            if (rotated.SetEquals(targetDirs))
                return rot;
        }

        return 0;
    }

    // ========= Pipes & paths =========

    private void ApplyPipesToPath(List<Vector2Int> path)
    {
        for (int i = 0; i < path.Count; i++)
        {
            Vector2Int pos = path[i];
            PipeTile tile = tiles[pos.x, pos.y];

            // A cross is open on all four sides, so the exit takes water from any neighbour
            // whatever its rotation.
            if (i == path.Count - 1) // last tile always cross
            {
                tile.SetupShape(PipeTile.PipeShape.Cross, crossSprite, 0);
                continue;
            }

            // The entry cell treats water as arriving from the left, matching FlowAlongPath's
            // check for an opening on side 3.
            Vector2Int prevDir = (i == 0) ? Vector2Int.left : (path[i - 1] - path[i]);
            Vector2Int nextDir = (i == path.Count - 1) ? Vector2Int.right : (path[i + 1] - path[i]);

            prevDir = ClampDir(prevDir);
            nextDir = ClampDir(nextDir);

            PipeTile.PipeShape shape;
            int rot;

            // Opposite directions share a coordinate, e.g. left (-1,0) and right (1,0) share y =
            // 0, so they need a straight piece: rot 0 keeps its up/down openings, rot 1 turns them
            // to right/left. Perpendicular pairs fall to the corner case.
            if (prevDir.x == nextDir.x || prevDir.y == nextDir.y)
            {
                shape = PipeTile.PipeShape.Straight;
                rot = (prevDir.x == 0 && nextDir.x == 0) ? 0 : 1;
            }
            else
            {
                shape = PipeTile.PipeShape.Corner;
                rot = GetCornerRotationForDirs(prevDir, nextDir);
            }

            Sprite sprite = (shape == PipeTile.PipeShape.Straight) ? straightSprite : cornerSprite;
            tile.SetupShape(shape, sprite, rot);
        }
    }

    /// <summary>
    /// Keeps each component in -1..1, e.g. (3, -2) becomes (1, -1), so DirectionToIndex can compare
    /// against unit vectors.
    /// </summary>
    private Vector2Int ClampDir(Vector2Int v)
    {
        return new Vector2Int(Mathf.Clamp(v.x, -1, 1), Mathf.Clamp(v.y, -1, 1));
    }

    /// <summary>
    /// Off-route cells get an even chance of straight or corner and a random quarter turn, never a
    /// cross; they can still connect to the route and carry water.
    /// </summary>
    private void AddRandomPipesOutsidePath(List<Vector2Int> path)
    {
        HashSet<Vector2Int> pathSet = new HashSet<Vector2Int>(path);

        foreach (var tile in tiles)
        {
            Vector2Int pos = new Vector2Int(tile.gridX, tile.gridY);
            if (pathSet.Contains(pos))
                continue;

            bool straight = Random.value < 0.5f;
            PipeTile.PipeShape shape =
                straight ? PipeTile.PipeShape.Straight : PipeTile.PipeShape.Corner;

            int rot = Random.Range(0, 4);
            Sprite sprite = straight ? straightSprite : cornerSprite;

            tile.SetupShape(shape, sprite, rot);
        }
    }

    // ========= Arrows =========

    private void PlaceArrows(List<Vector2Int> path)
    {
        // Arrows are optional; without both the puzzle still runs.
        if (startArrow == null || endArrow == null) return;

        Vector2Int startCell = path[0];
        Vector2Int endCell = path[path.Count - 1];

        RectTransform startRT = tiles[startCell.x, startCell.y].GetComponent<RectTransform>();
        RectTransform endRT   = tiles[endCell.x, endCell.y].GetComponent<RectTransform>();

        // Places each arrow 0.7 of a cell outside its cell, left of the entry and right of the
        // exit: at cellSize 64 that is 44.8 units from the tile centre.
        float offsetX = cellSize * 0.7f;
        startArrow.anchoredPosition = startRT.anchoredPosition + new Vector2(-offsetX, 0f);
        endArrow.anchoredPosition   = endRT.anchoredPosition   + new Vector2(offsetX, 0f);
    }

    // ========= Countdown & flow =========

    IEnumerator CountdownAndFlow()
    {
        // Ticks in whole realtime seconds, so it runs even when Time.timeScale is 0, and stops
        // once flow has started. With countdownTime 2.5 it shows 3, 2, 1 because of the ceiling.
        for (float t = countdownTime; t > 0f && !flowHasStarted; t -= 1f)
        {
            if (countdownText != null)
                countdownText.text = Mathf.CeilToInt(t).ToString();

            yield return new WaitForSecondsRealtime(1f);
        }

        if (countdownText != null)
            countdownText.text = "";

        // The button already started the flow, so it must not be run again.
        if (flowHasStarted)
        {
            yield break;
        }

        StartFlow();
    }

    /// <summary>
    /// Hooked to the start button in HookButtons; StartFlow's guard makes extra presses do nothing.
    /// </summary>
    public void StartFlowEarly()
    {
        StartFlow();
    }

    private void StartFlow()
    {
        if (flowHasStarted)
            return;
        flowHasStarted = true;

        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
        }

        if (startFlowButton != null)
        {
            startFlowButton.gameObject.SetActive(false);
        }

        if (countdownText != null)
            countdownText.text = "";

        StartCoroutine(FlowAlongPath());
    }

    /// <summary>
    /// Breadth-first spread from the entry: a cell is marked visited when queued, so it is queued
    /// once, and lit when dequeued, with flowStepDelay realtime seconds between cells. Any
    /// connected route to the exit wins, not only the generated one. All highlights are cleared
    /// first.
    /// </summary>
    IEnumerator FlowAlongPath()
    {
        foreach (var tile in tiles)
            tile.SetFlowHighlight(false);

        PipeTile startTile = tiles[startPos.x, startPos.y];
        // The entry cell must open toward the start arrow on side 3, or the run fails before any
        // spreading.
        if (!PipeHasOpening(startTile, 3))
        {
            Debug.Log("LOSE: entry pipe is closed to the arrow.");
            HandleLose();
            yield break;
        }

        Queue<Vector2Int> q = new Queue<Vector2Int>();
        HashSet<Vector2Int> visited = new HashSet<Vector2Int>();

        q.Enqueue(startPos);
        visited.Add(startPos);
        bool reachedEnd = false;

        while (q.Count > 0)
        {
            var pos = q.Dequeue();
            tiles[pos.x, pos.y].SetFlowHighlight(true);

            // Checked on dequeue, so the exit is lit before the win is reported.
            if (pos == endPos)
            {
                reachedEnd = true;
                break;
            }

            foreach (var neighbor in GetConnectedNeighbors(pos))
            {
                if (!visited.Contains(neighbor))
                {
                    visited.Add(neighbor);
                    q.Enqueue(neighbor);
                }
            }

            yield return new WaitForSecondsRealtime(flowStepDelay);
        }

        if (reachedEnd)
        {
            Debug.Log("WIN: water reached the exit!");
            HandleWin();
        }
        else
        {
            Debug.Log("LOSE: water got blocked.");
            HandleLose();
        }
    }

    // ========= WIN / LOSE behaviour =========

    private void HandleWin()
    {
        if (startFlowButton != null) startFlowButton.gameObject.SetActive(false);

        if (resultText != null)
        {
            resultText.gameObject.SetActive(true);
            resultText.text = "The door opened";
        }
        
        if (door != null)
            door.OpenDoor();

        if (interactable != null)
            interactable.MarkPuzzleSolved();

        StartCoroutine(CloseAfterDelay(1.5f));
    }

    /// <summary>
    /// Unlike a win, nothing closes the minigame here: the start button is hidden and
    /// flowHasStarted stays true, so the message stays until the panel is closed, and the next
    /// enable builds a new puzzle.
    /// </summary>
    private void HandleLose()
    {
        if (startFlowButton != null) startFlowButton.gameObject.SetActive(false);

        if (resultText != null)
        {
            resultText.gameObject.SetActive(true);
            resultText.text = "The door did not open";
        }
    }

    private IEnumerator CloseAfterDelay(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        MinigameManager.Instance.ClosePipeMinigame();
    }

    // ========= Connection logic =========

    private IEnumerable<Vector2Int> GetConnectedNeighbors(Vector2Int pos)
    {
        // Lazily yields in-bounds neighbours, in up, right, down, left order, that share an open
        // side with this cell; edge cells skip outward directions before indexing.
        int x = pos.x;
        int y = pos.y;

        Vector2Int[] dirs =
        {
            Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left
        };

        foreach (var d in dirs)
        {
            int nx = x + d.x;
            int ny = y + d.y;
            if (nx < 0 || nx >= width || ny < 0 || ny >= height)
                continue;

            PipeTile tile = tiles[x, y];
            PipeTile next = tiles[nx, ny];

            if (TilesAreConnected(tile, next, d))
                yield return new Vector2Int(nx, ny);
        }
    }

    /// <summary>
    /// Both facing sides must be open: (d + 2) % 4 is the opposite side, so for d = 1 (right) the
    /// neighbour must open on 3 (left).
    /// </summary>
    private bool TilesAreConnected(PipeTile a, PipeTile b, Vector2Int dir)
    {
        int d = DirectionToIndex(dir);
        bool aOpen = PipeHasOpening(a, d);
        bool bOpen = PipeHasOpening(b, (d + 2) % 4);
        return aOpen && bOpen;
    }

    /// <summary>
    /// Any vector that isn't up, right or down after clamping, including zero and diagonals, maps
    /// to 3.
    /// </summary>
    private int DirectionToIndex(Vector2Int dir)
    {
        dir = ClampDir(dir);

        if (dir == Vector2Int.up) return 0;
        if (dir == Vector2Int.right) return 1;
        if (dir == Vector2Int.down) return 2;
        return 3; // left
    }

    /// <summary>
    /// Base openings are listed by side index at rotation 0: straight opens up and down, corner
    /// opens down and left, and the cross opens all four. Subtracting the rotation maps a world
    /// side back onto the unrotated piece, with +4 keeping it non-negative for rotations 0 to 3.
    /// Example: a corner at rotation 1 asked about up (0) checks (0 - 1 + 4) % 4 = 3, left, which
    /// is open.
    /// </summary>
    private bool PipeHasOpening(PipeTile tile, int dir)
    {
        bool[] baseDirs;

        switch (tile.shape)
        {
            case PipeTile.PipeShape.Straight:
                baseDirs = new bool[] { true, false, true, false };
                break;
            case PipeTile.PipeShape.Corner:
                baseDirs = new bool[] { false, false, true, true };
                break;
            default:
                baseDirs = new bool[] { true, true, true, true };
                break;
        }

        int localDir = (dir - tile.CurrentRotation + 4) % 4;
        return baseDirs[localDir];
    }
}
