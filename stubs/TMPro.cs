// Stand-in of the Unity engine (not the engine): TextMeshPro's text state, drawn nowhere.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    /// <summary>
    /// Only Center exists here; TextMeshPro's TextAlignmentOptions has many more values.
    /// </summary>
    public enum TextAlignmentOptions { Center }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
