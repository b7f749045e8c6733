// Stand-in for the engine's UI graphics Graphic, Text and Image (UnityEngine.UI), written for this project: only what src/ calls; nothing is drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        // Text is measured with a fixed advance per character and a fixed line height, in parts of the
        // font size, since no font is rasterised here.
        const float CharacterWidth = 0.5f, LineHeight = 1.15f;
        static readonly Regex RichTextTag = new Regex("</?(b|i|size|color)(=[^>]*)?>");

        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        string[] Lines() { return RichTextTag.Replace(text ?? "", "").Split('\n'); }

        // The width of the longest line, without wrapping.
        public float preferredWidth
        {
            get
            {
                if (string.IsNullOrEmpty(text)) return 0;
                int longest = 0;
                foreach (string line in Lines()) longest = Math.Max(longest, line.Length);
                return longest * fontSize * CharacterWidth;
            }
        }

        // The height of all lines, wrapped to the width of the text's rect.
        public float preferredHeight
        {
            get
            {
                if (string.IsNullOrEmpty(text)) return 0;
                float width = ((RectTransform)transform).rect.width;
                int lines = 0;
                foreach (string line in Lines())
                    lines += width > 0 ? Math.Max(1, (int)Math.Ceiling(line.Length * fontSize * CharacterWidth / width)) : 1;
                return lines * fontSize * LineHeight;
            }
        }
    }

    public class Image : Graphic
    {
        float fill = 1;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }
}
