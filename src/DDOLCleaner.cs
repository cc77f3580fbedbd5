/*
 * Destroys everything in the DontDestroyOnLoad scene, either in Awake or from the component's
 * context menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DDOLCleaner : MonoBehaviour
{
    [SerializeField] private bool cleanOnAwake = true;

    void Awake()
    {
        if (cleanOnAwake)
            ClearDontDestroyOnLoad();
    }
    [ContextMenu("Clear DontDestroyOnLoad Now")]
    public void ClearDontDestroyOnLoad()
    {
        // A throwaway object moved into DontDestroyOnLoad exposes that scene so its roots can be
        // listed; the loop skips it and it is destroyed last.
        GameObject temp = new GameObject("__DDOL_TEMP__");
        DontDestroyOnLoad(temp);

        Scene ddol = temp.scene;
        GameObject[] roots = ddol.GetRootGameObjects();

        for (int i = 0; i < roots.Length; i++)
        {
            if (roots[i] != temp)
                Destroy(roots[i]);
        }

        Destroy(temp);
    }
}
