/*
 * Each frame, this script measures how far the player is from this object. While the player is
 * within interactDistance, it shows and places a prompt, tints the mesh, and on E opens a pipe or
 * switch minigame through MinigameManager. Before acting, it hands the linked door and itself to
 * that panel's controller. MarkPuzzleSolved stops all of this and removes the object. Awake must
 * run first, because it finds the player by tag if none is assigned and records the mesh colour
 * that the highlight later restores.
 */
using UnityEngine;

public class Interactable : MonoBehaviour
{
    [SerializeField] private GameObject promptUI;

    [SerializeField] private Transform player;

    [Header("Interaction")]
    [SerializeField] private float interactDistance = 3f;

    [Header("Prompt Placement")]
    [SerializeField] private float promptHeight = 1.6f;
    [SerializeField] private float promptTowardCamera = 0.35f;

    [Header("Minigame")]
    [SerializeField] private MinigameType minigameType = MinigameType.Pipe;

    [Header("Highlight Colors")]
    [SerializeField] private Color highlightColor = new Color(0.4f, 0.8f, 1f, 1f);
    [SerializeField] private Color solvedColor = Color.green;

    private DoorController linkedDoor;
    /// <summary>
    /// Once false, Update returns early, so the prompt, highlight and E key all stop responding.
    /// </summary>
    private bool canInteract = true;

    //Highlight
    private MeshRenderer meshRenderer;
    private Color originalColor;
    private bool puzzleSolved = false;

    private Camera mainCam;

    public DoorController LinkedDoor
    {
        get => linkedDoor;
        set => linkedDoor = value;
    }

    public enum MinigameType
    {
        Pipe,
        Switch
    }

    public void SetMinigameType(MinigameType type)
    {
        minigameType = type;
    }

    private void Awake()
    {
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
                player = playerObj.transform;
        }

        mainCam = Camera.main;

        meshRenderer = GetComponent<MeshRenderer>();

        if (meshRenderer != null)
        {
            // Stored so UpdateHighlight can put this colour back when the player walks out of
            // range.
            originalColor = meshRenderer.material.color;
        }

        if (promptUI != null)
        {
            promptUI.SetActive(false);
        }
    }

    private void Update()
    {
        // If no object tagged Player was found in Awake, player stays null and this object never
        // reacts.
        if (!canInteract || player == null)
            return;

        float distance = Vector3.Distance(player.position, transform.position);
        // The check is inclusive, so with the default of 3 a player exactly 3 units away counts as
        // in range.
        bool inRange = distance <= interactDistance;

        if (promptUI != null)
        {
            promptUI.SetActive(inRange);

            if (inRange)
            {
                UpdatePromptPlacement();
            }
        }

        UpdateHighlight(inRange);

        if (inRange && Input.GetKeyDown(KeyCode.E))
        {
            // Without a manager nothing opens, but the prompt and highlight have still been
            // updated this frame.
            if (MinigameManager.Instance == null)
                return;

            if(minigameType == MinigameType.Pipe)
            {
                MinigameManager.Instance.OpenPipeMinigame();

                PipeMinigameController controller =
                    MinigameManager.Instance.pipeMinigamePanel.GetComponent<PipeMinigameController>();

                if (controller != null)
                {
                    // These are set on every press, so the controller keeps whichever interactable
                    // opened the panel last.
                    controller.door = linkedDoor;
                    controller.interactable = this;
                }
            }
            else
            {
                // Any type other than Pipe falls through to the switch minigame.
                MinigameManager.Instance.OpenSwitchMinigame();

                SwitchMinigameController controller =
                    MinigameManager.Instance.switchMinigamePanel.GetComponent<SwitchMinigameController>();

                if (controller != null)
                {
                    controller.door = linkedDoor;
                    controller.interactable = this;
                }
            }
        }
    }

    private void UpdatePromptPlacement()
    {
        if (promptUI == null || mainCam == null)
            return;

        // Put prompt near the cube instead of directly on it
        Vector3 targetPosition = transform.position + Vector3.up * promptHeight;

        // Move prompt slightly toward the camera so it does not appear behind the cube
        Vector3 directionToCamera = (mainCam.transform.position - targetPosition).normalized;
        // With the defaults, the prompt sits 1.6 units above the pivot and is then moved 0.35
        // units along the line toward the camera.
        targetPosition += directionToCamera * promptTowardCamera;

        promptUI.transform.position = targetPosition;

        // Make the prompt face the camera
        promptUI.transform.rotation = Quaternion.LookRotation(
            promptUI.transform.position - mainCam.transform.position
        );
    }

    private void UpdateHighlight(bool inRange)
    {
        if (meshRenderer == null)
            return;

        // The solved colour takes priority over the in-range and out-of-range colours.
        if (puzzleSolved)
        {
            meshRenderer.material.color = solvedColor;
            return;
        }

        meshRenderer.material.color = inRange ? highlightColor : originalColor;
    }
    public void MarkPuzzleSolved()
    {
        puzzleSolved = true;
        canInteract = false;

        if (promptUI != null)
            promptUI.SetActive(false);

        if (meshRenderer != null)
            meshRenderer.material.color = solvedColor;

        // Remove from world
        Destroy(gameObject);
    }

    /// <summary>
    /// Does the same as MarkPuzzleSolved, including destroying the object.
    /// </summary>
    public void DisableInteraction()
    {
        MarkPuzzleSolved();
    }
}
