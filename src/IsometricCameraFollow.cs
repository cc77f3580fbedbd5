/*
 * Eases the camera toward a target plus an offset, at a fixed angle. When no target is assigned,
 * it finds the Player-tagged object. The angle is applied once in Start. Following runs in either
 * FixedUpdate or LateUpdate, chosen by a flag, and never in both.
 */
using UnityEngine;

public class IsometricCameraFollow : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Transform target;
    
    [Header("Camera Settings")]
    [SerializeField] private Vector3 offset = new Vector3(0f, 15f, -10f);
    /// <summary>
    /// A fixed fraction per call, not scaled by time: 0.125 closes one eighth of the remaining gap
    /// each call, so the follow rate depends on the physics step or the frame rate.
    /// </summary>
    [SerializeField] private float smoothSpeed = 0.125f;
    [SerializeField] private bool useFixedUpdate = true;
    
    [Header("Angle")]
    [SerializeField] private Vector3 cameraRotation = new Vector3(45f, 45f, 0f);
    
    private void Start()
    {
        // Applied only here, so later changes to cameraRotation have no effect.
        transform.rotation = Quaternion.Euler(cameraRotation);
        
        if (target == null)
        {
            // Searched only once at Start. A player spawned later is not picked up, and
            // FollowTarget keeps returning early.
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                target = playerObj.transform;
                Debug.Log("Camera found player automatically!");
            }
            else
            {
                Debug.LogWarning("No player found! Make sure your player has the 'Player' tag.");
            }
        }
    }
    
    private void LateUpdate()
    {
        if (!useFixedUpdate)
        {
            FollowTarget();
        }
    }
    
    private void FixedUpdate()
    {
        if (useFixedUpdate)
        {
            FollowTarget();
        }
    }
    
    private void FollowTarget()
    {
        if (target == null)
        {
            return;
        }
        
        Vector3 desiredPosition = target.position + offset;
        
        Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);
        
        transform.position = smoothedPosition;
    }
}
