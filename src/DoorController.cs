/*
 * Slides a door open once OpenDoor is called: either this object itself, or its left and right
 * panels when at least one is assigned. Awake records each closed position and an open target
 * offset by openOffset in that object's own rotation. Update then moves toward the target at
 * openSpeed each frame. Within 0.01 units of the target, it marks the door open and disables the
 * matching colliders so the door no longer blocks.
 */
using UnityEngine;

public class DoorController : MonoBehaviour
{
    [Header("Door Movement")]
    public Vector3 openOffset = new Vector3(-3f, 0f, 0f);
    public float openSpeed = 2f;
    
    public Transform leftDoor;
    public Transform rightDoor;
    
    private Vector3 closedPosition;
    private Vector3 openPosition;
    private bool isOpening = false;
    private bool isOpen = false;
    private Collider doorCollider;
    
    // For sliding door system
    private Vector3 leftClosedPosition;
    private Vector3 rightClosedPosition;
    private Vector3 leftOpenPosition;
    private Vector3 rightOpenPosition;
    private Collider leftDoorCollider;
    private Collider rightDoorCollider;

    void Awake()
    {
        closedPosition = transform.position;
        // openOffset is local: with the default (-3,0,0) and a 90 degree yaw, the target lies 3
        // units along world +Z.
        openPosition = closedPosition + transform.rotation * openOffset;
        doorCollider = GetComponent<Collider>();
        
        // Initialize sliding door components
        if (leftDoor != null)
        {
            leftClosedPosition = leftDoor.position;
            // Both panels share openOffset, so they slide apart only if their rotations differ,
            // for example one turned 180 degrees.
            leftOpenPosition = leftClosedPosition + leftDoor.rotation * openOffset;
            leftDoorCollider = leftDoor.GetComponent<Collider>();
        }
        
        if (rightDoor != null)
        {
            rightClosedPosition = rightDoor.position;
            rightOpenPosition = rightClosedPosition + rightDoor.rotation * openOffset;
            rightDoorCollider = rightDoor.GetComponent<Collider>();
        }
    }

    void Update()
    {
        // Nothing moves until OpenDoor sets isOpening, and nothing moves after isOpen is set.
        if (!isOpening || isOpen) return;

        // With no panels assigned, this object itself is the door.
        if (leftDoor == null && rightDoor == null)
        {
            transform.position = Vector3.MoveTowards(transform.position, openPosition, openSpeed * Time.deltaTime);
            
            if (Vector3.Distance(transform.position, openPosition) < 0.01f)
            {
                isOpen = true;
                if (doorCollider != null)
                {
                    doorCollider.enabled = false;
                }
            }
        }
        else
        {
            if (leftDoor != null)
            {
                leftDoor.position = Vector3.MoveTowards(leftDoor.position, leftOpenPosition, openSpeed * Time.deltaTime);
            }
            
            if (rightDoor != null)
            {
                rightDoor.position = Vector3.MoveTowards(rightDoor.position, rightOpenPosition, openSpeed * Time.deltaTime);
            }
            
            // A missing panel counts as already open, so one assigned panel is enough to finish.
            bool leftOpen = leftDoor == null || Vector3.Distance(leftDoor.position, leftOpenPosition) < 0.01f;
            bool rightOpen = rightDoor == null || Vector3.Distance(rightDoor.position, rightOpenPosition) < 0.01f;
            
            if (leftOpen && rightOpen)
            {
                isOpen = true;
                if (leftDoorCollider != null)
                {
                    leftDoorCollider.enabled = false;
                }
                if (rightDoorCollider != null)
                {
                    rightDoorCollider.enabled = false;
                }
            }
        }
    }
    
    /// <summary>
    /// Only starts the motion; a repeat call changes nothing.
    /// </summary>
    public void OpenDoor()
    {
        isOpening = true;
    }
}
