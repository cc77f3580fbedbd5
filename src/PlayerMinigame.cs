using UnityEngine;

public class PlayerMinigame : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private float moveSpeed = 7f;
    [SerializeField] private float rotationSpeed = 10f;

    private void Update()
    {
        // If we're in a minigame, don't move the player
        if (MinigameManager.Instance && MinigameManager.Instance.IsMinigameActive)
            return;

        HandleMovement();
    }

    private void HandleMovement()
    {
        float h = Input.GetAxis("Horizontal"); // A and D keys
        float v = Input.GetAxis("Vertical");   // W and S keys

        // Normalizing gives full speed at any non-zero input and removes the Input.GetAxis ramp
        // for magnitude.
        Vector3 input = new Vector3(h, 0, v).normalized;

        transform.position += input * moveSpeed * Time.deltaTime;

        if (input != Vector3.zero)
        {
            transform.forward = Vector3.Lerp(transform.forward, input, Time.deltaTime * rotationSpeed);
        }
    }
}
