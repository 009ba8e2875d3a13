// Stand-in for TextMeshPro's text base class (TMPro.TMP_Text). Nothing is rendered: text sizes are plain
// estimates from the character count and the font size (see TMP_TextLayout), rich-text tags are left out
// of the count, and auto-sizing picks the largest size whose estimate fits the rect.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] protected Vector4 m_margin = Vector4.zero;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_lineSpacing;

        protected bool m_havePropertiesChanged = true;
        protected Vector2 m_renderedSize;
        protected bool m_isTextOverflowing;

        // ---- text ----

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_text == v) return;
                m_text = v;
                SetDirtyText();
            }
        }

        // ---- font ----

        public TMP_FontAsset font { get => m_fontAsset; set => SetDirty(ref m_fontAsset, value); }

        public float fontSize
        {
            get { return m_fontSize; }
            set { if (m_fontSize == value) return; m_fontSize = value; SetDirtyText(); }
        }

        public float fontSizeMin { get => m_fontSizeMin; set => SetDirty(ref m_fontSizeMin, value); }

        public float fontSizeMax { get => m_fontSizeMax; set => SetDirty(ref m_fontSizeMax, value); }

        public bool enableAutoSizing { get => m_enableAutoSizing; set => SetDirty(ref m_enableAutoSizing, value); }

        public FontStyles fontStyle { get => m_fontStyle; set => SetDirty(ref m_fontStyle, value); }

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }

        // ---- layout ----

        public TextAlignmentOptions alignment { get => m_textAlignment; set => SetDirty(ref m_textAlignment, value); }

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF); }
            set { m_textAlignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value); SetDirtyText(); }
        }

        public bool richText { get => m_isRichText; set => SetDirty(ref m_isRichText, value); }

        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => SetDirty(ref m_TextWrappingMode, value); }

        public bool enableWordWrapping
        {
            get { return m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace; }
            set { m_TextWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; SetDirtyText(); }
        }

        /// <summary>Left, top, right, bottom insets inside the rect.</summary>
        public Vector4 margin { get => m_margin; set => SetDirty(ref m_margin, value); }

        public float characterSpacing { get => m_characterSpacing; set => SetDirty(ref m_characterSpacing, value); }

        public float lineSpacing { get => m_lineSpacing; set => SetDirty(ref m_lineSpacing, value); }

        public bool havePropertiesChanged
        {
            get { return m_havePropertiesChanged; }
            set { m_havePropertiesChanged = value; }
        }

        // ---- size estimates (also what a layout group reads) ----

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public float minWidth { get { return 0f; } }
        public float minHeight { get { return 0f; } }
        public float flexibleWidth { get { return -1f; } }
        public float flexibleHeight { get { return -1f; } }
        public int layoutPriority { get { return 0; } }

        public float preferredWidth
        {
            get { return Measure(m_text, m_fontSize, float.PositiveInfinity).x + m_margin.x + m_margin.z; }
        }

        public float preferredHeight
        {
            get { return Measure(m_text, m_fontSize, AvailableWidth()).y + m_margin.y + m_margin.w; }
        }

        public Vector2 GetPreferredValues()
        {
            return PreferredValues(m_text, float.PositiveInfinity);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return PreferredValues(m_text, width);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return PreferredValues(text, float.PositiveInfinity);
        }

        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            // The onlyVisibleCharacters argument is ignored here, and the size is the whole
            // estimate; in TextMeshPro the argument decides whether only visible characters count
            // toward the rendered bounds.
            UpdateMeshIfDirty();
            return m_renderedSize;
        }

        /// <summary>Redoes the (estimated) layout now: auto-size, rendered size, overflow.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored here; in TextMeshPro ignoreActiveState lets the update
            // run on an inactive object and forceTextReparsing makes it parse the text again.
            m_havePropertiesChanged = true;
            UpdateMeshIfDirty();
        }

        protected virtual void LateUpdate()
        {
            // TMP rebuilds changed text before the canvas draws; the stand-in redoes its estimates then.
            UpdateMeshIfDirty();
        }

        protected void SetDirtyText()
        {
            // Only the flag is set here; the TextMeshPro setters also mark the graphic's vertices
            // and layout dirty, so a layout group here is not told that the preferred sizes
            // changed.
            m_havePropertiesChanged = true;
        }

        void SetDirty<T>(ref T field, T value)
        {
            // Marks the text dirty even when the value is unchanged, whereas the TextMeshPro
            // setters return early on an equal value.
            field = value;
            SetDirtyText();
        }

        protected void UpdateMeshIfDirty()
        {
            if (!m_havePropertiesChanged) return;
            m_havePropertiesChanged = false;

            float availW = AvailableWidth();
            float availH = AvailableHeight();

            if (m_enableAutoSizing)
            {
                m_fontSize = FitFontSize(availW, availH);
            }

            Vector2 size = Measure(m_text, m_fontSize, availW);
            m_renderedSize = size;
            m_isTextOverflowing = !float.IsInfinity(availH) && size.y > availH + 0.001f;
        }

        // ---- helpers ----

        Vector2 PreferredValues(string s, float width)
        {
            float avail = float.IsInfinity(width) || width <= 0f ? float.PositiveInfinity : Mathf.Max(0f, width - m_margin.x - m_margin.z);
            Vector2 size = Measure(s, m_fontSize, avail);
            return new Vector2(size.x + m_margin.x + m_margin.z, size.y + m_margin.y + m_margin.w);
        }

        Vector2 Measure(string s, float size, float availableWidth)
        {
            if (!enableWordWrapping) availableWidth = float.PositiveInfinity;
            return TMP_TextLayout.Measure(VisibleText(s), size, m_characterSpacing, m_lineSpacing, availableWidth);
        }

        internal string VisibleText(string s)
        {
            return m_isRichText ? TMP_TextLayout.StripTags(s) : (s ?? string.Empty);
        }

        internal float AvailableWidth()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null) return float.PositiveInfinity;
            float w = rt.rect.width - m_margin.x - m_margin.z;
            return w > 0f ? w : float.PositiveInfinity;
        }

        internal float AvailableHeight()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null) return float.PositiveInfinity;
            float h = rt.rect.height - m_margin.y - m_margin.w;
            return h > 0f ? h : float.PositiveInfinity;
        }

        float FitFontSize(float availW, float availH)
        {
            float lo = Mathf.Min(m_fontSizeMin, m_fontSizeMax);
            float hi = Mathf.Max(m_fontSizeMin, m_fontSizeMax);
            if (Fits(hi, availW, availH)) return hi;
            if (!Fits(lo, availW, availH)) return lo;
            // Largest fitting size, to 0.05 pt (TMP steps down in similar small amounts).
            for (int i = 0; i < 40 && hi - lo > 0.05f; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (Fits(mid, availW, availH)) lo = mid; else hi = mid;
            }
            return lo;
        }

        bool Fits(float size, float availW, float availH)
        {
            string s = VisibleText(m_text);
            if (enableWordWrapping)
            {
                // Wrapped text must fit in height; no single word may be wider than the rect.
                Vector2 m = TMP_TextLayout.Measure(s, size, m_characterSpacing, m_lineSpacing, availW);
                if (m.y > availH + 0.001f) return false;
                float longestWord = TMP_TextLayout.LongestWordWidth(s, size, m_characterSpacing);
                return longestWord <= availW + 0.001f;
            }
            Vector2 u = TMP_TextLayout.Measure(s, size, m_characterSpacing, m_lineSpacing, float.PositiveInfinity);
            return u.x <= availW + 0.001f && u.y <= availH + 0.001f;
        }
    }
}
