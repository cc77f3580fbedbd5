/*
 * Tests the door puzzles: a pipe grid whose tiles rotate to carry water from the left along a
 * solution path, and a bank of switches that must all be on. OpenPuzzle starts a game, forces the
 * first door's minigame type, stands the player at the door and presses E. The pipe tests then
 * read the controller's private tiles and solutionPath and work out each tile's openings with
 * Openings, Open and Side.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PuzzleTests
{
    /// <summary>Walks up to the first door's interactable, set to the given puzzle, and presses E.</summary>
    static Interactable OpenPuzzle(Interactable.MinigameType type)
    {
        Play.NewGame();
        Play.ClearEnemies();
        var interactable = Play.Find("LEVEL").GetComponentInChildren<Interactable>();
        interactable.SetMinigameType(type);
        var at = interactable.transform.position;
        var rb = Player.Instance.GetComponent<Rigidbody>();
        // Places the player just below the interactable, close enough for the prompt and the
        // highlight colour to appear.
        rb.position = new Vector3(at.x, at.y - 0.2f, at.z);
        rb.linearVelocity = Vector3.zero;
        Engine.Run(0.2f);
        Assert.NotNull(Play.Find("Prompt"));
        Assert.Equal(new Color(0.4f, 0.8f, 1f, 1f), interactable.GetComponent<MeshRenderer>().material.color);
        Engine.PressKey(KeyCode.E);
        Engine.Frame();
        // Opening a puzzle freezes time until the puzzle is closed.
        Assert.Equal(0f, Time.timeScale);
        return interactable;
    }

    /// <summary>
    /// For each shape index, whether the up, right, down and left sides are open at rotation zero.
    /// </summary>
    static readonly bool[][] Openings = { new[] { true, false, true, false }, new[] { false, false, true, true }, new[] { true, true, true, true } };

    /// <summary>
    /// Undoes the tile's rotation to find which unrotated side faces the asked side; for example,
    /// rotation 1 and side 1 (right) read index 0, the unrotated up side.
    /// </summary>
    static bool Open(PipeTile tile, int side) => Openings[(int)tile.shape][(side - tile.CurrentRotation + 4) % 4];

    /// <summary>
    /// Turns a step direction into a side index: up 0, right 1, down 2, and anything else 3 (left).
    /// </summary>
    static int Side(Vector2Int d) => d == Vector2Int.up ? 0 : d == Vector2Int.right ? 1 : d == Vector2Int.down ? 2 : 3;

    static void AssertOpened(Interactable interactable, string resultName)
    {
        var door = interactable.LinkedDoor;
        Assert.Equal("The door opened", Play.Text(resultName));
        Engine.Frame();
        Assert.True(interactable == null);
        // Time resumes within 2 s, and the door's collider turns off within 3 s.
        Play.RunUntil(() => Time.timeScale == 1f, 2f);
        Play.RunUntil(() => !door.GetComponent<Collider>().enabled, 3f);
    }

    [Fact]
    public void Job16_TurningThePipesAlongThePathLetsTheWaterOpenTheDoorAfterTheCountdown()
    {
        var interactable = OpenPuzzle(Interactable.MinigameType.Pipe);
        var pipes = Object.FindFirstObjectByType<PipeMinigameController>();
        var tiles = Play.Get<PipeTile[,]>(pipes, "tiles");
        var path = Play.Get<List<Vector2Int>>(pipes, "solutionPath");
        for (int i = 0; i < path.Count - 1; i++)
        {
            var tile = tiles[path[i].x, path[i].y];
            // The first tile takes water from the left, side 3, and later tiles take it from the
            // previous path cell; each tile is clicked until it opens toward both ends.
            int back = i == 0 ? 3 : Side(path[i - 1] - path[i]), next = Side(path[i + 1] - path[i]);
            while (!Open(tile, back) || !Open(tile, next)) tile.OnPointerClick(null);
        }
        // StartFlow is never clicked, because the flow starts by itself when the countdown ends.
        Play.RunUntil(() => Play.Text("Countdown") == "");
        Assert.Null(Play.Find("StartFlow"));
        Play.RunUntil(() => Play.Find("PipeResult") != null);
        AssertOpened(interactable, "PipeResult");
    }

    [Fact]
    public void Job16_ABlockedEntryKeepsTheDoorShutUntilQuit()
    {
        OpenPuzzle(Interactable.MinigameType.Pipe);
        var pipes = Object.FindFirstObjectByType<PipeMinigameController>();
        var start = Play.Get<List<Vector2Int>>(pipes, "solutionPath")[0];
        var tile = Play.Get<PipeTile[,]>(pipes, "tiles")[start.x, start.y];
        while (Open(tile, 3)) tile.OnPointerClick(null);
        Host.Click("StartFlow");
        // With the entry closed, the result is failure right after StartFlow, and the door stays
        // shut.
        Assert.Equal("The door did not open", Play.Text("PipeResult"));
        Host.Click("PipeQuit");
        Assert.Null(Play.Find("PipePanel"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Job16_SwitchingEverySwitchOnOpensTheDoor()
    {
        var interactable = OpenPuzzle(Interactable.MinigameType.Switch);
        var switches = Object.FindFirstObjectByType<SwitchMinigameController>().switches;
        Assert.Contains(switches, s => !s.IsOn);
        bool wasOn = switches[0].IsOn;
        Host.Click("Switch1");
        Assert.NotEqual(wasOn, switches[0].IsOn);
        // A switch's y scale is 1 when on and -1 when off, which flips it visually.
        Assert.Equal(switches[0].IsOn ? 1f : -1f, switches[0].transform.localScale.y);
        for (int i = 0; i < switches.Length; i++)
            if (!switches[i].IsOn) Host.Click("Switch" + (i + 1));
        AssertOpened(interactable, "SwitchResult");
    }
}
