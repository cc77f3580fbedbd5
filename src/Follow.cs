/*
 * Each frame after updates, places this object two units above the target.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
    [SerializeField] private Transform target;

    void LateUpdate()
    {
        transform.position = new Vector3(target.position.x, target.position.y + 2, target.position.z);
    }
}
