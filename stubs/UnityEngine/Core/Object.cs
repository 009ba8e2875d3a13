// Stand-in for Unity's UnityEngine.Object (engine not available here): instance ids, names, the "destroyed equals null"
// comparison, deferred Destroy, Instantiate (hierarchy clone with serialized-field copy) and the Find* lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int s_NextInstanceId;

        int m_InstanceID;
        string m_Name;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        internal bool m_Runtime = !EngineLoop.IsLoading;

        public Object()
        {
            m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
        }

        /// <summary>The object's name; a component shares the name of its GameObject.</summary>
        public string name
        {
            get
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) return c.m_GameObject.name;
                return m_Name ?? "";
            }
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.name = value;
                else m_Name = value;
            }
        }

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            if (other == null) return IsNullOrDestroyed(this);
            return false;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool IsNullOrDestroyed(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = IsNullOrDestroyed(a), bNull = IsNullOrDestroyed(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => !IsNullOrDestroyed(exists);

        // ---------------------------------------------------------------- destroy

        /// <summary>Destroys the object at the end of the current frame (or t seconds later).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// The allowDestroyingAssets flag is ignored here. Unity refuses to destroy an asset unless
        /// it is true, while this stub destroys any live object at once.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNullOrDestroyed(obj)) return;
            EngineLoop.DestroyNow(obj);
        }
        // ---------------------------------------------------------------- instantiate

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);

        // ---------------------------------------------------------------- find

        public static T FindFirstObjectByType<T>() where T : Object => (T)EngineLoop.FindFirst(typeof(T), false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)EngineLoop.FindFirst(typeof(T), findObjectsInactive == FindObjectsInactive.Include);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => ToArray<T>(EngineLoop.FindAll(typeof(T), false, sortMode));
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => ToArray<T>(EngineLoop.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, sortMode));

        static T[] ToArray<T>(List<Object> list) where T : Object
        {
            var result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)list[i];
            return result;
        }

        /// <summary>Shallow copy used by Instantiate for objects that are neither GameObjects nor components.</summary>
        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            copy.m_Runtime = !EngineLoop.IsLoading;
            return copy;
        }
    }
}
