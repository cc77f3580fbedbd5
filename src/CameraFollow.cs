/*
 * Each frame, after all updates, eases this camera toward the player plus a fixed offset and locks
 * its view at 40 by 40 degrees.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] private Transform player;  
    [SerializeField] private float followSpeed = 5f;
    [SerializeField] private Vector3 offset = new Vector3(0, 10, -20);  

    private void LateUpdate()
    {
        if (player == null)
        {
            return;
        }

        Vector3 targetPos = player.position + offset;

        // Factor is speed times frame time: 5 at 0.02 s closes 10% of the gap per frame.
        transform.position = Vector3.Lerp(
            transform.position,
            targetPos,
            followSpeed * Time.deltaTime
        );

        transform.rotation = Quaternion.Euler(40f, 40f, 0f);
    }
}
