// Stand-in for Unity's UnityEngine.Transform (engine not available here): parent/children with sibling order, local
// position/rotation/scale, and world values composed from the parents (position, rotation, scale applied level by level).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        bool m_HasChanged = true;

        protected Transform() { }

        // ---------------------------------------------------------------- hierarchy

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (!ReferenceEquals(t.m_Parent, null)) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null; // a destroyed parent counts as none
            if (ReferenceEquals(p, m_Parent)) return;
            if (!ReferenceEquals(p, null) && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make '" + name + "' a child of itself or of one of its children.");
                return;
            }
            var go = m_GameObject;
            bool wasActive = go != null && go.activeInHierarchy;

            Vector3 worldPos = default, worldScale = default;
            Quaternion worldRot = default;
            if (worldPositionStays) { worldPos = position; worldRot = rotation; worldScale = lossyScale; }

            if (!ReferenceEquals(m_Parent, null)) EngineLoop.RemoveRef(m_Parent.m_Children, this);
            m_Parent = p;
            if (!ReferenceEquals(p, null)) p.m_Children.Add(this);

            if (worldPositionStays)
            {
                m_LocalPosition = ReferenceEquals(p, null) ? worldPos : p.InverseTransformPoint(worldPos);
                m_LocalRotation = ReferenceEquals(p, null) ? worldRot : Quaternion.Inverse(p.rotation) * worldRot;
                if (ReferenceEquals(p, null)) m_LocalScale = worldScale;
                else
                {
                    var ps = p.lossyScale;
                    m_LocalScale = new Vector3(SafeDiv(worldScale.x, ps.x), SafeDiv(worldScale.y, ps.y), SafeDiv(worldScale.z, ps.z));
                }
            }
            MarkChanged();

            if (go != null)
            {
                if (!ReferenceEquals(p, null) && p.m_GameObject != null && p.m_GameObject.m_IsPrefab && !go.m_IsPrefab)
                    EngineLoop.MarkPrefab(go);
                bool isActive = go.activeInHierarchy;
                if (wasActive != isActive && !go.m_IsPrefab && !go.m_Destroyed)
                    EngineLoop.OnHierarchyActiveChanged(go, isActive);
            }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public int GetSiblingIndex() => ReferenceEquals(m_Parent, null) ? EngineLoop.RootIndex(this) : EngineLoop.IndexOfRef(m_Parent.m_Children, this);

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, whereas Unity's SetSiblingIndex also reorders
            // root objects within their scene.
            if (ReferenceEquals(m_Parent, null)) return;
            var list = m_Parent.m_Children;
            EngineLoop.RemoveRef(list, this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
        }

        public bool IsChildOf(Transform parent)
        {
            if (parent == null) return false;
            for (var t = this; !ReferenceEquals(t, null); t = t.m_Parent)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>Finds a descendant by name or by path of names ("a/b/c"), active or not.</summary>
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException(nameof(n));
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.m_Children)
                    if (!c.m_Destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => new ChildEnumerator(this);

        sealed class ChildEnumerator : IEnumerator
        {
            readonly Transform m_Outer;
            int m_Index = -1;
            public ChildEnumerator(Transform outer) { m_Outer = outer; }
            public object Current => m_Outer.GetChild(m_Index);
            public bool MoveNext() => ++m_Index < m_Outer.childCount;
            public void Reset() { m_Index = -1; }
        }

        // ---------------------------------------------------------------- local values

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set { m_LocalPosition = value; MarkChanged(); }
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = value; MarkChanged(); }
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set { m_LocalScale = value; MarkChanged(); }
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        // ---------------------------------------------------------------- world values

        public Vector3 position
        {
            get => ReferenceEquals(m_Parent, null) ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => localPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            get
            {
                if (ReferenceEquals(m_Parent, null)) return m_LocalScale;
                // Multiplies the scales axis by axis and ignores rotation, unlike Unity, which
                // derives lossyScale from the world matrix. Example: a parent scaled (2, 1, 1)
                // with a child of scale one turned 90 degrees about z gives (2, 1, 1) here, while
                // Unity gives about (1, 2, 1).
                return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
            }
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public bool hasChanged
        {
            get => m_HasChanged;
            set => m_HasChanged = value;
        }

        // ---------------------------------------------------------------- conversions

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
            return ReferenceEquals(m_Parent, null) ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = ReferenceEquals(m_Parent, null) ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(SafeDiv(p.x, m_LocalScale.x), SafeDiv(p.y, m_LocalScale.y), SafeDiv(p.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        // ---------------------------------------------------------------- motion

        /// <summary>Rotates by angle degrees about axis, in local space.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);

        public void Rotate(Vector3 eulers) => localRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            Vector3 pos = position;
            position = point + q * (pos - point);
            rotation = q * rotation;
        }

        // ---------------------------------------------------------------- internals

        internal void MarkChanged()
        {
            m_HasChanged = true;
            for (int i = 0; i < m_Children.Count; i++) m_Children[i].MarkChanged();
        }

        static float SafeDiv(float a, float b) => b == 0f ? 0f : a / b;
    }
}
