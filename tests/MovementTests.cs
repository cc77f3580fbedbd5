/*
 * Checks player and camera movement: walking along the isometric diagonal with footsteps, stepping
 * onto low ledges, the GameInput singleton, several camera follow scripts and the minigame walker.
 * Scene tests start from Landed, which waits until the dropped player is physics-driven and at
 * rest so that all measured motion comes from input. Component tests use Engine.Reset and wire
 * their fields directly with Play.Put.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MovementTests
{
    static Transform Landed()
    {
        Play.NewGame();
        var rb = Player.Instance.GetComponent<Rigidbody>();
        Play.RunUntil(() => !rb.isKinematic && rb.linearVelocity == Vector3.zero);
        return Player.Instance.transform;
    }

    [Fact]
    public void Job08_ThePlayerWalksAlongTheCameraDiagonalWithFootsteps()
    {
        var player = Landed();
        var steps = player.GetComponent<AudioSource>();
        var from = player.position;
        Engine.SetKey(KeyCode.W, true);
        Engine.Run(0.5f);
        Assert.True(steps.isPlaying);
        Assert.InRange(player.GetComponent<Rigidbody>().linearVelocity.magnitude, 4.5f, 5.01f);
        Engine.SetKey(KeyCode.W, false);
        Engine.Run(1f);
        var moved = player.position - from;
        // Equal x and z travel with a 45 degree yaw shows that W moves along the camera's diagonal
        // rather than the world z axis.
        Assert.Equal(moved.x, moved.z, 2);
        Assert.InRange(moved.x, 1f, 3f);
        Assert.Equal(45f, player.eulerAngles.y, 0);
        Assert.False(steps.isPlaying);

        Engine.SetKey(KeyCode.D, true);
        Engine.Run(0.3f);
        Time.timeScale = 0f;
        Engine.Frame();
        // Holding D while time is frozen must not keep the footsteps playing.
        Assert.False(steps.isPlaying);
    }

    [Fact]
    public void Job08_ALedgeLowerThanTheStepHeightLiftsThePlayer()
    {
        var player = Landed();
        var ledge = new GameObject("Ledge");
        ledge.AddComponent<BoxCollider>();
        ledge.transform.localScale = new Vector3(4f, 0.5f, 4f);
        // The box is 0.5 tall and centred 0.25 above the player's position, so its top sits 0.5
        // above the floor.
        ledge.transform.position = player.position + new Vector3(4f, 0.25f, 4f);
        float floor = player.position.y;
        Engine.SetKey(KeyCode.W, true);
        Engine.Run(1.2f);
        Engine.SetKey(KeyCode.W, false);
        Engine.Run(0.5f);
        Assert.Equal(floor + 0.5f, player.position.y, 1);
    }

    [Fact]
    public void Job08_GameInputGivesTheNormalizedKeysAndStaysOne()
    {
        Landed();
        var input = GameInput.Instance;
        Engine.SetKey(KeyCode.W, true);
        Engine.SetKey(KeyCode.D, true);
        // W plus D gives (1, 1), which normalizes to about (0.71, 0.71), one over the square root
        // of two.
        Assert.Equal(0.71f, input.GetMovementVectorNormalized().x, 2);
        Assert.Equal(0.71f, input.GetMovementVectorNormalized().y, 2);
        Engine.SetKey(KeyCode.W, false);
        Engine.SetKey(KeyCode.D, false);
        Assert.Equal(Vector2.zero, input.GetMovementVectorNormalized());

        SceneManager.LoadScene("upgrades");
        Engine.Run(0.5f);
        // Getting the same instance after loading another scene shows that GameInput persists
        // across loads.
        Assert.Same(input, GameInput.Instance);
        Assert.Null(Play.Find("GameInput", 2));
    }

    [Fact]
    public void Job08_EachCameraScriptFollowsItsTarget()
    {
        Engine.Reset();
        var target = new GameObject("Target").transform;
        target.position = new Vector3(10f, 0f, 10f);
        target.tag = "Player";
        var follow = Play.Put(new GameObject("Follow").AddComponent<CameraFollow>(), "player", target);
        var movement = Play.Put(new GameObject("Movement").AddComponent<CameraMovement>(), "target", target);
        // Iso gets no target field, and only the Player tag on the target links the two.
        var iso = new GameObject("Iso").AddComponent<IsometricCameraFollow>();
        var plain = Play.Put(new GameObject("Plain").AddComponent<Follow>(), "target", target);
        Engine.Run(3f);
        // Each script keeps its own offset from the target at (10, 0, 10): (0, 10, -20) for
        // CameraFollow, (-5, 5, -5) for CameraMovement, (0, 15, -10) for Iso, and exactly (0, 2,
        // 0) for Follow.
        Assert.True(Vector3.Distance(follow.transform.position, new Vector3(10f, 10f, -10f)) < 0.1f);
        Assert.Equal(Quaternion.Euler(40f, 40f, 0f), follow.transform.rotation);
        Assert.True(Vector3.Distance(movement.transform.position, new Vector3(5f, 5f, 5f)) < 0.1f);
        Assert.Equal(Quaternion.Euler(35f, 45f, 0f), movement.transform.rotation);
        Assert.True(Vector3.Distance(iso.transform.position, new Vector3(10f, 15f, 0f)) < 0.1f);
        Assert.Equal(new Vector3(10f, 2f, 10f), plain.transform.position);
    }

    [Fact]
    public void Job08_PlayerMinigameMovesByTheAxesUnlessAMinigameIsOpen()
    {
        Engine.Reset();
        var walker = new GameObject("Walker").AddComponent<PlayerMinigame>().transform;
        Engine.Frame();
        Engine.SetKey(KeyCode.D, true);
        Engine.Run(1f);
        // Holding D for 1 s moves the walker about 7 units along x.
        Assert.Equal(7f, walker.position.x, 0);
        new GameObject("Minigames").AddComponent<MinigameManager>().OpenPipeMinigame();
        // Time is set back to 1, so a walker that stops shows the open minigame blocks it rather
        // than a pause.
        Time.timeScale = 1f;
        var at = walker.position;
        Engine.Run(0.5f);
        Assert.Equal(at, walker.position);
    }
}
