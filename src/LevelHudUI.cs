/*
 * Shows the level generator's label in a TextMeshPro text, waiting until generation has finished
 * before the first refresh and then refreshing every frame.
 */
using TMPro;
using UnityEngine;
public class LevelHudUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private LevelGenerator generator;

    private System.Collections.IEnumerator Start()
    {
        if (!generator)
            generator = FindFirstObjectByType<LevelGenerator>();

        // If no generator exists the wait ends at once, and Refresh then does nothing.
        while (generator != null && !generator.IsGenerated)
            yield return null;

        Refresh();
    }

    private void Update() => Refresh();

    public void Refresh()
    {
        if (levelText == null || generator == null)
            return;

        levelText.text = generator.GetLevelLabel();
    }
}
