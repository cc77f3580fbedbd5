/*
 * A clickable puzzle cell holding its shape and a quarter-turn rotation from 0 to 3, shown as a z
 * rotation of 90 degrees per step. SetupShape sets shape, sprite and solved rotation, Scramble
 * then offsets it, each click adds one turn wrapping 3 back to 0, and the controller reads
 * CurrentRotation to decide which sides are open. SetFlowHighlight swaps between the two colours.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PipeTile : MonoBehaviour, IPointerClickHandler
{
    public enum PipeShape { Straight, Corner, Cross }

    public Image image;

    [HideInInspector] public int gridX;
    [HideInInspector] public int gridY;

    [HideInInspector] public PipeShape shape;
    public int solutionRotation;

    private int currentRotation;
    public int CurrentRotation => currentRotation;

    [Header("Colors")]
    public Color normalColor = Color.white;
    public Color flowColor   = Color.cyan;

    private void Awake()
    {
        if (image == null)
            image = GetComponent<Image>();
    }

    public void SetupShape(PipeShape shape, Sprite sprite, int rotation)
    {
        this.shape = shape;
        solutionRotation = rotation % 4;
        currentRotation = solutionRotation;

        image.sprite = sprite;
        image.color = normalColor;

        ApplyRotation(currentRotation);
    }

    public void Scramble()
    {
        int randomSteps = Random.Range(0, 4);
        // Adds 0 to 3 quarter turns, so a tile can stay solved; the modulo keeps the value in
        // 0..3.
        currentRotation = (currentRotation + randomSteps) % 4;
        ApplyRotation(currentRotation);
    }

    private void ApplyRotation(int rot)
    {
        transform.localRotation = Quaternion.Euler(0, 0, rot * 90f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        currentRotation = (currentRotation + 1) % 4;
        ApplyRotation(currentRotation);
    }

    public void SetFlowHighlight(bool on)
    {
        if (image != null)
            image.color = on ? flowColor : normalColor;
    }
}
