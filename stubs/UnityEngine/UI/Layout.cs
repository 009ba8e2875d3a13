// Stand-in for Unity's uGUI auto layout (engine not available here): LayoutElement, the
// Horizontal/Vertical/Grid layout groups, LayoutRebuilder and LayoutUtility,
// with RectOffset and TextAnchor. Layout works as in Unity: sizes are gathered bottom-up
// (CalculateLayoutInput*), then set top-down (SetLayout*), horizontal before vertical.
// ForceRebuildLayoutImmediate lays out at once; MarkLayoutForRebuild queues the layout root, and
// the queue is laid out at the next frame's pointer pass (before Update) or at
// Canvas.ForceUpdateCanvases.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        /// <summary>
        /// This stub has only the parameterless constructor; Unity's RectOffset also has one that
        /// takes left, right, top and bottom.
        /// </summary>
        public RectOffset() { }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;

        public Rect Add(Rect rect) =>
            new Rect(rect.x - m_Left, rect.y - m_Bottom, rect.width + m_Left + m_Right, rect.height + m_Top + m_Bottom);

        public Rect Remove(Rect rect) =>
            new Rect(rect.x + m_Left, rect.y + m_Bottom, rect.width - m_Left - m_Right, rect.height - m_Top - m_Bottom);

        public override string ToString() =>
            string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", m_Left, m_Right, m_Top, m_Bottom);
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }

    public interface ILayoutSelfController : ILayoutController { }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    // ------------------------------------------------------------------ LayoutElement

    [AddComponentMenu("Layout/Layout Element", 140)]
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        protected LayoutElement() { }

        /// <summary>
        /// These setters call SetDirty on every assignment, even when the value is unchanged.
        /// Unity's LayoutElement only marks the layout dirty when the new value differs from the
        /// old one.
        /// </summary>
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; SetDirty(); } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get => m_MinWidth; set { m_MinWidth = value; SetDirty(); } }
        public virtual float minHeight { get => m_MinHeight; set { m_MinHeight = value; SetDirty(); } }
        public virtual float preferredWidth { get => m_PreferredWidth; set { m_PreferredWidth = value; SetDirty(); } }
        public virtual float preferredHeight { get => m_PreferredHeight; set { m_PreferredHeight = value; SetDirty(); } }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set { m_FlexibleWidth = value; SetDirty(); } }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set { m_FlexibleHeight = value; SetDirty(); } }
        public virtual int layoutPriority { get => m_LayoutPriority; set { m_LayoutPriority = value; SetDirty(); } }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        /// <summary>
        /// Only the new parent's layout is queued here. Unity's LayoutElement also overrides
        /// OnBeforeTransformParentChanged to call SetDirty, so the layout it is leaving is rebuilt
        /// too; this stub has no such override.
        /// </summary>
        protected override void OnTransformParentChanged() => SetDirty();
        protected override void OnDisable() { SetDirty(); base.OnDisable(); }
        protected override void OnDidApplyAnimationProperties() => SetDirty();

        protected void SetDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }

    // ------------------------------------------------------------------ LayoutGroup

    [DisallowMultipleComponent]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        [NonSerialized] private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        private Vector2 m_TotalMinSize = new Vector2(0f, 0f);
        private Vector2 m_TotalPreferredSize = new Vector2(0f, 0f);
        private Vector2 m_TotalFlexibleSize = new Vector2(0f, 0f);

        protected LayoutGroup()
        {
            if (m_Padding == null) m_Padding = new RectOffset();
        }

        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => SetProperty(ref m_ChildAlignment, value); }

        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            RectTransform rt = rectTransform;
            if (rt == null) return;
            for (int i = 0; i < rt.childCount; i++)
            {
                RectTransform child = rt.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                bool ignore = false;
                foreach (Component c in child.GetComponents<Component>())
                {
                    if (!(c is ILayoutIgnorer ig)) continue;
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.isActiveAndEnabled) continue;
                    if (ig.ignoreLayout) { ignore = true; break; }
                }
                if (!ignore) m_RectChildren.Add(child);
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected static float AxisOf(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
        protected static Vector2 WithAxis(Vector2 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else v.y = value;
            return v;
        }

        protected float GetTotalMinSize(int axis) => AxisOf(m_TotalMinSize, axis);
        protected float GetTotalPreferredSize(int axis) => AxisOf(m_TotalPreferredSize, axis);
        protected float GetTotalFlexibleSize(int axis) => AxisOf(m_TotalFlexibleSize, axis);

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            Rect r = rectTransform.rect;
            float availableSpace = axis == 0 ? r.width : r.height;
            float surplusSpace = availableSpace - requiredSpace;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * alignmentOnAxis;
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            if (axis == 0) return ((int)childAlignment % 3) * 0.5f;
            return ((int)childAlignment / 3) * 0.5f;
        }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize = WithAxis(m_TotalMinSize, axis, totalMin);
            m_TotalPreferredSize = WithAxis(m_TotalPreferredSize, axis, totalPreferred);
            m_TotalFlexibleSize = WithAxis(m_TotalFlexibleSize, axis, totalFlexible);
        }

        /// <summary>
        /// Anchors, size and position are written directly and are never registered as driven.
        /// Unity records them in a DrivenRectTransformTracker, so the Inspector shows them as
        /// controlled by the layout group.
        /// </summary>
        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float scaleFactor)
        {
            if (rect == null) return;
            Vector2 up = new Vector2(0f, 1f);
            rect.anchorMin = up;
            rect.anchorMax = up;
            Vector2 sd = rect.sizeDelta, piv = rect.pivot;
            Vector2 ap = rect.anchoredPosition;
            ap = axis == 0
                ? WithAxis(ap, 0, pos + sd.x * piv.x * scaleFactor)
                : WithAxis(ap, 1, -pos - sd.y * (1f - piv.y) * scaleFactor);
            rect.anchoredPosition = ap;
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) => SetChildAlongAxisWithScale(rect, axis, pos, size, 1f);

        protected void SetChildAlongAxisWithScale(RectTransform rect, int axis, float pos, float size, float scaleFactor)
        {
            if (rect == null) return;
            Vector2 up = new Vector2(0f, 1f);
            rect.anchorMin = up;
            rect.anchorMax = up;
            rect.sizeDelta = WithAxis(rect.sizeDelta, axis, size);
            Vector2 piv = rect.pivot;
            Vector2 ap = rect.anchoredPosition;
            ap = axis == 0
                ? WithAxis(ap, 0, pos + size * piv.x * scaleFactor)
                : WithAxis(ap, 1, -pos - size * (1f - piv.y) * scaleFactor);
            rect.anchoredPosition = ap;
        }

        private bool isRootLayoutGroup
        {
            get
            {
                Transform p = transform.parent;
                if (p == null) return true;
                foreach (Component c in p.GetComponents<Component>())
                    if (c is ILayoutGroup) return false;
                return true;
            }
        }

        /// <summary>
        /// This stub has no OnTransformChildrenChanged override. Adding, removing or reordering
        /// children therefore does not queue a rebuild by itself. Unity's LayoutGroup calls
        /// SetDirty in that callback.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }

        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties() => SetDirty();

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            if (isRootLayoutGroup) SetDirty();
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
            currentValue = newValue;
            SetDirty();
        }

        /// <summary>
        /// This stub always queues the rebuild at once. Unity's LayoutGroup does this only when no
        /// layout rebuild is running. During a rebuild it instead defers the SetDirty to a
        /// coroutine.
        /// </summary>
        protected void SetDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    // ------------------------------------------------------------------ Horizontal / Vertical

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        /// <summary>
        /// Spacing is the only setting with a public property in this stub. Unity also exposes
        /// childForceExpandWidth/Height, childControlWidth/Height, childScaleWidth/Height and
        /// reverseArrangement as properties that mark the layout dirty. Here those fields can only
        /// be set through serialization.
        /// </summary>
        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand,
            out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = AxisOf(child.sizeDelta, axis);
                preferred = min;
                flexible = 0f;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (childForceExpand) flexible = Mathf.Max(flexible, 1f);
        }

        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                if (useScale)
                {
                    float s = axis == 0 ? child.localScale.x : child.localScale.y;
                    min *= s; preferred *= s; flexible *= s;
                }
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && children.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            Rect r = rectTransform.rect;
            float size = axis == 0 ? r.width : r.height;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool useScale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            bool alongOtherAxis = isVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            int count = children.Count;

            if (alongOtherAxis)
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                for (int k = 0; k < count; k++)
                {
                    RectTransform child = children[m_ReverseArrangement ? count - 1 - k : k];
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                    float scaleFactor = useScale ? (axis == 0 ? child.localScale.x : child.localScale.y) : 1f;
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace * scaleFactor);
                    if (controlSize)
                        SetChildAlongAxisWithScale(child, axis, startOffset, requiredSpace, scaleFactor);
                    else
                    {
                        float offsetInCell = (requiredSpace - AxisOf(child.sizeDelta, axis)) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, startOffset + offsetInCell, scaleFactor);
                    }
                }
            }
            else
            {
                float pos = axis == 0 ? padding.left : padding.top;
                float itemFlexibleMultiplier = 0f;
                float totalPreferred = GetTotalPreferredSize(axis);
                float totalFlexible = GetTotalFlexibleSize(axis);
                float totalMin = GetTotalMinSize(axis);
                float surplusSpace = size - totalPreferred;
                if (surplusSpace > 0f)
                {
                    if (totalFlexible == 0f)
                        pos = GetStartOffset(axis, totalPreferred - (axis == 0 ? padding.horizontal : padding.vertical));
                    else if (totalFlexible > 0f)
                        itemFlexibleMultiplier = surplusSpace / totalFlexible;
                }
                float minMaxLerp = 0f;
                if (totalMin != totalPreferred)
                    minMaxLerp = Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin));

                for (int k = 0; k < count; k++)
                {
                    RectTransform child = children[m_ReverseArrangement ? count - 1 - k : k];
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out float min, out float preferred, out float flexible);
                    float scaleFactor = useScale ? (axis == 0 ? child.localScale.x : child.localScale.y) : 1f;
                    float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
                    childSize += flexible * itemFlexibleMultiplier;
                    if (controlSize)
                        SetChildAlongAxisWithScale(child, axis, pos, childSize, scaleFactor);
                    else
                    {
                        float offsetInCell = (childSize - AxisOf(child.sizeDelta, axis)) * alignmentOnAxis;
                        SetChildAlongAxisWithScale(child, axis, pos + offsetInCell, scaleFactor);
                    }
                    pos += childSize * scaleFactor + spacing;
                }
            }
        }
    }

    [AddComponentMenu("Layout/Horizontal Layout Group", 150)]
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup() { }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    [AddComponentMenu("Layout/Vertical Layout Group", 151)]
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    // ------------------------------------------------------------------ Grid

    [AddComponentMenu("Layout/Grid Layout Group", 152)]
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        /// <summary>
        /// This stub has no public startCorner or startAxis property. Unity's GridLayoutGroup
        /// exposes both, and setting either marks the layout dirty.
        /// </summary>
        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = new Vector2(0f, 0f);
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        protected GridLayoutGroup() { }
        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
        public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public Constraint constraint { get => m_Constraint; set => SetProperty(ref m_Constraint, value); }
        public int constraintCount { get => m_ConstraintCount; set => SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int n = rectChildren.Count;
            int minColumns, preferredColumns;
            if (m_Constraint == Constraint.FixedColumnCount)
                minColumns = preferredColumns = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount)
                minColumns = preferredColumns = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else
            {
                minColumns = 1;
                preferredColumns = Mathf.CeilToInt(Mathf.Sqrt(n));
            }
            SetLayoutInputForAxis(
                padding.horizontal + (m_CellSize.x + m_Spacing.x) * minColumns - m_Spacing.x,
                padding.horizontal + (m_CellSize.x + m_Spacing.x) * preferredColumns - m_Spacing.x,
                -1f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int n = rectChildren.Count;
            int minRows;
            if (m_Constraint == Constraint.FixedColumnCount)
                minRows = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount)
                minRows = m_ConstraintCount;
            else
            {
                float width = rectTransform.rect.width;
                int cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                minRows = Mathf.CeilToInt(n / (float)cellCountX);
            }
            float minSpace = padding.vertical + (m_CellSize.y + m_Spacing.y) * minRows - m_Spacing.y;
            SetLayoutInputForAxis(minSpace, minSpace, -1f, 1);
        }

        public override void SetLayoutHorizontal() => SetCellsAlongAxis(0);
        public override void SetLayoutVertical() => SetCellsAlongAxis(1);

        private void SetCellsAlongAxis(int axis)
        {
            List<RectTransform> children = rectChildren;
            int n = children.Count;
            if (axis == 0)
            {
                // The horizontal pass only sizes the cells; positions are set in the vertical pass.
                Vector2 up = new Vector2(0f, 1f);
                foreach (RectTransform rect in children)
                {
                    rect.anchorMin = up;
                    rect.anchorMax = up;
                    rect.sizeDelta = m_CellSize;
                }
                return;
            }

            Rect r = rectTransform.rect;
            float width = r.width, height = r.height;
            int cellCountX = 1, cellCountY = 1;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellCountX = m_ConstraintCount;
                if (n > cellCountX) cellCountY = n / cellCountX + (n % cellCountX > 0 ? 1 : 0);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellCountY = m_ConstraintCount;
                if (n > cellCountY) cellCountX = n / cellCountY + (n % cellCountY > 0 ? 1 : 0);
            }
            else
            {
                cellCountX = m_CellSize.x + m_Spacing.x <= 0f ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellCountY = m_CellSize.y + m_Spacing.y <= 0f ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((height - padding.vertical + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }

            int cornerX = (int)m_StartCorner % 2;
            int cornerY = (int)m_StartCorner / 2;

            int cellsPerMainAxis, actualCellCountX, actualCellCountY;
            if (m_StartAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Math.Max(1, n));
                actualCellCountY = m_Constraint == Constraint.FixedRowCount
                    ? Mathf.Min(cellCountY, n)
                    : Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Math.Max(1, n));
                actualCellCountX = m_Constraint == Constraint.FixedColumnCount
                    ? Mathf.Min(cellCountX, n)
                    : Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(n / (float)cellsPerMainAxis));
            }

            float requiredX = actualCellCountX * m_CellSize.x + (actualCellCountX - 1) * m_Spacing.x;
            float requiredY = actualCellCountY * m_CellSize.y + (actualCellCountY - 1) * m_Spacing.y;
            float startX = GetStartOffset(0, requiredX);
            float startY = GetStartOffset(1, requiredY);

            for (int i = 0; i < n; i++)
            {
                int positionX, positionY;
                if (m_StartAxis == Axis.Horizontal)
                {
                    positionX = i % cellsPerMainAxis;
                    positionY = i / cellsPerMainAxis;
                }
                else
                {
                    positionX = i / cellsPerMainAxis;
                    positionY = i % cellsPerMainAxis;
                }
                if (cornerX == 1) positionX = actualCellCountX - 1 - positionX;
                if (cornerY == 1) positionY = actualCellCountY - 1 - positionY;

                SetChildAlongAxis(children[i], 0, startX + (m_CellSize.x + m_Spacing.x) * positionX, m_CellSize.x);
                SetChildAlongAxis(children[i], 1, startY + (m_CellSize.y + m_Spacing.y) * positionY, m_CellSize.y);
            }
        }
    }

    // ------------------------------------------------------------------ LayoutRebuilder / LayoutUtility

    public class LayoutRebuilder : ICanvasElement
    {
        private static readonly List<RectTransform> s_Pending = new List<RectTransform>();
        private static bool s_Rebuilding;

        private RectTransform m_ToRebuild;

        private LayoutRebuilder(RectTransform root) { m_ToRebuild = root; }

        public Transform transform => m_ToRebuild;

        public void Rebuild(CanvasUpdate executing)
        {
            if (executing != CanvasUpdate.Layout) return;
            RebuildNow(m_ToRebuild);
        }

        private static bool IsEnabledBehaviour(Component c)
        {
            Behaviour b = c as Behaviour;
            return b == null || b.isActiveAndEnabled;
        }

        private static List<T> Enabled<T>(RectTransform rect) where T : class
        {
            var list = new List<T>();
            foreach (Component c in rect.GetComponents<Component>())
                if (c is T t && IsEnabledBehaviour(c)) list.Add(t);
            return list;
        }

        private static bool HasEnabled<T>(RectTransform rect) where T : class => Enabled<T>(rect).Count > 0;

        private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null) return;
            List<ILayoutElement> elements = Enabled<ILayoutElement>(rect);
            // Only sub-trees under something that takes part in layout need to be calculated.
            if (elements.Count > 0 || rect.GetComponent<ILayoutGroup>() != null)
            {
                for (int i = 0; i < rect.childCount; i++)
                    PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
                foreach (ILayoutElement e in elements)
                {
                    // This stub catches an exception from one element's calculation, logs it, and
                    // goes on with the next element. Unity's LayoutRebuilder does not catch here,
                    // so an exception stops the rest of the pass. A call such as
                    // ForceRebuildLayoutImmediate then throws to its caller.
                    try { action(e); } catch (Exception ex) { Debug.LogException(ex); }
                }
            }
        }

        private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null) return;
            List<ILayoutController> controllers = Enabled<ILayoutController>(rect);
            if (controllers.Count == 0) return;
            // Controllers of their own rect first, then those that drive the children.
            foreach (ILayoutController c in controllers)
                if (c is ILayoutSelfController)
                {
                    try { action(c); } catch (Exception ex) { Debug.LogException(ex); }
                }
            foreach (ILayoutController c in controllers)
                if (!(c is ILayoutSelfController))
                {
                    // Here too, a throwing controller is logged and skipped, and the other
                    // controllers and children are still laid out. In Unity, the exception leaves
                    // the rebuild.
                    try { action(c); } catch (Exception ex) { Debug.LogException(ex); }
                }
            for (int i = 0; i < rect.childCount; i++)
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
        }

        private static void RebuildNow(RectTransform root)
        {
            if (root == null) return;
            PerformLayoutCalculation(root, e => e.CalculateLayoutInputHorizontal());
            PerformLayoutControl(root, c => c.SetLayoutHorizontal());
            PerformLayoutCalculation(root, e => e.CalculateLayoutInputVertical());
            PerformLayoutControl(root, c => c.SetLayoutVertical());
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            RebuildNow(layoutRoot);
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || rect.gameObject == null) return;
            RectTransform layoutRoot = rect;
            RectTransform parent = layoutRoot.parent as RectTransform;
            bool validLayoutGroup = true;
            while (validLayoutGroup && parent != null)
            {
                validLayoutGroup = false;
                if (HasEnabled<ILayoutGroup>(parent))
                {
                    validLayoutGroup = true;
                    layoutRoot = parent;
                }
                parent = parent.parent as RectTransform;
            }
            if (layoutRoot == rect && !HasEnabled<ILayoutController>(layoutRoot)) return;
            lock (s_Pending)
            {
                if (!s_Pending.Contains(layoutRoot)) s_Pending.Add(layoutRoot);
            }
        }

        /// <summary>Lays out every queued layout root (stand-in for Unity's canvas update).</summary>
        internal static void RebuildPending()
        {
            if (s_Rebuilding) return;
            s_Rebuilding = true;
            try
            {
                for (int pass = 0; pass < 4; pass++)
                {
                    RectTransform[] roots;
                    lock (s_Pending)
                    {
                        if (s_Pending.Count == 0) break;
                        roots = s_Pending.ToArray();
                        s_Pending.Clear();
                    }
                    // Parents before children, as Unity sorts by depth.
                    Array.Sort(roots, (a, b) => Depth(a).CompareTo(Depth(b)));
                    foreach (RectTransform root in roots)
                        if (root != null && root.gameObject.activeInHierarchy) RebuildNow(root);
                }
            }
            finally
            {
                s_Rebuilding = false;
            }
        }

        private static int Depth(Transform t)
        {
            int d = 0;
            if (t == null) return d;
            for (Transform p = t.parent; p != null; p = p.parent) d++;
            return d;
        }

        public override string ToString() => "(Layout Rebuilder for) " + m_ToRebuild;
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
        public static float GetPreferredWidth(RectTransform rect) =>
            Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);

        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
        public static float GetPreferredHeight(RectTransform rect) =>
            Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            return GetLayoutProperty(rect, property, defaultValue, out _);
        }

        /// <summary>The value from the layout elements of rect: the highest priority one that
        /// gives a value (>= 0) wins; among equal priorities, the largest value.</summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0f;
            float result = defaultValue;
            int maxPriority = int.MinValue;
            foreach (Component c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e)) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0f) continue;
                if (priority > maxPriority)
                {
                    result = prop;
                    maxPriority = priority;
                    source = e;
                }
                else if (prop > result)
                {
                    result = prop;
                    source = e;
                }
            }
            return result;
        }
    }

    // ------------------------------------------------------------------ masks

    [AddComponentMenu("UI/Mask", 13)]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class Mask : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier
    {

        /// <summary>
        /// This stub Mask implements only the raycast filter. It has no showMaskGraphic and no
        /// stencil material, so it does not clip how its children are drawn. Unity's Mask does clip
        /// drawing, through the material it gives its graphic.
        /// </summary>
        protected Mask() { }

        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();

        /// <summary>Children of a mask are only hit inside the mask's rect.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return true;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    // ------------------------------------------------------------------ mesh effects

    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized] private Graphic m_Graphic;

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null) m_Graphic = GetComponent<Graphic>();
                return m_Graphic;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDidApplyAnimationProperties();
        }

        public virtual void ModifyMesh(Mesh mesh)
        {
            using (var vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    [AddComponentMenu("UI/Effects/Shadow", 80)]
    public class Shadow : BaseMeshEffect
    {
        private const float kMaxEffectDistance = 600f;

        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        /// <summary>
        /// This stub has no public useGraphicAlpha property, so the flag can only come from
        /// serialization. Unity's Shadow exposes useGraphicAlpha, and setting it marks the
        /// graphic's vertices dirty.
        /// </summary>
        [SerializeField] private bool m_UseGraphicAlpha = true;

        protected Shadow() { }

        public Color effectColor
        {
            get => m_EffectColor;
            set
            {
                m_EffectColor = value;
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set
            {
                Vector2 v = new Vector2(
                    Mathf.Clamp(value.x, -kMaxEffectDistance, kMaxEffectDistance),
                    Mathf.Clamp(value.y, -kMaxEffectDistance, kMaxEffectDistance));
                if (m_EffectDistance == v) return;
                m_EffectDistance = v;
                if (graphic != null) graphic.SetVerticesDirty();
            }
        }

        /// <summary>
        /// For each vertex in [start, end): a copy goes on the end of the list (the original,
        /// drawn last, on top) and the vertex in place becomes the shadow, moved by (x, y) and
        /// coloured with color (its alpha times the vertex alpha when useGraphicAlpha).
        /// </summary>
        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            int neededCapacity = verts.Count + end - start;
            if (verts.Capacity < neededCapacity) verts.Capacity = neededCapacity;
            for (int i = start; i < end; i++)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);

                Vector3 p = vt.position;
                p.x += x;
                p.y += y;
                vt.position = p;

                Color32 c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                vt.color = c;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadow(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }

    [AddComponentMenu("UI/Effects/Outline", 81)]
    public class Outline : Shadow
    {
        protected Outline() { }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);

            int neededCapacity = verts.Count * 5;
            if (verts.Capacity < neededCapacity) verts.Capacity = neededCapacity;

            int start = 0;
            int end = verts.Count;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, -effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, effectDistance.y);
            start = end; end = verts.Count;
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, -effectDistance.y);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
