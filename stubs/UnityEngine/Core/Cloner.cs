// Stand-in for Unity's object cloning behind Object.Instantiate (engine not available here): clones a GameObject
// hierarchy, copies the serialized fields of every component (public or [SerializeField], not [NonSerialized]; for the
// engine stand-in's own components every field that is not [NonSerialized]), deep-copies lists, arrays and nested
// serializable objects, and points references to objects inside the cloned hierarchy at their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;

        sealed class RefComparer : IEqualityComparer<object>
        {
            public static readonly RefComparer Instance = new RefComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        sealed class Context
        {
            public readonly Dictionary<object, object> Map = new Dictionary<object, object>(RefComparer.Instance);
        }

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNullOrDestroyed(original))
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null) return ClonePlain(original);

            var ctx = new Context();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var clone = CloneGameObject(srcGo, ctx, pairs);
            clone.name = srcGo.name + "(Clone)";

            foreach (var pair in pairs) CopyComponent(pair.Key, pair.Value, ctx);

            var src = srcGo.m_Transform;
            var dst = clone.m_Transform;
            if (parent == null) parent = null;
            if (position.HasValue)
            {
                if (parent != null) AttachLocal(dst, parent);
                dst.position = position.Value;
                dst.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null)
            {
                AttachLocal(dst, parent);
                if (worldPositionStays)
                {
                    dst.position = src.position;
                    dst.rotation = src.rotation;
                    var ls = src.lossyScale;
                    var ps = parent.lossyScale;
                    dst.localScale = new Vector3(ps.x == 0 ? 0 : ls.x / ps.x, ps.y == 0 ? 0 : ls.y / ps.y, ps.z == 0 ? 0 : ls.z / ps.z);
                }
            }
            else
            {
                dst.m_LocalPosition = src.position;
                dst.m_LocalRotation = src.rotation;
            }
            if (parent != null && parent.m_GameObject != null && parent.m_GameObject.m_IsPrefab)
                EngineLoop.MarkPrefab(clone);

            // Register the scripts first, then Awake/OnEnable through the hierarchy (as Unity does after the copy).
            var all = new List<Component>();
            foreach (var go in EngineLoop.Subtree(clone)) all.AddRange(go.m_Components);
            foreach (var c in all) EngineLoop.Enlist(c);
            foreach (var c in all)
                if (!c.m_Destroyed) EngineLoop.Activate(c);

            if (original is GameObject) return clone;
            return ctx.Map.TryGetValue(original, out var mapped) ? (Object)mapped : clone;
        }

        static void AttachLocal(Transform t, Transform parent)
        {
            t.m_Parent = parent;
            parent.m_Children.Add(t);
            t.MarkChanged();
        }

        static Object ClonePlain(Object original)
        {
            var copy = original.CloneShallow();
            copy.name = original.name + "(Clone)";
            var ctx = new Context();
            ctx.Map[original] = copy;
            CopyFields(original, copy, original.GetType(), ctx, 0);
            if (copy is ScriptableObject so)
            {
                EngineLoop.Register(so);
                EngineLoop.InitScriptableObject(so);
            }
            return copy;
        }

        static GameObject CloneGameObject(GameObject src, Context ctx, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(true);
            go.name = src.name;
            go.tag = src.tag;
            go.layer = src.layer;
            go.m_ActiveSelf = src.m_ActiveSelf;
            ctx.Map[src] = go;

            foreach (var comp in src.m_Components)
            {
                if (comp.m_Destroyed) continue;
                var c = (Component)EngineLoop.CreateComponentInstance(comp.GetType());
                c.m_GameObject = go;
                if (comp is Transform st)
                {
                    var tt = (Transform)c;
                    tt.m_LocalPosition = st.m_LocalPosition;
                    tt.m_LocalRotation = st.m_LocalRotation;
                    tt.m_LocalScale = st.m_LocalScale;
                    go.m_Transform = tt;
                }
                go.m_Components.Add(c);
                EngineLoop.Register(c);
                ctx.Map[comp] = c;
                pairs.Add(new KeyValuePair<Component, Component>(comp, c));
            }

            foreach (var child in src.m_Transform.m_Children)
            {
                if (child.m_Destroyed || child.m_GameObject.m_Destroyed) continue;
                var cg = CloneGameObject(child.m_GameObject, ctx, pairs);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Context ctx)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            CopyFields(src, dst, src.GetType(), ctx, 0);
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(GameObject)
            || t == typeof(object) || t == typeof(ValueType);

        internal static bool IsStubType(Type t) => t.Assembly == typeof(Object).Assembly;

        /// <summary>Copies the fields that Unity would serialize from src into dst, declared on type and its bases.</summary>
        static void CopyFields(object src, object dst, Type type, Context ctx, int depth)
        {
            for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool stub = IsStubType(t);
                foreach (var f in t.GetFields(DeclaredFields))
                {
                    if (!ShouldCopy(f, stub)) continue;
                    object value = f.GetValue(src);
                    f.SetValue(dst, CloneValue(value, ctx, depth + 1, stub));
                }
            }
        }

        static bool ShouldCopy(FieldInfo f, bool stub)
        {
            if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (stub) return true;
            if (f.IsInitOnly) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, true);
        }

        /// <summary>Unity's rule for serializable field types.</summary>
        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray)
                return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.IsInterface || t.IsAbstract && !IsStubType(t) || t == typeof(object) || t.IsPointer) return false;
            if (t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t)) return false;
            if (IsStubType(t)) return true;
            if (t.Assembly == typeof(object).Assembly) return false; // DateTime, Tuple...: not Unity-serializable
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CloneValue(object value, Context ctx, int depth, bool stub)
        {
            // A null value stays null in this stub, whereas Unity's serializer turns a null field
            // of a [Serializable] class, array or List type into a new empty instance on the copy.
            if (value == null) return null;
            if (value is Object o) return ctx.Map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (value is Delegate d) return RemapDelegate(d, ctx);
            // The map makes every field that shared one plain object share its one copy here,
            // whereas Unity stores [Serializable] class instances by value, so such fields get
            // separate copies after Instantiate.
            if (!t.IsValueType && ctx.Map.TryGetValue(value, out var seen)) return seen;
            if (depth > MaxDepth) return stub ? value : null;

            if (value is Array arr && t.GetArrayRank() == 1)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                ctx.Map[value] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), ctx, depth + 1, stub), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)value;
                var copy = (IList)Activator.CreateInstance(t, src.Count);
                ctx.Map[value] = copy;
                foreach (var item in src) copy.Add(CloneValue(item, ctx, depth + 1, stub));
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                if (!stub) return null;
                var src = (IDictionary)value;
                var copy = (IDictionary)Activator.CreateInstance(t);
                ctx.Map[value] = copy;
                foreach (DictionaryEntry e in src) copy[e.Key] = CloneValue(e.Value, ctx, depth + 1, stub);
                return copy;
            }
            if (t.IsValueType)
            {
                if (IsPlainStruct(t)) return value;
                object box = Activator.CreateInstance(t);
                CopyAllOrSerialized(value, box, t, ctx, depth);
                return box;
            }
            if (!IsStubType(t) && !t.IsDefined(typeof(SerializableAttribute), false))
                return stub ? value : null;
            if (IsStubType(t) && typeof(IEnumerable).IsAssignableFrom(t) && t.IsGenericType) return value;

            object obj = NewInstance(t);
            ctx.Map[value] = obj;
            CopyAllOrSerialized(value, obj, t, ctx, depth);
            return obj;
        }

        static void CopyAllOrSerialized(object src, object dst, Type t, Context ctx, int depth)
        {
            for (var tt = t; tt != null && tt != typeof(object) && tt != typeof(ValueType); tt = tt.BaseType)
            {
                bool stub = IsStubType(tt);
                foreach (var f in tt.GetFields(DeclaredFields))
                {
                    if (!ShouldCopy(f, stub)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), ctx, depth + 1, stub));
                }
            }
        }

        static readonly Dictionary<Type, bool> s_PlainStructs = new Dictionary<Type, bool>();

        static bool IsPlainStruct(Type t)
        {
            if (s_PlainStructs.TryGetValue(t, out var plain)) return plain;
            s_PlainStructs[t] = true; // provisional (recursive structs cannot exist, but be safe)
            plain = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft == typeof(decimal)) continue;
                if (ft.IsValueType && IsPlainStruct(ft)) continue;
                plain = false;
                break;
            }
            s_PlainStructs[t] = plain;
            return plain;
        }

        internal static object NewInstance(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                try { return ctor.Invoke(null); }
                catch (TargetInvocationException) { }
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        static Delegate RemapDelegate(Delegate d, Context ctx)
        {
            var list = d.GetInvocationList();
            Delegate result = null;
            foreach (var part in list)
            {
                Delegate mapped = part;
                if (part.Target is Object target && ctx.Map.TryGetValue(target, out var clone))
                    mapped = Delegate.CreateDelegate(part.GetType(), clone, part.Method, false) ?? part;
                result = Delegate.Combine(result, mapped);
            }
            return result;
        }
    }
}
