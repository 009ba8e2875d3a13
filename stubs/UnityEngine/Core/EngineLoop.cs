// Stand-in for Unity's player loop (engine not available here): the registry of live objects, the script messages
// (found by reflection), the frame (input, pointer events, Start, Update, coroutines, LateUpdate, end-of-frame
// coroutines, deferred destroys, time), Reset for tests, and the scene-loading switch that defers Awake/OnEnable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // ---------------------------------------------------------------- public API for the player and tests

        /// <summary>Raised each frame after the input edges are applied and before Start/Update (the EventSystem's hook).</summary>
        public static event Action PointerEvents;

        /// <summary>Set by Application.Quit once no wantsToQuit handler refused.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>While loading, Awake/OnEnable of new objects wait until EndLoad (as for a scene being loaded).</summary>
        public static bool IsLoading { get; private set; }

        /// <summary>Where Debug writes (standard error by default).</summary>
        public static TextWriter LogWriter { get; set; } = Console.Error;

        /// <summary>What Application.internetReachability reports.</summary>
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Number of exceptions logged through Debug.LogException since the last Reset (for tests).</summary>
        public static int ExceptionCount { get; internal set; }

        /// <summary>Starts building a scene: Awake/OnEnable of objects created from now on wait until EndLoad.</summary>
        public static void BeginLoad()
        {
            RunRuntimeInitializers(afterSceneLoad: false);
            IsLoading = true;
        }

        /// <summary>Ends the scene build: Awake and OnEnable (in creation order), then the AfterSceneLoad initializers.</summary>
        public static void EndLoad()
        {
            IsLoading = false;
            FlushPending();
            RunRuntimeInitializers(afterSceneLoad: true);
        }

        /// <summary>Marks a GameObject hierarchy as a prefab asset: outside the scene, no messages, not found by Find*;
        /// Instantiate makes scene copies of it.</summary>
        public static void MarkPrefab(GameObject root)
        {
            if (root == null) return;
            foreach (var go in Subtree(root))
            {
                go.m_IsPrefab = true;
                foreach (var c in go.m_Components)
                {
                    if (c is Behaviour b) b.m_Live = false;
                    if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); s_StartQueue.Remove(mb); }
                }
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static void RunFrame()
        {
            if (IsLoading) EndLoad();
            RunRuntimeInitializers(afterSceneLoad: false);
            RunRuntimeInitializers(afterSceneLoad: true);

            Time.BeginFrame();
            Input.BeginFrame();

            // As in Unity, objects made during the last frame get Start before any Update of this
            // frame, the EventSystem's (pointer events) included.
            FlushPending();
            RunStarts();

            var pe = PointerEvents;
            if (pe != null)
                foreach (Action h in pe.GetInvocationList())
                {
                    try { h(); }
                    catch (Exception e) { Debug.LogException(e); }
                }

            FlushPending();
            RunStarts();

            // Update runs in the order the behaviours were enlisted; unlike Unity, this loop
            // ignores DefaultExecutionOrder and the script execution order settings.
            foreach (var mb in s_Behaviours.ToArray())
            {
                var m = mb.m_Messages.Update;
                if (m != null && mb.m_Started && mb.m_Live && !mb.m_Destroyed) Call(mb, m);
            }

            RunInvokes();
            PollAsync();
            RunCoroutines(endOfFrame: false);

            foreach (var mb in s_Behaviours.ToArray())
            {
                var m = mb.m_Messages.LateUpdate;
                if (m != null && mb.m_Started && mb.m_Live && !mb.m_Destroyed) Call(mb, m);
            }

            RunCoroutines(endOfFrame: true);
            // Deferred destroys run here after the end-of-frame coroutines, whereas Unity carries
            // them out after the Update loop and before rendering, so before WaitForEndOfFrame
            // resumes.
            ProcessDestroys();
            Compact();
            Input.EndFrame();
            Time.Advance();
        }

        /// <summary>Forgets every object (they compare equal to null afterwards), time, input, PlayerPrefs cache, quit flag.</summary>
        public static void Reset()
        {
            foreach (var list in s_ByType.Values)
                foreach (var o in list) o.m_Destroyed = true;
            s_ByType.Clear();
            s_AssignableCache.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_Pending.Clear();
            s_PendingSet.Clear();
            s_DestroyQueue.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_AsyncOps.Clear();
            s_AnyDestroyed = false;
            IsLoading = false;
            QuitRequested = false;
            ExceptionCount = 0;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            s_RanBefore = s_RanAfter = false;
            Time.Reset();
            Input.Reset();
            Application.ResetState();
            Screen.ResetState();
            Cursor.ResetState();
            PlayerPrefs.ResetCache();
            PointerEvents = null;
            var hooks = AfterReset;
            if (hooks != null)
                foreach (Action h in hooks.GetInvocationList())
                {
                    try { h(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        /// <summary>For the other stand-in areas: clear their static state (registries, current objects) on Reset.</summary>
        internal static event Action AfterReset;

        // ---------------------------------------------------------------- registry

        static readonly Dictionary<Type, List<Object>> s_ByType = new Dictionary<Type, List<Object>>();
        static readonly Dictionary<Type, List<Object>[]> s_AssignableCache = new Dictionary<Type, List<Object>[]>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Object> s_Pending = new List<Object>();
        static readonly HashSet<Object> s_PendingSet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static bool s_AnyDestroyed;

        internal static void Register(Object o)
        {
            var t = o.GetType();
            if (!s_ByType.TryGetValue(t, out var list))
            {
                list = new List<Object>();
                s_ByType[t] = list;
                s_AssignableCache.Clear();
            }
            list.Add(o);
        }

        static List<Object>[] ListsFor(Type type)
        {
            if (!s_AssignableCache.TryGetValue(type, out var lists))
            {
                lists = s_ByType.Where(kv => type.IsAssignableFrom(kv.Key)).Select(kv => kv.Value).ToArray();
                s_AssignableCache[type] = lists;
            }
            return lists;
        }

        static bool IsFindable(Object o, bool includeInactive)
        {
            if (o.m_Destroyed) return false;
            GameObject go = o as GameObject ?? (o as Component)?.m_GameObject;
            if (go == null) return !(o is Component);
            if (go.m_Destroyed || go.m_IsPrefab) return false;
            return includeInactive || go.activeInHierarchy;
        }

        /// <summary>The lowest instance id as Unity numbers them: objects made while the program runs get negative,
        /// falling ids, so the newest of them comes first, and the scene's objects after them in load order.</summary>
        internal static Object FindFirst(Type type, bool includeInactive)
        {
            Object best = null;
            foreach (var list in ListsFor(type))
                foreach (var o in list)
                    if (IsFindable(o, includeInactive) && (best == null || UnityId(o) < UnityId(best))) best = o;
            return best;
        }

        static long UnityId(Object o) => o.m_Runtime ? -(long)o.GetInstanceID() : o.GetInstanceID();

        internal static List<Object> FindAll(Type type, bool includeInactive, FindObjectsSortMode sortMode)
        {
            var result = new List<Object>();
            var lists = ListsFor(type);
            foreach (var list in lists)
                foreach (var o in list)
                    if (IsFindable(o, includeInactive)) result.Add(o);
            if (lists.Length > 1 || sortMode == FindObjectsSortMode.InstanceID)
                result.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return result;
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            if (!s_ByType.TryGetValue(typeof(GameObject), out var list)) yield break;
            for (int i = 0; i < list.Count; i++)
            {
                var go = (GameObject)list[i];
                if (!go.m_Destroyed && !go.m_IsPrefab) yield return go;
            }
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (var go in LiveGameObjects())
            {
                if (!ReferenceEquals(go.m_Transform.m_Parent, null)) continue;
                if (ReferenceEquals(go.m_Transform, t)) return i;
                i++;
            }
            return 0;
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var result = new List<GameObject>();
            void Walk(GameObject g)
            {
                result.Add(g);
                if (g.m_Transform == null) return;
                foreach (var c in g.m_Transform.m_Children) Walk(c.m_GameObject);
            }
            Walk(root);
            return result;
        }

        internal static int IndexOfRef<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
                if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }

        internal static bool RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = IndexOfRef(list, item);
            if (i < 0) return false;
            list.RemoveAt(i);
            return true;
        }

        static void Compact()
        {
            if (!s_AnyDestroyed) return;
            s_AnyDestroyed = false;
            foreach (var list in s_ByType.Values) list.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_StartQueue.RemoveAll(b => b.m_Destroyed);
        }

        // ---------------------------------------------------------------- components

        internal static object CreateComponentInstance(Type type) => Activator.CreateInstance(type, true);

        internal static Component AddComponent(GameObject go, Type type, bool initialize)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent asking for \"" + type.Name + "\" which is not a Component.");
            if (type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("Cannot add component of abstract type " + type.Name + " to " + go.name);
                return null;
            }

            if (typeof(Transform).IsAssignableFrom(type))
            {
                var old = go.m_Transform;
                if (type.IsInstanceOfType(old)) return old;
                if (old != null && !old.GetType().IsAssignableFrom(type))
                {
                    Debug.LogError("Cannot add " + type.Name + " to " + go.name + ": it already has a " + old.GetType().Name);
                    return null;
                }
                var nt = (Transform)CreateComponentInstance(type);
                nt.m_GameObject = go;
                ReplaceTransform(go, old, nt);
                Register(nt);
                return nt;
            }

            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && !rt.IsAbstract && go.GetComponent(rt) == null) AddComponent(go, rt, initialize);

            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                foreach (var existing in go.m_Components)
                    if (!existing.m_Destroyed && existing.GetType() == type)
                    {
                        Debug.LogError("The component " + type.Name + " can't be added because " + go.name + " already contains the same component.");
                        return null;
                    }
            }

            var c = (Component)CreateComponentInstance(type);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            Register(c);
            if (initialize)
            {
                Enlist(c);
                Activate(c);
            }
            return c;
        }

        static void ReplaceTransform(GameObject go, Transform old, Transform nt)
        {
            if (old != null)
            {
                nt.m_LocalPosition = old.m_LocalPosition;
                nt.m_LocalRotation = old.m_LocalRotation;
                nt.m_LocalScale = old.m_LocalScale;
                nt.m_Parent = old.m_Parent;
                if (!ReferenceEquals(old.m_Parent, null))
                {
                    int idx = IndexOfRef(old.m_Parent.m_Children, old);
                    if (idx >= 0) old.m_Parent.m_Children[idx] = nt;
                }
                foreach (var child in old.m_Children) child.m_Parent = nt;
                nt.m_Children.AddRange(old.m_Children);
                old.m_Children.Clear();
                int ci = IndexOfRef(go.m_Components, old);
                if (ci >= 0) go.m_Components[ci] = nt; else go.m_Components.Insert(0, nt);
                old.m_Destroyed = true;
                s_AnyDestroyed = true;
            }
            else go.m_Components.Insert(0, nt);
            go.m_Transform = nt;
        }

        /// <summary>Adds a new MonoBehaviour to the Update list and the Start queue.</summary>
        internal static void Enlist(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.m_Messages = MessageTable.For(mb.GetType());
                s_Behaviours.Add(mb);
                if (!mb.m_StartQueued && !mb.m_GameObject.m_IsPrefab)
                {
                    mb.m_StartQueued = true;
                    s_StartQueue.Add(mb);
                }
            }
        }

        /// <summary>Awake/OnEnable for a new component, now or (while loading) at EndLoad.</summary>
        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (IsLoading) { AddPending(b); return; }
            RefreshBehaviour(b);
        }

        static void AddPending(Object o)
        {
            if (s_PendingSet.Add(o)) s_Pending.Add(o);
        }

        static void FlushPending()
        {
            int guard = 0;
            while (s_Pending.Count > 0 && guard++ < 1000)
            {
                var batch = s_Pending.ToArray();
                s_Pending.Clear();
                s_PendingSet.Clear();
                foreach (var o in batch)
                {
                    if (o is Behaviour b) RefreshBehaviour(b);
                    else if (o is ScriptableObject so) InitScriptableObject(so);
                }
            }
        }

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable state in line with enabled and activeInHierarchy.</summary>
        internal static void RefreshBehaviour(Behaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null) return;
            var go = b.m_GameObject;
            if (go.m_IsPrefab || go.m_Destroyed) return;
            if (IsLoading)
            {
                AddPending(b);
                return;
            }
            bool active = go.activeInHierarchy;
            var mb = b as MonoBehaviour;
            if (active && mb != null && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                if (mb.m_Messages == null) mb.m_Messages = MessageTable.For(mb.GetType());
                Call(mb, mb.m_Messages.Awake);
                if (b.m_Destroyed) return;
                active = go.activeInHierarchy;
            }
            bool want = active && b.m_Enabled;
            if (want && !b.m_Live)
            {
                b.m_Live = true;
                if (mb != null) Call(mb, mb.m_Messages.OnEnable);
            }
            else if (!want && b.m_Live)
            {
                b.m_Live = false;
                if (mb != null) Call(mb, mb.m_Messages.OnDisable);
            }
        }

        /// <summary>A GameObject's activeInHierarchy changed: Awake/OnEnable or OnDisable (and coroutines stopped) below it.</summary>
        internal static void OnHierarchyActiveChanged(GameObject root, bool nowActive)
        {
            var comps = new List<Component>();
            void Walk(GameObject g)
            {
                comps.AddRange(g.m_Components);
                if (g.m_Transform == null) return;
                foreach (var c in g.m_Transform.m_Children)
                    if (c.m_GameObject.m_ActiveSelf) Walk(c.m_GameObject);
            }
            Walk(root);
            foreach (var c in comps)
            {
                if (c.m_Destroyed) continue;
                if (c is Behaviour b) RefreshBehaviour(b);
                if (!nowActive && c is MonoBehaviour mb && !c.m_GameObject.activeInHierarchy) mb.StopAllCoroutines();
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 20 && s_StartQueue.Count > 0; pass++)
            {
                bool any = false;
                var snapshot = s_StartQueue.ToArray();
                foreach (var mb in snapshot)
                {
                    if (mb.m_Destroyed || !mb.m_Live || mb.m_Started) continue;
                    mb.m_Started = true;
                    any = true;
                    var r = Call(mb, mb.m_Messages.Start);
                    if (r is IEnumerator routine && mb.m_Live && !mb.m_Destroyed) mb.StartCoroutine(routine);
                }
                s_StartQueue.RemoveAll(mb => mb.m_Destroyed || mb.m_Started);
                if (!any) break;
            }
        }

        // ---------------------------------------------------------------- messages

        internal static object Call(object target, Func<object, object> message)
        {
            if (message == null) return null;
            try { return message(target); }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
        }

        /// <summary>Calls a parameterless method by name (any visibility, base classes too); false if there is none.</summary>
        internal static bool SendMessageByName(object target, string methodName)
        {
            var m = MessageTable.Find(target.GetType(), methodName);
            if (m == null) return false;
            Call(target, m);
            return true;
        }

        // ---------------------------------------------------------------- ScriptableObjects

        internal static void InitScriptableObject(ScriptableObject so)
        {
            if (IsLoading) { AddPending(so); return; }
            var table = MessageTable.For(so.GetType());
            Call(so, table.Awake);
            if (!so.m_Destroyed) Call(so, table.OnEnable);
        }

        // ---------------------------------------------------------------- destroy

        static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (t <= 0f) obj.m_DestroyPending = true;
            s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, t)));
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 100 && s_DestroyQueue.Count > 0; pass++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_DestroyQueue.Count; i++)
                    if (s_DestroyQueue[i].Value <= Time.s_Time + 1e-6)
                    {
                        due.Add(s_DestroyQueue[i].Key);
                        s_DestroyQueue.RemoveAt(i--);
                    }
                if (due.Count == 0) break;
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not allowed."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    {
                        var table = MessageTable.For(so.GetType());
                        Call(so, table.OnDisable);
                        Call(so, table.OnDestroy);
                        so.m_Destroyed = true;
                        s_AnyDestroyed = true;
                        break;
                    }
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            var gos = Subtree(root);
            foreach (var g in gos)
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b && b.m_Live && !b.m_Destroyed)
                    {
                        b.m_Live = false;
                        if (b is MonoBehaviour mb) Call(mb, mb.m_Messages?.OnDisable);
                    }
            foreach (var g in gos)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        mb.StopAllCoroutines();
                        if (mb.m_Awoken) Call(mb, mb.m_Messages?.OnDestroy);
                    }
            foreach (var g in gos)
            {
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.m_Destroyed = true;
            }
            var t = root.m_Transform;
            // The transform is already marked destroyed here, so it is tested by reference.
            if (!ReferenceEquals(t, null) && !ReferenceEquals(t.m_Parent, null)) RemoveRef(t.m_Parent.m_Children, t);
            s_AnyDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.m_Live)
            {
                b.m_Live = false;
                if (b is MonoBehaviour m) Call(m, m.m_Messages?.OnDisable);
            }
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.m_Awoken) Call(mb, mb.m_Messages?.OnDestroy);
            }
            if (c.m_GameObject != null) RemoveRef(c.m_GameObject.m_Components, c);
            c.m_Destroyed = true;
            s_AnyDestroyed = true;
        }

        // ---------------------------------------------------------------- coroutines, Invoke, async operations

        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static long s_Stamp;

        internal static long NextStamp() => ++s_Stamp;

        internal static void StartRoutine(Coroutine co)
        {
            s_Coroutines.Add(co);
            co.Advance();
        }

        static void RunCoroutines(bool endOfFrame)
        {
            long phase = NextStamp();
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (!ReferenceEquals(co.m_Owner, null) && (co.m_Owner.m_Destroyed || co.m_Owner.m_GameObject == null || !co.m_Owner.m_GameObject.IsLiveInScene))
                {
                    co.Stop();
                    EngineLoop.RemoveRef(co.m_Owner.m_Coroutines, co);
                    continue;
                }
                if (co.Ready(endOfFrame, phase)) co.Advance();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public double Due;
        }

        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        internal static void ScheduleInvoke(MonoBehaviour target, string methodName, float time)
        {
            s_Invokes.Add(new InvokeEntry { Target = target, Method = methodName, Due = Time.s_Time + Math.Max(0f, time) });
        }

        static void RunInvokes()
        {
            if (s_Invokes.Count == 0) return;
            var due = s_Invokes.Where(e => e.Due <= Time.s_Time + 1e-6).ToList();
            foreach (var e in due)
            {
                s_Invokes.Remove(e);
                if (e.Target == null) continue;
                if (!SendMessageByName(e.Target, e.Method))
                    Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
            }
        }

        static readonly List<AsyncOperation> s_AsyncOps = new List<AsyncOperation>();

        internal static void TrackAsync(AsyncOperation op)
        {
            lock (s_AsyncOps) s_AsyncOps.Add(op);
        }

        static void PollAsync()
        {
            AsyncOperation[] ops;
            lock (s_AsyncOps) ops = s_AsyncOps.ToArray();
            foreach (var op in ops)
                if (op.isDone)
                    lock (s_AsyncOps) s_AsyncOps.Remove(op);
        }

        // ---------------------------------------------------------------- runtime initializers

        static bool s_RanBefore, s_RanAfter;

        static void RunRuntimeInitializers(bool afterSceneLoad)
        {
            if (afterSceneLoad ? s_RanAfter : s_RanBefore) return;
            if (afterSceneLoad) s_RanAfter = true; else s_RanBefore = true;
            var stubAssembly = typeof(Object).Assembly;
            string stubName = stubAssembly.GetName().Name;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm == stubAssembly || asm.IsDynamic) continue;
                bool refs;
                try { refs = asm.GetReferencedAssemblies().Any(n => n.Name == stubName); }
                catch { continue; }
                if (!refs) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr == null || m.GetParameters().Length != 0) continue;
                        // Every load type other than AfterSceneLoad runs in one pass here, in
                        // assembly and type order, whereas Unity runs SubsystemRegistration,
                        // AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad as
                        // separate steps in that order.
                        bool isAfter = attr.loadType == RuntimeInitializeLoadType.AfterSceneLoad;
                        if (isAfter != afterSceneLoad) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
                }
            }
        }
    }

    /// <summary>The script messages of a type, found once by reflection (public or private, base classes too).</summary>
    internal sealed class MessageTable
    {
        /// <summary>
        /// The table holds only these seven messages and RunFrame has no fixed-timestep step, so
        /// this loop never sends FixedUpdate, which Unity calls on its fixed timestep.
        /// </summary>
        public Func<object, object> Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;

        static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();
        static readonly Dictionary<(Type, string), Func<object, object>> s_ByName = new Dictionary<(Type, string), Func<object, object>>();

        public static MessageTable For(Type type)
        {
            if (s_Tables.TryGetValue(type, out var t)) return t;
            t = new MessageTable
            {
                Awake = Find(type, "Awake"),
                OnEnable = Find(type, "OnEnable"),
                Start = Find(type, "Start"),
                Update = Find(type, "Update"),
                LateUpdate = Find(type, "LateUpdate"),
                OnDisable = Find(type, "OnDisable"),
                OnDestroy = Find(type, "OnDestroy"),
            };
            s_Tables[type] = t;
            return t;
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object)
            || t == typeof(ScriptableObject) || t == typeof(object);

        public static Func<object, object> Find(Type type, string name)
        {
            var key = (type, name);
            if (s_ByName.TryGetValue(key, out var f)) return f;
            MethodInfo method = null;
            for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method != null && !method.IsGenericMethodDefinition) break;
                method = null;
            }
            if (method != null)
            {
                var p = Expression.Parameter(typeof(object), "o");
                Expression call = Expression.Call(Expression.Convert(p, method.DeclaringType), method);
                Expression body = method.ReturnType == typeof(void)
                    ? Expression.Block(call, Expression.Constant(null, typeof(object)))
                    : (Expression)Expression.Convert(call, typeof(object));
                f = Expression.Lambda<Func<object, object>>(body, p).Compile();
            }
            s_ByName[key] = f;
            return f;
        }
    }
}
