/*
 * Keeps one input source alive across scene loads and exposes the player's move input as a
 * direction. The first instance persists and creates and enables the player action map, while
 * later instances destroy themselves before creating any actions. The map is then enabled and
 * disabled with the component and released when it is destroyed.
 */
using UnityEngine;

public class GameInput : MonoBehaviour
{
    private PlayerInputActions playerInputActions;
    public static GameInput Instance { get; private set; }
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log("GameInput set to DontDestroyOnLoad");
        }
        else
        {
            Debug.Log("Duplicate GameInput destroyed");
            Destroy(gameObject);
            return;
        }
        
        // Comes after the singleton check, so a duplicate never allocates actions. Its OnEnable
        // and OnDestroy then find the field null and do nothing.
        playerInputActions = new PlayerInputActions();
        playerInputActions.Player.Enable();
    }
    
    public Vector2 GetMovementVectorNormalized()
    {
        Vector2 inputVector = playerInputActions.Player.Move.ReadValue<Vector2>();
        // Diagonal (1,1) becomes about (0.71,0.71), so diagonals are not faster. Zero input stays
        // zero.
        inputVector = inputVector.normalized;
        return inputVector;
    }
    
    private void OnEnable()
    {
        if (playerInputActions != null)
        {
            playerInputActions.Player.Enable();
        }
    }
    
    private void OnDisable()
    {
        if (playerInputActions != null)
        {
            playerInputActions.Player.Disable();
        }
    }
    
    private void OnDestroy()
    {
        if (playerInputActions != null)
        {
            playerInputActions.Player.Disable();
            playerInputActions.Dispose();
        }
    }
}
