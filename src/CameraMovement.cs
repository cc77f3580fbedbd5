/*
 * Follows a target with a smoothed position at a fixed offset, and sets a fixed pitch and yaw so
 * the view never turns with the target.
 */
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Transform target;

    // Follow settings
    [Header("Follow")]
    [SerializeField] private float smoothSpeed = 0.125f;
    [SerializeField] private Vector3 offset = new Vector3(-5f, 5f, -5f);

    // Fixed rotation settings
    [Header("Fixed Rotation")]
    [SerializeField] private float baseYaw = 45f;
    [SerializeField] private float pitch = 35f;     

    /// <summary>
    /// LateUpdate runs after Update, so the camera sees the target's position after it has moved
    /// this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!target)
            return;

        Vector3 desiredPosition = target.position + offset;
        // A constant fraction per frame closes 12.5% of the gap each frame, so follow speed
        // depends on frame rate.
        transform.position = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);

        transform.rotation = Quaternion.Euler(pitch, baseYaw, 0f);
    }
}
