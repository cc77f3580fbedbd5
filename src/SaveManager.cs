using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Single instance kept across scenes. It writes and reads the game save as JSON in
/// persistentDataPath, under the file name EnableIfSaveExists looks for.
/// </summary>
public class SaveManager : MonoBehaviour
{
    public static SaveManager Instance { get; private set; }

    [SerializeField] private string saveFileName = "save.underbelly";

    private string SavePath => Path.Combine(Application.persistentDataPath, saveFileName);

    void Awake()
    {
        // A copy brought in by a later scene destroys itself, so the first instance stays.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Overwrites the previous save.
    /// </summary>
    public void Save(GameSave data)
    {
        string folder = Path.GetDirectoryName(SavePath);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);

        File.WriteAllText(SavePath, JsonUtility.ToJson(data));
    }

    public bool HasSave()
    {
        return File.Exists(SavePath);
    }

    /// <summary>
    /// Returns null when there is no save or it cannot be read or parsed; callers treat null as
    /// "no save".
    /// </summary>
    public GameSave Load()
    {
        if (!HasSave()) return null;

        try
        {
            string json = File.ReadAllText(SavePath);
            if (string.IsNullOrWhiteSpace(json)) return null;

            return JsonUtility.FromJson<GameSave>(json);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Could not load save {SavePath}: {e.Message}");
            return null;
        }
    }

    public void DeleteSave()
    {
        if (HasSave())
            File.Delete(SavePath);
    }
}
