// Stand-in for Unity's uGUI Canvas, CanvasGroup, CanvasRenderer, CanvasScaler and GraphicRaycaster
// (engine not available here; nothing draws). A root Screen Space Overlay canvas is laid out so
// that world position = screen pixel: its RectTransform covers the screen (1920x1080 divided by
// scaleFactor), centred on the screen, scaled by scaleFactor. A root Screen Space Camera canvas with
// a camera is put planeDistance in front of that camera, scaled to fill its view.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    /// <summary>A component that can veto a UI raycast hit at a screen point.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        // Every canvas made (registered when constructed; destroyed ones are dropped when met).
        private static readonly List<Canvas> s_All = new List<Canvas>();

        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private int m_TargetDisplay;

        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases preWillRenderCanvases;
        public static event WillRenderCanvases willRenderCanvases;

        public Canvas()
        {
            lock (s_All) s_All.Add(this);
        }

        internal static List<Canvas> AllCanvases()
        {
            lock (s_All)
            {
                s_All.RemoveAll(c => (object)c == null || c == null);
                return new List<Canvas>(s_All);
            }
        }

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set { m_RenderMode = value; UpdateRootLayout(); }
        }

        public Camera worldCamera
        {
            get => m_Camera;
            set { m_Camera = value; UpdateRootLayout(); }
        }

        public float planeDistance
        {
            get => m_PlaneDistance;
            set { m_PlaneDistance = value; UpdateRootLayout(); }
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                float v = Mathf.Max(0.0001f, value);
                if (m_ScaleFactor == v) return;
                m_ScaleFactor = v;
                UpdateRootLayout();
            }
        }

        public float referencePixelsPerUnit
        {
            get => m_ReferencePixelsPerUnit;
            set => m_ReferencePixelsPerUnit = value;
        }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int targetDisplay { get => m_TargetDisplay; set => m_TargetDisplay = value; }

        public string sortingLayerName
        {
            get => m_SortingLayerName;
            set => m_SortingLayerName = string.IsNullOrEmpty(value) ? "Default" : value;
        }

        /// <summary>
        /// sortingLayerID and sortingLayerName are kept as separate fields here, so setting one
        /// leaves the other unchanged, whereas in Unity setting either one also updates the other;
        /// raycast sorting in this stub reads only the name.
        /// </summary>
        public int sortingLayerID
        {
            get => m_SortingLayerID;
            set => m_SortingLayerID = value;
        }

        /// <summary>The nearest enabled Canvas above this one, or null.</summary>
        internal Canvas ParentCanvas
        {
            get
            {
                Transform t = transform != null ? transform.parent : null;
                while (t != null)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                    t = t.parent;
                }
                return null;
            }
        }

        public bool isRootCanvas => ParentCanvas == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                Canvas p = ParentCanvas;
                while (p != null) { c = p; p = p.ParentCanvas; }
                return c;
            }
        }

        /// <summary>The canvas whose sorting settings apply here: this one if it is the root or
        /// overrides sorting, else that of the canvas above.</summary>
        internal Canvas SortingCanvas
        {
            get
            {
                Canvas c = this;
                while (!c.m_OverrideSorting)
                {
                    Canvas p = c.ParentCanvas;
                    if (p == null) break;
                    c = p;
                }
                return c;
            }
        }

        /// <summary>
        /// Unity works out renderOrder in the engine from the order canvases are drawn; in this
        /// stub it is just the root canvas's sortingOrder.
        /// </summary>
        public int renderOrder => rootCanvas.m_SortingOrder;

        internal static int SortingLayerValue(string layerName)
        {
            if (string.IsNullOrEmpty(layerName) || layerName == "Default") return 0;
            return SortingLayer.GetLayerValueFromName(layerName);
        }

        /// <summary>True when this canvas is drawn on the screen without a camera (overlay, or
        /// Screen Space Camera without a camera, which Unity treats as overlay).</summary>
        internal bool IsOverlay
        {
            get
            {
                Canvas root = rootCanvas;
                return root.m_RenderMode == RenderMode.ScreenSpaceOverlay ||
                       (root.m_RenderMode == RenderMode.ScreenSpaceCamera && root.m_Camera == null);
            }
        }

        /// <summary>Brings every canvas up to date: root canvases take their screen layout and
        /// graphics marked dirty rebuild their vertices (OnPopulateMesh and mesh effects).</summary>
        public static void ForceUpdateCanvases()
        {
            UpdateAllRootLayouts();
            try { preWillRenderCanvases?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            UI.LayoutRebuilder.RebuildPending();
            try { willRenderCanvases?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            UI.Graphic.RebuildDirtyGraphics();
        }

        internal static void UpdateAllRootLayouts()
        {
            foreach (Canvas c in AllCanvases())
                c.UpdateRootLayout();
        }

        /// <summary>Places a root screen-space canvas as Unity does (see the file comment).</summary>
        internal void UpdateRootLayout()
        {
            if ((object)this == null || this == null) return;
            RectTransform rt = transform as RectTransform;
            if (rt == null || !isActiveAndEnabled || !isRootCanvas) return;

            float w = Screen.width, h = Screen.height;
            float s = m_ScaleFactor;

            if (m_RenderMode == RenderMode.WorldSpace) return;

            Vector2 size = new Vector2(w / s, h / s);
            Vector2 zero = new Vector2(0f, 0f), half = new Vector2(0.5f, 0.5f);
            if (rt.anchorMin != zero || rt.anchorMax != zero || rt.pivot != half)
                rt.SetAnchorsRaw(zero, zero, half);
            if (rt.sizeDelta != size) rt.SetSizeDeltaRaw(size);

            Vector3 pos;
            Quaternion rot;
            float scale;
            if (m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera != null)
            {
                Transform ct = m_Camera.transform;
                rot = ct.rotation;
                Vector3 forward = rot * new Vector3(0f, 0f, 1f);
                pos = ct.position + forward * m_PlaneDistance;
                float viewHeight;
                if (m_Camera.orthographic)
                    viewHeight = 2f * m_Camera.orthographicSize;
                else
                    viewHeight = 2f * m_PlaneDistance * Mathf.Tan(m_Camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                scale = viewHeight / h * s;
            }
            else
            {
                rot = Quaternion.identity;
                pos = new Vector3(w * 0.5f, h * 0.5f, 0f);
                scale = s;
            }

            if (rt.position != pos) rt.position = pos;
            if (rt.rotation != rot) rt.rotation = rot;
            Vector3 ls = rt.localScale;
            if (ls.x != scale || ls.y != scale || ls.z != scale)
            {
                // With a parent the world scale is what must match; roots are the usual case.
                Transform p = rt.parent;
                if (p == null) rt.localScale = new Vector3(scale, scale, scale);
                else
                {
                    Vector3 ps = p.lossyScale;
                    rt.localScale = new Vector3(
                        ps.x != 0f ? scale / ps.x : scale,
                        ps.y != 0f ? scale / ps.y : scale,
                        ps.z != 0f ? scale / ps.z : scale);
                }
            }
        }
    }

    /// <summary>Alpha, interactable and raycast blocking for a UI sub-tree.</summary>
    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => m_BlocksRaycasts;
    }

    /// <summary>What a Graphic hands to the renderer: a tint colour/alpha and the built vertices.</summary>
    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = new Color(1f, 1f, 1f, 1f);
        private readonly List<UI.UIVertex> m_Vertices = new List<UI.UIVertex>();

        /// <summary>
        /// cull is only stored here; in Unity a culled renderer is not drawn, but this stub draws
        /// nothing in either case.
        /// </summary>
        public bool cull { get; set; }

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void Clear() { m_Vertices.Clear(); }
        /// <summary>The triangle stream of the graphic's last rebuild (its mesh after its effects).</summary>
        public List<UI.UIVertex> builtVertices => m_Vertices;

        internal void SetVertices(List<UI.UIVertex> verts)
        {
            m_Vertices.Clear();
            m_Vertices.AddRange(verts);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }

        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;

        public override string ToString() => "Name: " + gameObject + "\neventCamera: " + eventCamera;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class CanvasScaler : UnityEngine.EventSystems.UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2,
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2,
        }

        public enum Unit
        {
            Centimeters = 0,
            Millimeters = 1,
            Inches = 2,
            Points = 3,
            Picas = 4,
        }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set { m_UiScaleMode = value; Handle(); } }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.01f, value); Handle(); } }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set { m_ReferenceResolution = value; Handle(); } }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = value; Handle(); } }

        protected CanvasScaler() { }

        /// <summary>
        /// Unity's scaler also resets the canvas to a scale factor of 1 and 100 reference pixels
        /// per unit when it is disabled; this stub has no OnDisable, so the last values stay on the
        /// canvas.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            // A world-space canvas is left untouched here, while Unity's scaler sets its scale
            // factor from dynamicPixelsPerUnit and its referencePixelsPerUnit.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: canvas.scaleFactor = m_ScaleFactor; break;
                case ScaleMode.ScaleWithScreenSize: canvas.scaleFactor = ScreenSizeScale(); break;
                // ConstantPhysicalSize always gives a factor of 1 in this stub, while Unity
                // derives it from Screen.dpi, the chosen physical unit and the fallback DPI.
                default: canvas.scaleFactor = 1f; break;
            }
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        private float ScreenSizeScale()
        {
            float w = Screen.width, h = Screen.height;
            float rw = m_ReferenceResolution.x <= 0f ? w : m_ReferenceResolution.x;
            float rh = m_ReferenceResolution.y <= 0f ? h : m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w / rw, h / rh);
                case ScreenMatchMode.Shrink: return Mathf.Max(w / rw, h / rh);
                default:
                    float lw = Mathf.Log(w / rw, 2f), lh = Mathf.Log(h / rh, 2f);
                    return Mathf.Pow(2f, lw + (lh - lw) * m_MatchWidthOrHeight);
            }
        }
    }

    /// <summary>
    /// Makes the graphics of its Canvas hit by EventSystem raycasts (graphics whose nearest enabled
    /// Canvas has no enabled GraphicRaycaster are not hit, as in Unity).
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [AddComponentMenu("Event/Graphic Raycaster")]
    public class GraphicRaycaster : UnityEngine.EventSystems.BaseRaycaster
    {

        /// <summary>
        /// Unity's GraphicRaycaster also has blockingObjects and blockingMask, so 2D or 3D
        /// colliders in front of the UI can stop a hit; this stub has neither, so no scene object
        /// ever blocks a graphic.
        /// </summary>
        [SerializeField] private bool m_IgnoreReversedGraphics = true;

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }

        private static readonly List<GraphicRaycaster> s_All = new List<GraphicRaycaster>();

        protected GraphicRaycaster()
        {
            lock (s_All) s_All.Add(this);
        }

        [NonSerialized] private Canvas m_Canvas;
        private Canvas canvas
        {
            get
            {
                if (m_Canvas == null) m_Canvas = GetComponent<Canvas>();
                return m_Canvas;
            }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null) return null;
                Canvas root = c.rootCanvas;
                if (root.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                if (root.renderMode == RenderMode.ScreenSpaceCamera && root.worldCamera == null) return null;
                return root.worldCamera != null ? root.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.IsOverlay ? c.sortingOrder : base.sortOrderPriority;
            }
        }

        public override int renderOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.IsOverlay ? c.rootCanvas.renderOrder : base.renderOrderPriority;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<RaycastResult>();
            UIRaycasting.RaycastGraphics(eventData, hits, this);
            resultAppendList.AddRange(hits);
        }
    }
}
