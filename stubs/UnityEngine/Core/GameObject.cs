// Stand-in for Unity's UnityEngine.GameObject (engine not available here): component list, transform, name/tag/layer,
// SetActive with activeSelf/activeInHierarchy, AddComponent/GetComponent lookups and the static Find helpers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates a scene object that keeps its components in a list, with the Transform first, and
    /// registers itself and that Transform with EngineLoop when built. Component lookups skip
    /// destroyed components, and Find walks EngineLoop's live objects.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        /// <summary>True for objects of a prefab asset: outside the scene (no messages, not found by Find*).</summary>
        internal bool m_IsPrefab;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object", Type.EmptyTypes) { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = typeof(Transform);
            if (components != null)
                foreach (var t in components)
                    if (t != null && typeof(Transform).IsAssignableFrom(t) && transformType.IsAssignableFrom(t)) transformType = t;
            EngineLoop.Register(this);
            var tr = (Transform)EngineLoop.CreateComponentInstance(transformType);
            tr.m_GameObject = this;
            m_Transform = tr;
            m_Components.Add(tr);
            EngineLoop.Register(tr);
            if (components != null)
                foreach (var t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        /// <summary>Internal constructor for clones: no transform yet, no messages.</summary>
        internal GameObject(bool bare)
        {
            EngineLoop.Register(this);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public string tag
        {
            get => m_Tag;
            // Any non-empty string is stored as the tag here, while Unity throws for a tag not
            // defined in its tag list; null or empty becomes "Untagged".
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        public int layer
        {
            get => m_Layer;
            // Any int is stored here, while Unity accepts only layers 0 to 31.
            set => m_Layer = value;
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf) return false;
                var p = m_Transform != null ? m_Transform.m_Parent : null;
                return ReferenceEquals(p, null) || p.m_GameObject.activeInHierarchy;
            }
        }

        /// <summary>Active in the hierarchy and part of the scene (not a prefab asset, not destroyed).</summary>
        internal bool IsLiveInScene => !m_Destroyed && !m_IsPrefab && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (before != after && !m_IsPrefab && !m_Destroyed)
                EngineLoop.OnHierarchyActiveChanged(this, after);
        }

        // ---------------------------------------------------------------- components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => EngineLoop.AddComponent(this, componentType, true);

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && IsNullOrDestroyed(o));
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = FindInChildren(this, typeof(T), includeInactive);
            return found is T t ? t : default;
        }

        static object FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (includeInactive || go.activeInHierarchy)
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            if (go.m_Transform == null) return null;
            foreach (var child in go.m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                var r = FindInChildren(child.m_GameObject, type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(this, includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(this, includeInactive, list);
            return list.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components)
                if (!c.m_Destroyed && c is T t) results.Add(t);
            if (go.m_Transform == null) return;
            foreach (var child in go.m_Transform.m_Children.ToArray())
                CollectInChildren(child.m_GameObject, includeInactive, results);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            var found = FindInParent(this, typeof(T), includeInactive);
            return found is T t ? t : default;
        }

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive) => (Component)FindInParent(this, type, includeInactive);

        static object FindInParent(GameObject go, Type type, bool includeInactive)
        {
            for (var t = go.m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                var g = t.m_GameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (var c in g.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        // ---------------------------------------------------------------- static finds

        /// <summary>Finds an active GameObject by name, or by path ("A/B/C"; a leading '/' anchors at a root).</summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (var go in EngineLoop.LiveGameObjects())
                    if (go.name == name && go.activeInHierarchy) return go;
                return null;
            }
            bool anchored = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in EngineLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.m_Transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.m_Parent;
                    if (ReferenceEquals(t, null) || t.m_GameObject.name != parts[i]) { ok = false; break; }
                }
                if (ok && anchored && !ReferenceEquals(t.m_Parent, null)) ok = false;
                if (ok) return go;
            }
            return null;
        }
    }
}
