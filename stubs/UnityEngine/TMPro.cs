// Stand-in for Unity: the TextMeshPro text and dropdown components as plain state.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>The value stays within the options; a change fires onValueChanged.</summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        int current;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => current;
            set
            {
                int clamped = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1));
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions() { options.Clear(); current = 0; }

        public void AddOptions(List<string> newOptions)
        {
            foreach (var o in newOptions) options.Add(new OptionData(o));
        }
    }
}
