// Stand-in for UnityEngine.UI, TMPro and UnityEngine.Localization: UI components that keep their
// values and fire their callbacks when a value is set with notification.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Selectable : Behaviour { }
    public class Slider : Selectable
    {
        float v;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public event Action<float> onValueChanged;
        public float value { get => v; set { float c = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue); if (c == v) return; v = c; onValueChanged?.Invoke(v); } }
        /// <summary>
        /// Unlike Unity's Slider, this only clamps and skips the rounding that wholeNumbers
        /// applies.
        /// </summary>
        public void SetValueWithoutNotify(float x) => v = Mathf.Clamp(x, minValue, maxValue);
    }
    public class Scrollbar : Selectable { }
    public class ScrollRect : Behaviour
    {
        public RectTransform content { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }
    public class LayoutGroup : Behaviour { }
    public class VerticalLayoutGroup : LayoutGroup { }
    public class ContentSizeFitter : Behaviour { }
    public class LayoutElement : Behaviour { public bool ignoreLayout { get; set; } }
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty here, so no layout is computed; Unity rebuilds the layout under the transform at
        /// once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform rt) { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour { public string text { get; set; } = ""; }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        int v;
        public List<string> options { get; } = new List<string>();
        public event Action<int> onValueChanged;
        public int value { get => v; set { if (value == v) return; v = value; onValueChanged?.Invoke(v); } }
        public void SetValueWithoutNotify(int x) => v = x;
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>A localized-string component that rewrites a label's text.</summary>
    public class LocalizeStringEvent : Behaviour { }
}
