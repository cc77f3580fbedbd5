/*
 * Holds one on/off switch. Init gives it a controller, an index and a start state. Clicks are
 * passed to the controller, which decides when to call Toggle or SetState.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchTile : MonoBehaviour
{
    [SerializeField] private Image switchImage; // assign in editor (child Image)

    private bool isOn = true;
    public bool IsOn => isOn;
    
    private SwitchMinigameController controller;
    private int index;

    private void Awake()
    {
        if (switchImage == null)
        {
            switchImage = GetComponent<Image>();
        }

    }
    
    public void Init(SwitchMinigameController controller, int index, bool startOn)
    {
        this.controller = controller;
        this.index = index;
        SetState(startOn);
    }

    /// <summary>
    /// This does not change the tile's own state. Without a controller set by Init, a click does
    /// nothing.
    /// </summary>
    public void OnClick()
    {
        if (controller != null)
        {
            controller.OnSwitchClicked(index);
        }
    }
    
    public void SetState(bool value)
    {
        isOn = value;

        if (switchImage != null)
        {
            RectTransform rt = switchImage.rectTransform;
            Vector3 s = rt.localScale;
            // The state is shown by mirroring the image vertically: y scale is 1 when on and -1
            // when off, and x and z stay as they were.
            s.y = isOn ? 1f : -1f;
            rt.localScale = s;
        }
    }
    
    public void Toggle()
    {
        SetState(!isOn);
    }
}
