// Stand-in for TextMeshPro (TMPro): TMP_Text and TextMeshProUGUI, TMP_InputField, TMP_FontAsset
// and FontStyles. Laying out glyphs is the renderer's part: these keep the values set on them.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Italic = 2
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public FontStyles fontStyle { get; set; }
        public TMP_FontAsset font { get; set; }

        // The alpha of the text's color.
        public float alpha
        {
            get { return color.a; }
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }
}
