/*
 * Keeps a button interactable only while the save file exists under
 * Application.persistentDataPath, checking when the component is enabled and then every
 * checkInterval seconds.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class EnableIfSaveExists : MonoBehaviour
{
    [SerializeField] private string saveFileName = "save.underbelly";
    [SerializeField, Min(0.05f)] private float checkInterval = 0.25f;

    private Button btn;
    private float nextCheckTime;

    void Awake()
    {
        btn = GetComponent<Button>();
    }

    void OnEnable()
    {
        // Resetting the timer makes the first Update after enabling check again.
        nextCheckTime = 0f;
        Refresh();
    }

    void Update()
    {
        // Uses unscaled time so polling continues while Time.timeScale is zero.
        if (Time.unscaledTime < nextCheckTime) return;
        nextCheckTime = Time.unscaledTime + checkInterval;
        Refresh();
    }

    private void Refresh()
    {
        string fullPath = Path.Combine(Application.persistentDataPath, saveFileName);
        bool exists = File.Exists(fullPath);
        btn.interactable = exists;                // enable or disable CONTINUE
    }
}
