// Stand-in for UnityEngine (text): TextGenerator breaking a string into lines by an estimated glyph width (half the font size), no glyphs drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public partial struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public partial struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
        public float leading;
    }

    public sealed partial class TextGenerator
    {
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        float m_Width;

        public IList<UILineInfo> lines { get { return m_Lines; } }
        public int characterCount { get; private set; }
        public int fontSizeUsedForBestFit { get; private set; }

        static float GlyphWidth(TextGenerationSettings s) { return Mathf.Max(1, s.fontSize) * 0.5f; }
        static float LineHeight(TextGenerationSettings s) { return Mathf.Max(1, s.fontSize) * 1.15f * (s.lineSpacing <= 0 ? 1f : s.lineSpacing); }

        /// <summary>Breaks the text at newlines, and at spaces where a line would pass the extents' width when wrapping.</summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Lines.Clear();
            str = str ?? string.Empty;
            characterCount = str.Length;
            // Best fit is not done here: the given font size is always reported, while Unity picks
            // a size between the min and max sizes when resizeTextForBestFit is set.
            fontSizeUsedForBestFit = settings.fontSize;
            float glyph = GlyphWidth(settings), lineH = LineHeight(settings);
            // verticalOverflow is ignored here, so no lines are dropped, while Unity's Truncate
            // drops lines that pass the extents' height.
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0;
            int maxChars = wrap ? Mathf.Max(1, (int)(settings.generationExtents.x / glyph)) : int.MaxValue;
            m_Width = 0;
            int start = 0;
            while (true)
            {
                AddLine(start, settings, lineH);
                int nl = str.IndexOf('\n', start);
                int end = nl < 0 ? str.Length : nl;
                while (end - start > maxChars)
                {
                    int cut = str.LastIndexOf(' ', start + maxChars, maxChars);
                    int next = cut > start ? cut + 1 : start + maxChars;
                    m_Width = Mathf.Max(m_Width, (next - start) * glyph);
                    start = next;
                    AddLine(start, settings, lineH);
                }
                m_Width = Mathf.Max(m_Width, (end - start) * glyph);
                if (nl < 0) break;
                start = nl + 1;
            }
            return true;
        }

        void AddLine(int start, TextGenerationSettings s, float lineH)
        {
            m_Lines.Add(new UILineInfo { startCharIdx = start, height = (int)lineH, topY = -m_Lines.Count * lineH, leading = 0 });
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            Populate(str, settings);
            return m_Width;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Populate(str, settings);
            return m_Lines.Count * LineHeight(settings);
        }

        public void Invalidate() { m_Lines.Clear(); characterCount = 0; }
    }
}
