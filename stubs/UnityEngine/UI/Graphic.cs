// Stand-in for Unity's uGUI graphics (engine not available here; nothing draws): Graphic,
// MaskableGraphic, Image, RawImage, the legacy Text, VertexHelper and UIVertex.
// A Graphic keeps its colour, material and raycast settings; marking its vertices dirty makes the
// next Canvas.ForceUpdateCanvases rebuild them (OnPopulateMesh, then the IMeshModifier effects on
// the object), and the result is kept on its CanvasRenderer (builtVertices). Colour fades
// (CrossFadeColor/CrossFadeAlpha) apply at once to the CanvasRenderer tint.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5,
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public interface IMaterialModifier
    {
    }

    public interface IMaskable
    {
    }

    public interface IClippable
    {
        GameObject gameObject { get; }
        RectTransform rectTransform { get; }
    }

    // ------------------------------------------------------------------ Graphic

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        // Every graphic made (registered when constructed; the raycast skips inactive ones and
        // drops destroyed ones).
        private static readonly List<Graphic> s_All = new List<Graphic>();

        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Vector4 m_RaycastPadding;

        [NonSerialized] protected bool m_SkipLayoutUpdate;
        [NonSerialized] protected bool m_SkipMaterialUpdate;
        [NonSerialized] private bool m_VertsDirty = true;
        [NonSerialized] private bool m_MaterialDirty = true;
        [NonSerialized] private CanvasRenderer m_CanvasRenderer;

        [NonSerialized] protected UnityAction m_OnDirtyLayoutCallback;
        [NonSerialized] protected UnityAction m_OnDirtyVertsCallback;
        [NonSerialized] protected UnityAction m_OnDirtyMaterialCallback;

        protected Graphic()
        {
            useLegacyMeshGeneration = true;
            lock (s_All) s_All.Add(this);
        }

        internal static List<Graphic> AllGraphics()
        {
            lock (s_All)
            {
                s_All.RemoveAll(g => (object)g == null || g == null);
                return new List<Graphic>(s_All);
            }
        }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null)
                {
                    s_DefaultUI = new Material(Shader.Find("UI/Default"));
                    s_DefaultUI.name = "Default UI Material";
                }
                return s_DefaultUI;
            }
        }

        protected bool useLegacyMeshGeneration { get; set; }

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        /// <summary>Padding (left, bottom, right, top) that shrinks the raycast area.</summary>
        public Vector4 raycastPadding
        {
            get => m_RaycastPadding;
            set => m_RaycastPadding = value;
        }

        /// <summary>
        /// Always -1 in this stub, whereas Unity returns the CanvasRenderer's absolute depth, which
        /// is -1 only until the graphic has been drawn.
        /// </summary>
        public int depth => -1;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest active and enabled Canvas on this object or above.</summary>
        public Canvas canvas
        {
            get
            {
                Transform t = transform;
                while (t != null)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled) return c;
                    t = t.parent;
                }
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null && gameObject != null)
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set { if (SetPropertyUtility.SetClass(ref m_Material, value)) SetMaterialDirty(); }
        }

        public virtual Texture mainTexture => Texture2D.whiteTexture;

        // ---- dirtiness ----

        public virtual void SetAllDirty()
        {
            if (m_SkipLayoutUpdate) m_SkipLayoutUpdate = false; else SetLayoutDirty();
            if (m_SkipMaterialUpdate) m_SkipMaterialUpdate = false; else SetMaterialDirty();
            SetVerticesDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            m_OnDirtyLayoutCallback?.Invoke();
        }

        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
            if (!IsActive()) return;
            m_OnDirtyVertsCallback?.Invoke();
        }

        public virtual void SetMaterialDirty()
        {
            m_MaterialDirty = true;
            if (!IsActive()) return;
            m_OnDirtyMaterialCallback?.Invoke();
        }

        /// <summary>Rebuilds the dirty graphics that are active (Canvas.ForceUpdateCanvases).</summary>
        internal static void RebuildDirtyGraphics()
        {
            foreach (Graphic g in AllGraphics())
            {
                if (!g.IsActive() || g.canvas == null) continue;
                try
                {
                    if (g.m_VertsDirty || g.m_MaterialDirty) g.Rebuild(CanvasUpdate.PreRender);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty)
            {
                UpdateGeometry();
                m_VertsDirty = false;
            }
            if (m_MaterialDirty)
            {
                UpdateMaterial();
                m_MaterialDirty = false;
            }
        }

        /// <summary>
        /// Empty in this stub, so a dirty material only has its flag cleared by Rebuild; Unity's
        /// Graphic sets the rendering material and main texture on the CanvasRenderer here.
        /// </summary>
        protected virtual void UpdateMaterial() { }

        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            if (rectTransform != null && rectTransform.rect.width >= 0f && rectTransform.rect.height >= 0f)
                OnPopulateMesh(vh);
            else
                vh.Clear();

            foreach (Component c in GetComponents<Component>())
            {
                if (!(c is IMeshModifier mod)) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                mod.ModifyMesh(vh);
            }

            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);
            // Unity's Graphic fills a mesh from the helper and hands it over with
            // CanvasRenderer.SetMesh; this stub passes the triangle-list stream instead.
            canvasRenderer.SetVertices(stream);
            vh.Dispose();
        }

        /// <summary>Fills the vertices of this graphic; the default is one quad over the rect.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            float x0 = r.x, y0 = r.y, x1 = r.x + r.width, y1 = r.y + r.height;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(x0, y0, 0f), c, new Vector4(0f, 0f, 0f, 0f));
            vh.AddVert(new Vector3(x0, y1, 0f), c, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(x1, y1, 0f), c, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(x1, y0, 0f), c, new Vector4(1f, 0f, 0f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // ---- lifecycle ----

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            // Only the layout is marked here; Unity's Graphic also clears the CanvasRenderer and
            // leaves the canvas registries on disable, while this stub keeps the built vertices of
            // a disabled graphic.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject != null && gameObject.activeInHierarchy)
            {
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            SetAllDirty();
        }

        protected override void OnDidApplyAnimationProperties() => SetAllDirty();

        // ---- geometry helpers ----

        public Rect GetPixelAdjustedRect()
        {
            // Gives the rect unchanged; Unity snaps it to whole pixels when the canvas is pixel
            // perfect.
            RectTransform rt = rectTransform;
            return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
        }

        // ---- raycast ----

        /// <summary>
        /// Whether a raycast at sp may hit this graphic: every enabled ICanvasRaycastFilter on this
        /// object and its parents must accept it (CanvasGroups until one ignores parent groups; the
        /// walk stops above a Canvas that overrides sorting), as Unity does.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;

            Transform t = transform;
            bool ignoreParentGroups = false;
            bool continueTraversal = true;
            while (t != null)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    Canvas cv = c as Canvas;
                    if (cv != null && cv.overrideSorting) continueTraversal = false;

                    ICanvasRaycastFilter filter = c as ICanvasRaycastFilter;
                    if (filter == null) continue;

                    bool valid = true;
                    CanvasGroup group = c as CanvasGroup;
                    if (group != null)
                    {
                        if (!group.enabled) continue;
                        if (!ignoreParentGroups && group.ignoreParentGroups)
                        {
                            ignoreParentGroups = true;
                            valid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                        else if (!ignoreParentGroups)
                        {
                            valid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                    }
                    else
                    {
                        Behaviour b = c as Behaviour;
                        if (b != null && !b.enabled) continue;
                        valid = filter.IsRaycastLocationValid(sp, eventCamera);
                    }

                    if (!valid) return false;
                }
                t = continueTraversal ? t.parent : null;
            }
            return true;
        }

        // ---- fades ----

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            // The target is applied at once, and duration and ignoreTimeScale are ignored, whereas
            // Unity tweens the CanvasRenderer colour over the duration. For example,
            // CrossFadeAlpha(0.5f, 1f, false) sets only the tint's alpha to 0.5 right away and
            // keeps its r, g and b.
            CanvasRenderer cr = canvasRenderer;
            if (cr == null || (!useRGB && !useAlpha)) return;
            Color cur = cr.GetColor();
            Color next = cur;
            if (useRGB) { next.r = targetColor.r; next.g = targetColor.g; next.b = targetColor.b; }
            if (useAlpha) next.a = targetColor.a;
            cr.SetColor(next);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        public override string ToString() => base.ToString();
    }

    // ------------------------------------------------------------------ MaskableGraphic

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {

        /// <summary>
        /// The flag is only set in this stub; nothing here masks, clips or builds stencil
        /// materials, all of which Unity's MaskableGraphic does.
        /// </summary>
        [NonSerialized] protected bool m_ShouldRecalculateStencil = true;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_ShouldRecalculateStencil = true;
        }

        protected override void OnDisable()
        {
            m_ShouldRecalculateStencil = true;
            base.OnDisable();
        }
    }

    // ------------------------------------------------------------------ Image

    [AddComponentMenu("UI/Image", 11)]
    public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3,
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4,
        }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        private float m_AlphaHitTestMinimumThreshold;

        protected Image()
        {
            useLegacyMeshGeneration = false;
        }

        public Sprite sprite
        {
            get => m_Sprite;
            set { if (SetPropertyUtility.SetClass(ref m_Sprite, value)) SetAllDirty(); }
        }

        public Sprite overrideSprite
        {
            get => activeSprite;
            set { if (SetPropertyUtility.SetClass(ref m_OverrideSprite, value)) SetAllDirty(); }
        }

        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;

        public Type type { get => m_Type; set { if (SetPropertyUtility.SetStruct(ref m_Type, value)) SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { m_FillCenter = value; SetVerticesDirty(); } }
        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_FillAmount == v) return;
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        public float alphaHitTestMinimumThreshold
        {
            get => m_AlphaHitTestMinimumThreshold;
            set => m_AlphaHitTestMinimumThreshold = value;
        }

        public float pixelsPerUnitMultiplier
        {
            get => m_PixelsPerUnitMultiplier;
            set
            {
                m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value);
                SetVerticesDirty();
            }
        }

        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100f;
                if (activeSprite != null) spritePixelsPerUnit = activeSprite.pixelsPerUnit;
                Canvas c = canvas;
                float reference = c != null ? c.referencePixelsPerUnit : 100f;
                return reference != 0f ? spritePixelsPerUnit / reference : spritePixelsPerUnit / 100f;
            }
        }

        protected float multipliedPixelsPerUnit => pixelsPerUnit * m_PixelsPerUnitMultiplier;

        public override Texture mainTexture
        {
            get
            {
                Sprite s = activeSprite;
                if (s != null && s.texture != null) return s.texture;
                if (m_Material != null && m_Material.mainTexture != null) return m_Material.mainTexture;
                return Texture2D.whiteTexture;
            }
        }

        public override Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set => base.material = value;
        }

        // ---- ILayoutElement ----

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth
        {
            get
            {
                Sprite s = activeSprite;
                if (s == null) return 0f;
                if (m_Type == Type.Sliced || m_Type == Type.Tiled) return (s.border.x + s.border.z) / multipliedPixelsPerUnit;
                return s.rect.width / pixelsPerUnit;
            }
        }
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight
        {
            get
            {
                Sprite s = activeSprite;
                if (s == null) return 0f;
                if (m_Type == Type.Sliced || m_Type == Type.Tiled) return (s.border.y + s.border.w) / multipliedPixelsPerUnit;
                return s.rect.height / pixelsPerUnit;
            }
        }
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        // ---- raycast filter: alpha hit test on the sprite's texture ----

        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            if (m_AlphaHitTestMinimumThreshold <= 0f) return true;
            if (m_AlphaHitTestMinimumThreshold > 1f) return false;
            Sprite s = activeSprite;
            if (s == null || s.texture == null) return true;

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out Vector2 local))
                return false;
            Rect r = GetPixelAdjustedRect();
            if (r.width <= 0f || r.height <= 0f) return false;

            // From the rect's lower-left corner, scaled onto the sprite's pixels (simple mapping).
            float lx = (local.x - r.x) / r.width;
            float ly = (local.y - r.y) / r.height;
            Rect tr = s.textureRect;
            float u = (tr.x + lx * tr.width) / s.texture.width;
            float v = (tr.y + ly * tr.height) / s.texture.height;
            try
            {
                return s.texture.GetPixelBilinear(u, v).a >= m_AlphaHitTestMinimumThreshold;
            }
            catch (Exception e)
            {
                Debug.LogError("Using alphaHitTestMinimumThreshold greater than 0 on Image whose sprite texture cannot be read. " + e.Message);
                return true;
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (activeSprite == null)
            {
                base.OnPopulateMesh(toFill);
                return;
            }
            Rect r = GetPixelAdjustedRect();
            float x0 = r.x, y0 = r.y, x1 = r.x + r.width, y1 = r.y + r.height;
            // Only Filled with Horizontal or Vertical shrinks the quad (fillAmount 0.25 on x
            // 0..100 with origin 0 gives x 0..25), and UVs stay 0 to 1. Radial fills, Sliced,
            // Tiled, preserveAspect and fillCenter all draw the full rect here, whereas Unity cuts
            // radial wedges, nine-slices borders and takes UVs from the sprite.
            if (m_Type == Type.Filled && m_FillAmount < 1f)
            {
                if (m_FillMethod == FillMethod.Horizontal)
                {
                    if (m_FillOrigin == 1) x0 = x1 - (x1 - x0) * m_FillAmount; else x1 = x0 + (x1 - x0) * m_FillAmount;
                }
                else if (m_FillMethod == FillMethod.Vertical)
                {
                    if (m_FillOrigin == 1) y0 = y1 - (y1 - y0) * m_FillAmount; else y1 = y0 + (y1 - y0) * m_FillAmount;
                }
            }
            toFill.Clear();
            if (m_Type == Type.Filled && m_FillAmount <= 0f) return;
            Color32 c = color;
            toFill.AddVert(new Vector3(x0, y0, 0f), c, new Vector4(0f, 0f, 0f, 0f));
            toFill.AddVert(new Vector3(x0, y1, 0f), c, new Vector4(0f, 1f, 0f, 0f));
            toFill.AddVert(new Vector3(x1, y1, 0f), c, new Vector4(1f, 1f, 0f, 0f));
            toFill.AddVert(new Vector3(x1, y0, 0f), c, new Vector4(1f, 0f, 0f, 0f));
            toFill.AddTriangle(0, 1, 2);
            toFill.AddTriangle(2, 3, 0);
        }
    }

    // ------------------------------------------------------------------ RawImage

    [AddComponentMenu("UI/Raw Image", 12)]
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        /// <summary>
        /// Changing uvRect only marks the vertices dirty; with no mesh override in this stub the
        /// quad keeps UVs 0 to 1, while Unity's RawImage maps its corners to uvRect.
        /// </summary>
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage()
        {
            useLegacyMeshGeneration = false;
        }

        public Texture texture
        {
            get => m_Texture;
            set { if (SetPropertyUtility.SetClass(ref m_Texture, value)) { SetVerticesDirty(); SetMaterialDirty(); } }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                if (m_UVRect == value) return;
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                if (m_Material != null && m_Material.mainTexture != null) return m_Material.mainTexture;
                return Texture2D.whiteTexture;
            }
        }
    }

    // ------------------------------------------------------------------ Text (legacy)

    [AddComponentMenu("UI/Legacy/Text", 100)]
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private float m_LineSpacing = 1f;

        protected Text()
        {
            useLegacyMeshGeneration = false;
        }

        public virtual string text
        {
            get => m_Text;
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set { m_Alignment = value; SetVerticesDirty(); } }
        public float lineSpacing { get => m_LineSpacing; set { m_LineSpacing = value; SetVerticesDirty(); } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        // Plain estimates: half the font size per character, lines of fontSize * lineSpacing.
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_Text.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * m_FontSize * 0.5f;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                int lines = m_Text.Length == 0 ? 1 : m_Text.Split('\n').Length;
                return lines * m_FontSize * m_LineSpacing;
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // Produces no vertices in this stub; Unity's Text generates a quad per glyph from its
            // font.
            toFill.Clear();
        }
    }

    // ------------------------------------------------------------------ vertices

    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        public static UIVertex simpleVert = new UIVertex
        {
            position = new Vector3(0f, 0f, 0f),
            normal = new Vector3(0f, 0f, -1f),
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
            uv0 = new Vector4(0f, 0f, 0f, 0f),
            uv1 = new Vector4(0f, 0f, 0f, 0f),
            uv2 = new Vector4(0f, 0f, 0f, 0f),
            uv3 = new Vector4(0f, 0f, 0f, 0f),
        };
    }

    /// <summary>Vertices and triangle indices while a UI mesh is being built.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector4> m_Uv0S = new List<Vector4>();
        private readonly List<Vector4> m_Uv1S = new List<Vector4>();
        private readonly List<Vector4> m_Uv2S = new List<Vector4>();
        private readonly List<Vector4> m_Uv3S = new List<Vector4>();
        private readonly List<Vector3> m_Normals = new List<Vector3>();
        private readonly List<Vector4> m_Tangents = new List<Vector4>();
        private readonly List<int> m_Indices = new List<int>();

        private static readonly Vector4 s_DefaultTangent = new Vector4(1f, 0f, 0f, -1f);
        private static readonly Vector3 s_DefaultNormal = new Vector3(0f, 0f, -1f);

        public VertexHelper() { }

        public VertexHelper(Mesh m)
        {
            if (m == null) return;
            Vector3[] verts = m.vertices;
            int[] tris = m.triangles;
            if (verts != null)
            {
                foreach (Vector3 v in verts)
                {
                    m_Positions.Add(v);
                    // Colours, UV channels, normals and tangents get defaults in this stub instead
                    // of being read from the mesh as Unity does.
                    m_Colors.Add(new Color32(255, 255, 255, 255));
                    m_Uv0S.Add(new Vector4(0f, 0f, 0f, 0f));
                    m_Uv1S.Add(new Vector4(0f, 0f, 0f, 0f));
                    m_Uv2S.Add(new Vector4(0f, 0f, 0f, 0f));
                    m_Uv3S.Add(new Vector4(0f, 0f, 0f, 0f));
                    m_Normals.Add(s_DefaultNormal);
                    m_Tangents.Add(s_DefaultTangent);
                }
            }
            if (tris != null) m_Indices.AddRange(tris);
        }

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Uv0S.Clear();
            m_Uv1S.Clear();
            m_Uv2S.Clear();
            m_Uv3S.Clear();
            m_Normals.Clear();
            m_Tangents.Clear();
            m_Indices.Clear();
        }

        public int currentVertCount => m_Positions.Count;

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = m_Positions[i];
            vertex.color = m_Colors[i];
            vertex.uv0 = m_Uv0S[i];
            vertex.uv1 = m_Uv1S[i];
            vertex.uv2 = m_Uv2S[i];
            vertex.uv3 = m_Uv3S[i];
            vertex.normal = m_Normals[i];
            vertex.tangent = m_Tangents[i];
        }

        public void FillMesh(Mesh mesh)
        {
            if (mesh == null) return;
            if (m_Positions.Count >= 65000)
                throw new ArgumentException("Mesh can not have more than 65000 vertices");
            mesh.Clear();
            mesh.vertices = m_Positions.ToArray();
            // Only positions and triangles reach the mesh in this stub; Unity's FillMesh also
            // writes colours, all four UV channels, normals and tangents and recalculates the
            // bounds.
            mesh.triangles = m_Indices.ToArray();
        }

        public void Dispose()
        {
            Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0S.Add(uv0);
            m_Uv1S.Add(uv1);
            m_Uv2S.Add(uv2);
            m_Uv3S.Add(uv3);
            m_Normals.Add(normal);
            m_Tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
        {
            Vector4 zero = new Vector4(0f, 0f, 0f, 0f);
            AddVert(position, color, uv0, uv1, zero, zero, normal, tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            Vector4 zero = new Vector4(0f, 0f, 0f, 0f);
            AddVert(position, color, uv0, zero, s_DefaultNormal, s_DefaultTangent);
        }

        public void AddVert(UIVertex v)
        {
            AddVert(v.position, v.color, v.uv0, v.uv1, v.uv2, v.uv3, v.normal, v.tangent);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        /// <summary>Adds a triangle list (every three vertices one triangle).</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = currentVertCount;
            foreach (UIVertex v in verts) AddVert(v);
            for (int i = 0; i + 2 < verts.Count; i += 3)
                AddTriangle(start + i, start + i + 1, start + i + 2);
        }

        /// <summary>The mesh as a triangle list: one vertex per triangle corner.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            stream.Clear();
            UIVertex v = new UIVertex();
            foreach (int i in m_Indices)
            {
                PopulateUIVertex(ref v, i);
                stream.Add(v);
            }
        }
    }
}
