// Example host: plays Unity's part for the game. It starts the player with the first scene, runs
// frames of 1/60 s and turns typed commands into key presses, clicks, hovers and values, and tells
// what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    static GameObject hovered;

    /// <summary>A fresh player: assets made, scenes registered, INTRO loaded.</summary>
    public static void Start()
    {
        Engine.Reset();
        Assets.Create();
        Scenes.Register();
        SceneManager.LoadScene("INTRO");
        Engine.Frame();
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Execute(string line)
    {
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        float Number(int i) => float.Parse(parts[i], CultureInfo.InvariantCulture);
        switch (parts[0])
        {
            case "wait": Engine.Run(Number(1)); return "";
            case "press": Engine.PressKey(Key(parts[1])); Engine.Frame(); return "";
            case "hold":
                Engine.SetKey(Key(parts[1]), true);
                Engine.Run(Number(2));
                Engine.SetKey(Key(parts[1]), false);
                return "";
            case "click": return Click(parts[1], parts.Length > 2 ? int.Parse(parts[2]) : 1);
            case "hover": return Hover(parts[1]);
            case "set": return SetValue(parts[1], parts[2]);
            case "show": return Show();
            default: return $"unknown command: {parts[0]}";
        }
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    /// <summary>The n-th running object of that name (from 1), in the order of the scenes' hierarchies.</summary>
    public static GameObject Find(string name, int n = 1)
    {
        foreach (var go in Running())
            if (go.name == name && --n == 0) return go;
        return null;
    }

    static IEnumerable<GameObject> Running()
    {
        foreach (var scene in Engine.LoadedScenes)
            foreach (var root in scene.GetRootGameObjects())
                foreach (var go in Walk(root))
                    if (go.activeInHierarchy) yield return go;
    }

    static IEnumerable<GameObject> Walk(GameObject go)
    {
        yield return go;
        for (int i = 0; i < go.transform.childCount; i++)
            foreach (var inner in Walk(go.transform.GetChild(i).gameObject)) yield return inner;
    }

    /// <summary>A button clicks only while interactable; a toggle flips; other click handlers are told.</summary>
    public static string Click(string name, int n = 1)
    {
        var go = Find(name, n);
        if (go == null) return $"no active object named {name}";
        var data = new PointerEventData(null);
        foreach (var handler in go.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
        Engine.Frame();
        return "";
    }

    public static string Hover(string name)
    {
        var go = Find(name);
        if (go == null) return $"no active object named {name}";
        var data = new PointerEventData(null);
        if (hovered != null)
            foreach (var handler in hovered.GetComponents<IPointerExitHandler>()) handler.OnPointerExit(data);
        hovered = go;
        foreach (var handler in go.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(data);
        Engine.Frame();
        return "";
    }

    public static string SetValue(string name, string value)
    {
        var go = Find(name);
        if (go == null) return $"no active object named {name}";
        if (go.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
        else if (go.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = value == "true" || value == "1";
        else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = int.Parse(value);
        else return $"{name} holds no slider, toggle or dropdown";
        Engine.Frame();
        return "";
    }

    /// <summary>The loaded scenes (the active one marked *), the texts, buttons and values on screen, the
    /// minimap drawn in characters and the player's place and health.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        var active = SceneManager.GetActiveScene();
        sb.AppendLine("scenes: " + string.Join(", ", Engine.LoadedScenes.Select(s => s.name + (s == active ? "*" : ""))));
        foreach (var go in Running())
        {
            foreach (var text in go.GetComponents<TMP_Text>())
                if (text.enabled && text.text.Length > 0) sb.AppendLine($"text {go.name}: {text.text}");
            if (go.GetComponent<Button>() is Button button) sb.AppendLine($"button {go.name}: {(button.interactable ? "interactable" : "not interactable")}");
            if (go.GetComponent<Slider>() is Slider slider) sb.AppendLine($"slider {go.name}: {slider.value.ToString(CultureInfo.InvariantCulture)}");
            if (go.GetComponent<Toggle>() is Toggle toggle) sb.AppendLine($"toggle {go.name}: {toggle.isOn}");
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown && dropdown.options.Count > 0)
                sb.AppendLine($"dropdown {go.name}: {dropdown.options[dropdown.value].text}");
            if (go.name == "MinimapImage" && go.GetComponent<RawImage>().texture is Texture2D map) sb.Append(Minimap(map));
        }
        if (Player.Instance != null)
        {
            var p = Player.Instance.transform.position;
            sb.AppendLine(FormattableString.Invariant($"player: position ({p.x:F1}, {p.y:F1}, {p.z:F1}) health {Player.Instance.GetCurrentHealth()}/{Player.Instance.GetMaxHealth()}"));
        }
        return sb.ToString();
    }

    /// <summary>Top row first: '#' floor in view, '.' floor explored, 'W' a wall seen, ' ' unseen or empty.</summary>
    static string Minimap(Texture2D map)
    {
        var pixels = map.GetPixels32();
        var sb = new StringBuilder("minimap:\n");
        for (int y = map.height - 1; y >= 0; y--)
        {
            var row = new char[map.width];
            for (int x = 0; x < map.width; x++)
            {
                var c = pixels[x + y * map.width];
                row[x] = c.a == 0 ? ' ' : c.r == 0 ? 'W' : c.r > 200 ? '#' : '.';
            }
            sb.AppendLine(new string(row).TrimEnd());
        }
        return sb.ToString();
    }
}
