// Stand-in for Unity's uGUI RectTransform and RectTransformUtility (engine not available here).
// The Transform's localPosition stays the source of truth: anchoredPosition is derived from it, the
// parent's rect, the anchors and the pivot, as Unity does. When a rect changes size or pivot, the
// children keep their anchoredPosition (their localPosition follows), as in Unity.
// A Screen Space Overlay canvas has world position = screen pixel, so with a null camera a screen
// point is a world point.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        /// <summary>
        /// Edge is declared, but no member of this stub takes it. Unity's RectTransform uses it in
        /// SetInsetAndSizeFromParentEdge, which this stub lacks.
        /// </summary>
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3,
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        // ---- parent geometry ----

        private Rect ParentRect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        // The point in the parent's local space that anchoredPosition is measured from: the anchor
        // reference point, interpolated between anchorMin and anchorMax by the pivot.
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
                float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        // ---- properties ----

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 lp = localPosition;
                Vector2 r = AnchorReference;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference;
                Vector3 lp = localPosition;
                lp.x = r.x + value.x;
                lp.y = r.y + value.y;
                localPosition = lp;
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector3(a.x, a.y, localPosition.z);
            }
            set
            {
                Vector2 r = AnchorReference;
                localPosition = new Vector3(r.x + value.x, r.y + value.y, value.z);
            }
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set
            {
                if (m_AnchorMin == value) return;
                ChangeRect(() => { Vector2 a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; });
            }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set
            {
                if (m_AnchorMax == value) return;
                ChangeRect(() => { Vector2 a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; });
            }
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set
            {
                if (m_SizeDelta == value) return;
                ChangeRect(() => { m_SizeDelta = value; });
            }
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set
            {
                if (m_Pivot == value) return;
                // As a script change in Unity: anchoredPosition stays, so the rect moves around it.
                ChangeRect(() => { Vector2 a = anchoredPosition; m_Pivot = value; anchoredPosition = a; });
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 cur = offsetMin;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                ChangeRect(() =>
                {
                    Vector2 a = anchoredPosition;
                    m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
                    anchoredPosition = new Vector2(a.x + dx * (1f - m_Pivot.x), a.y + dy * (1f - m_Pivot.y));
                });
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 cur = offsetMax;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                ChangeRect(() =>
                {
                    Vector2 a = anchoredPosition;
                    m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
                    anchoredPosition = new Vector2(a.x + dx * m_Pivot.x, a.y + dy * m_Pivot.y);
                });
            }
        }

        // ---- methods ----

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            float x0 = r.x, y0 = r.y, x1 = r.x + r.width, y1 = r.y + r.height;
            fourCornersArray[0] = new Vector3(x0, y0, 0f);
            fourCornersArray[1] = new Vector3(x0, y1, 0f);
            fourCornersArray[2] = new Vector3(x1, y1, 0f);
            fourCornersArray[3] = new Vector3(x1, y0, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            if (i == 0) sd.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
            else sd.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            sizeDelta = sd;
        }

        // ---- rect change bookkeeping ----

        private static bool Stretches(RectTransform rt) =>
            rt.m_AnchorMin.x != rt.m_AnchorMax.x || rt.m_AnchorMin.y != rt.m_AnchorMax.y;

        // Children measure their anchoredPosition from this rect: remember it before the change and
        // put it back after, down through children whose size follows this rect.
        private void CaptureChildren(List<KeyValuePair<RectTransform, Vector3>> into)
        {
            int n = childCount;
            for (int i = 0; i < n; i++)
            {
                RectTransform c = GetChild(i) as RectTransform;
                if (c == null) continue;
                into.Add(new KeyValuePair<RectTransform, Vector3>(c, c.anchoredPosition3D));
                if (Stretches(c)) c.CaptureChildren(into);
            }
        }

        private void ChangeRect(Action change)
        {
            Vector2 oldSize = new Vector2(rect.width, rect.height);
            var saved = new List<KeyValuePair<RectTransform, Vector3>>();
            CaptureChildren(saved);

            change();

            foreach (var kv in saved)
                kv.Key.anchoredPosition3D = kv.Value;

            Rect now = rect;
            if (now.width != oldSize.x || now.height != oldSize.y)
            {
                NotifyDimensionsChanged(this);
                foreach (var kv in saved)
                    if (Stretches(kv.Key)) NotifyDimensionsChanged(kv.Key);
            }
        }

        private static void NotifyDimensionsChanged(RectTransform rt)
        {
            if (rt == null || rt.gameObject == null) return;
            foreach (UIBehaviour b in rt.gameObject.GetComponents<UIBehaviour>())
            {
                try { b.InternalRectTransformDimensionsChange(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void SetSizeDeltaRaw(Vector2 size) => ChangeRect(() => { m_SizeDelta = size; });

        internal void SetAnchorsRaw(Vector2 min, Vector2 max, Vector2 piv)
        {
            ChangeRect(() => { m_AnchorMin = min; m_AnchorMax = max; m_Pivot = piv; });
        }
    }

    public sealed class RectTransformUtility
    {
        private RectTransformUtility() { }

        private static Vector3 Back => new Vector3(0f, 0f, -1f);

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        /// <summary>A ray from the screen point: through the camera, or straight into the screen
        /// (screen pixels = world units) when there is no camera.</summary>
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null)
                return cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), new Vector3(0f, 0f, 1f));
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(0f, 0f, 0f);
            if (rect == null) return false;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Back;
            Vector3 origin = ray.origin;
            Vector3 dir = ray.direction;
            float denom = Dot(dir, normal);
            if (Mathf.Abs(denom) < 1e-12f) return false;
            Vector3 planePoint = rect.position;
            float t = Dot(planePoint - origin, normal) / denom;
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(0f, 0f);
            if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
            {
                Vector3 l = rect.InverseTransformPoint(world);
                localPoint = new Vector2(l.x, l.y);
                return true;
            }
            return false;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, cam, new Vector4(0f, 0f, 0f, 0f));
        }

        /// <summary>offset: padding (left, bottom, right, top) that shrinks the tested rect.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
        {
            if (rect == null) return false;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect r = rect.rect;
            float xMin = r.x + offset.x, yMin = r.y + offset.y;
            float xMax = r.x + r.width - offset.z, yMax = r.y + r.height - offset.w;
            // As Rect.Contains in Unity: a rect of no width or height contains no point.
            if (xMax <= xMin || yMax <= yMin) return false;
            return local.x >= xMin && local.x < xMax && local.y >= yMin && local.y < yMax;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }
}
