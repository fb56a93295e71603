// Stand-in for TMPro (TextMeshPro package): text components, input field, dropdown, font asset; values kept.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        // Rough layout estimate: half an em per character, one em per line.
        public float preferredWidth { get { float w = 0; foreach (var l in Lines()) w = Mathf.Max(w, l.Length * fontSize * 0.5f); return w; } }
        public float preferredHeight => Lines().Length * fontSize;
        string[] Lines() => (text ?? "").Split('\n');
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum InputType { Standard, Password = 2 }
        /// <summary>
        /// Setting text fires no event, unlike TMP_InputField, whose text setter raises
        /// onValueChanged.
        /// </summary>
        public string text { get; set; } = "";
        public InputType inputType { get; set; }
        public void ForceLabelUpdate() { }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        int m_Value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value
        {
            get => m_Value;
            set { int v = value < 0 ? 0 : value > options.Count - 1 ? options.Count - 1 : value; if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
        }
        public void AddOptions(List<string> options) { foreach (var o in options) this.options.Add(new OptionData(o)); }
        public void ClearOptions() { options.Clear(); m_Value = 0; }
        public void RefreshShownValue() { }
    }
}
