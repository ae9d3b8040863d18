// Stand-in for TMPro (TextMesh Pro): text components keeping their string, font asset and style; fonts are plain data assets.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
    }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public partial class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public partial class TMP_FontAsset : TMP_Asset
    {
        public Texture2D atlas;
        /// <summary>
        /// Every character counts as present here; TextMesh Pro checks the font asset's character
        /// table.
        /// </summary>
        public bool HasCharacter(char character) { return true; }
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRightToLeft;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public FontStyles fontStyle { get; set; }
        public bool isRightToLeftText { get { return m_isRightToLeft; } set { m_isRightToLeft = value; } }
        public bool richText { get; set; } = true;
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }

        /// <summary>
        /// Counts characters at half the font size each, "abcd" at 36 giving 72; TextMesh Pro
        /// measures the font's glyphs.
        /// </summary>
        public float preferredWidth { get { return (m_text ?? "").Length * m_fontSize * 0.5f; } }
        /// <summary>
        /// Lines times 1.2 times the size, two lines at 36 giving 86.4, not the font's line
        /// metrics.
        /// </summary>
        public float preferredHeight { get { return (m_text ?? "").Split('\n').Length * m_fontSize * 1.2f; } }

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(string sourceText, float arg0) { text = Format(sourceText, arg0); }
        public void SetText(string sourceText, float arg0, float arg1) { text = Format(sourceText, arg0, arg1); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = Format(sourceText, arg0, arg1, arg2); }

        /// <summary>TextMesh Pro's "{0}" / "{0:2}" placeholders (the number after the colon is the decimal count).</summary>
        static string Format(string source, params float[] args)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                int close = source[i] == '{' ? source.IndexOf('}', i) : -1;
                if (close < 0) { sb.Append(source[i]); continue; }
                var inner = source.Substring(i + 1, close - i - 1).Split(':');
                int index, decimals = 0;
                if (!int.TryParse(inner[0], out index) || index >= args.Length) { sb.Append(source[i]); continue; }
                if (inner.Length > 1) int.TryParse(inner[1], out decimals);
                sb.Append(args[index].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture));
                i = close;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Does nothing here; TextMesh Pro rebuilds the mesh and text info at once.
        /// </summary>
        public void ForceMeshUpdate() { }
        public void ForceMeshUpdate(bool ignoreActiveState) { }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }
}
