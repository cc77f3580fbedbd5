// Stand-in for Unity: time, input, application, screen, settings, logging, JSON, resources, layers
// and the inspector attributes, each kept to what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>Inside FixedUpdate this is fixedDeltaTime, as in Unity.</summary>
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDelta = dt;
            // The step is not capped here, while Unity limits deltaTime by Time.maximumDeltaTime
            // after a long frame.
            scaledDelta = dt * timeScale;
            time += scaledDelta;
            unscaledTime += dt;
        }

        internal static void Reset()
        {
            timeScale = 1f; fixedDeltaTime = 0.02f;
            scaledDelta = unscaledDelta = time = unscaledTime = 0f;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);

        /// <summary>"Horizontal" reads A/D and the left/right arrows, "Vertical" W/S and up/down, each -1, 0 or 1.</summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                default: throw new ArgumentException($"No axis '{axisName}': only Horizontal and Vertical are known.");
            }
        }

        /// <summary>Plain: the same as GetAxisRaw, without Unity's smoothing.</summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        static float Axis(KeyCode pos, KeyCode pos2, KeyCode neg, KeyCode neg2)
            => (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>Ends the player: the host stops at the end of the frame.</summary>
        public static void Quit() => Engine.QuitRequested = true;

        /// <summary>The stand-in's own setter lets tests point it at a folder of their own.</summary>
        public static string persistentDataPath
        {
            // Uses a fixed folder under the local application data folder, not one built from the
            // company and product names in the player settings as Unity's is.
            get => dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "DefaultCompany", "Game");
            set => dataPath = value;
        }
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
    }

    /// <summary>A plain display: a fixed list of modes, the current one and the window mode.</summary>
    public static class Screen
    {
        static readonly Resolution[] modes =
        {
            Mode(1920, 1080, 60), Mode(1280, 720, 60), Mode(1920, 1080, 144), Mode(800, 600, 60), Mode(1280, 720, 144)
        };

        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static Resolution currentResolution { get; private set; }
        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            currentResolution = new Resolution { width = width, height = height, refreshRateRatio = currentResolution.refreshRateRatio };
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            currentResolution = modes[2];
            fullScreen = true;
        }

        static Resolution Mode(int w, int h, uint hz) => new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = hz, denominator = 1 } };
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>Kept in memory; Save writes them to a file of their own in Engine.PrefsFolder, one
    /// "key=int:value" or "key=float:value" a line, and a start of the player reads them back.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Engine.PrefsFolder, "playerprefs.txt");

        public static int GetInt(string key, int defaultValue) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static float GetFloat(string key, float defaultValue) => prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => prefs[key] = value;

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in prefs) lines.Add(FormattableString.Invariant($"{pair.Key}={(pair.Value is int ? "int" : "float")}:{pair.Value}"));
            Directory.CreateDirectory(Engine.PrefsFolder);
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>Forgets them and reads back those last saved.</summary>
        internal static void Load()
        {
            prefs.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                int eq = line.LastIndexOf('='), colon = line.IndexOf(':', eq + 1);
                if (eq < 0 || colon < 0) continue;
                string key = line.Substring(0, eq), type = line.Substring(eq + 1, colon - eq - 1), value = line.Substring(colon + 1);
                if (type == "int" && int.TryParse(value, CultureInfo.InvariantCulture, out int i)) prefs[key] = i;
                else if (type == "float" && float.TryParse(value, CultureInfo.InvariantCulture, out float f)) prefs[key] = f;
            }
        }
    }

    public static class QualitySettings
    {
        internal static int level;
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    /// <summary>Hands on to System.Text.Json, writing public fields only, as JsonUtility does.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// IncludeFields picks up public fields only, so a private field marked SerializeField is
        /// neither written nor read here, while Unity's JsonUtility serializes it. FieldsOnly then
        /// drops every property, so properties stay out as they do in Unity.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
        }

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>Draws nothing: there is no editor view here.</summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Resources
    {
        /// <summary>Every asset registered under the folder path whose type is T.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            foreach (var pair in Engine.resources)
                if ((pair.Key == path || pair.Key.StartsWith(path + "/")) && pair.Value is T asset) found.Add(asset);
            return found.ToArray();
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        /// <summary>The stand-in's own: names a user layer, as the project's Tags and Layers settings do.</summary>
        public static void SetLayerName(int layer, string layerName) => names[layer] = layerName;

        internal static void Reset()
        {
            Array.Clear(names, 0, names.Length);
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type requiredComponent { get; }
        public RequireComponent(Type requiredComponent) { this.requiredComponent = requiredComponent; }
    }
}
