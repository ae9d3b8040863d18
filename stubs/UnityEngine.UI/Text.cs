// Stand-in for UnityEngine.UI: Text keeping its string, font and style, with a generator that breaks lines by an estimated glyph width.
namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Font m_Font;
        [SerializeField] [TextArea(3, 10)] protected string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        TextGenerator m_TextCache;
        TextGenerator m_TextCacheForLayout;

        /// <summary>
        /// These setters only store values. Unlike Unity, none of them marks vertices or layout
        /// dirty, so no rebuild follows a change.
        /// </summary>
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
        public bool alignByGeometry { get; set; }
        /// <summary>
        /// This is fixed at 1 here. Unity derives it from the canvas scale factor and the font, so
        /// layout sizes there can differ.
        /// </summary>
        public float pixelsPerUnit { get { return 1f; } }

        public TextGenerator cachedTextGenerator { get { return m_TextCache ?? (m_TextCache = new TextGenerator()); } }
        public TextGenerator cachedTextGeneratorForLayout { get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); } }

        /// <summary>
        /// This is always null, while Unity returns the texture of the font's material when a font
        /// is set.
        /// </summary>
        public override Texture mainTexture { get { return null; } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // Unlike Unity, alignByGeometry is not copied into these settings.
            return new TextGenerationSettings
            {
                generationExtents = extents,
                font = m_Font,
                fontSize = m_FontSize,
                fontStyle = m_FontStyle,
                lineSpacing = m_LineSpacing,
                richText = m_RichText,
                textAnchor = m_Alignment,
                color = color,
                resizeTextForBestFit = m_BestFit,
                resizeTextMinSize = m_MinSize,
                resizeTextMaxSize = m_MaxSize,
                horizontalOverflow = m_HorizontalOverflow,
                verticalOverflow = m_VerticalOverflow,
                scaleFactor = 1f,
                pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f)
            };
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float preferredWidth
        {
            get { return cachedTextGeneratorForLayout.GetPreferredWidth(text, GetGenerationSettings(Vector2.zero)); }
        }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight
        {
            get
            {
                var width = rectTransform != null ? rectTransform.rect.size.x : 0f;
                return cachedTextGeneratorForLayout.GetPreferredHeight(text, GetGenerationSettings(new Vector2(width, 0f)));
            }
        }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
    }
}
