/*
 * Forces the cursor visible and unlocked every frame, undoing changes made elsewhere.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    void Update()
    {
        Cursor.visible   = true;
        Cursor.lockState = CursorLockMode.None;
    }
}
