// Stand-in for Unity's UnityEngine.Events (engine not available here): UnityAction delegates and
// UnityEvent with 0 to 4 arguments. An event holds "persistent" calls (what the Inspector wires:
// a target object, a method name and an optional fixed argument; serialized, so Instantiate copies
// them and points them at the clone) and runtime listeners (AddListener; not serialized, so a clone
// starts without them, as in Unity). Invoke runs the persistent calls first, then the listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>How a persistent call gets its argument.</summary>
    public enum PersistentListenerMode
    {
        EventDefined = 0, // the method takes the event's own arguments
        Void = 1,
        Object = 2,
        Int = 3,
        Float = 4,
        String = 5,
        Bool = 6,
    }

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2,
    }

    /// <summary>One Inspector-style wired call: target.methodName(argument).</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] public Object target;
        [SerializeField] public string methodName = "";
        [SerializeField] public PersistentListenerMode mode = PersistentListenerMode.EventDefined;
        [SerializeField] public UnityEventCallState callState = UnityEventCallState.RuntimeOnly;
        [SerializeField] public Object objectArgument;
        [SerializeField] public int intArgument;
        [SerializeField] public float floatArgument;
        [SerializeField] public string stringArgument = "";
        [SerializeField] public bool boolArgument;

        internal void Invoke(object[] eventArgs)
        {
            if (callState == UnityEventCallState.Off) return;
            if (target == null || string.IsNullOrEmpty(methodName)) return;

            object[] args;
            switch (mode)
            {
                case PersistentListenerMode.Void: args = new object[0]; break;
                case PersistentListenerMode.Object: args = new object[] { objectArgument }; break;
                case PersistentListenerMode.Int: args = new object[] { intArgument }; break;
                case PersistentListenerMode.Float: args = new object[] { floatArgument }; break;
                case PersistentListenerMode.String: args = new object[] { stringArgument }; break;
                case PersistentListenerMode.Bool: args = new object[] { boolArgument }; break;
                default: args = eventArgs ?? new object[0]; break;
            }

            MethodInfo method = FindMethod(target.GetType(), methodName, args);
            if (method == null)
            {
                Debug.LogWarning("UnityEvent: no method " + methodName + " with " + args.Length + " argument(s) on " + target.GetType().Name);
                return;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Unity lets the listener's exception through; unwrap it so callers see the real one.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                    {
                        object a = args[i];
                        if (a == null) ok = !ps[i].ParameterType.IsValueType;
                        else ok = ps[i].ParameterType.IsInstanceOfType(a);
                    }
                    if (ok) return m;
                }
            }
            return null;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Serialized: what the Inspector wired (copied by Instantiate, references remapped).
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Not serialized: listeners added at runtime.
        [NonSerialized] private List<Delegate> m_RuntimeCalls;

        private List<Delegate> Runtime
        {
            get
            {
                if (m_RuntimeCalls == null) m_RuntimeCalls = new List<Delegate>();
                return m_RuntimeCalls;
            }
        }

        private List<PersistentCall> Persistent
        {
            get
            {
                if (m_PersistentCalls == null) m_PersistentCalls = new List<PersistentCall>();
                return m_PersistentCalls;
            }
        }

        /// <summary>
        /// Wires a persistent call as the Inspector does (the scene builder uses this): the method is
        /// found by name on the target when the event fires. With mode EventDefined the method gets
        /// the event's arguments; otherwise the single fixed argument given.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName,
            PersistentListenerMode mode = PersistentListenerMode.EventDefined, object argument = null)
        {
            var call = new PersistentCall { target = target, methodName = methodName, mode = mode };
            switch (mode)
            {
                case PersistentListenerMode.Object: call.objectArgument = argument as Object; break;
                case PersistentListenerMode.Int: call.intArgument = Convert.ToInt32(argument); break;
                case PersistentListenerMode.Float: call.floatArgument = Convert.ToSingle(argument); break;
                case PersistentListenerMode.String: call.stringArgument = argument as string ?? ""; break;
                case PersistentListenerMode.Bool: call.boolArgument = Convert.ToBoolean(argument); break;
            }
            Persistent.Add(call);
        }

        public void RemovePersistentListeners() => Persistent.Clear();

        public void RemoveAllListeners() => Runtime.Clear();

        protected void AddDelegate(Delegate d)
        {
            if (d != null) Runtime.Add(d);
        }

        protected void RemoveDelegate(Delegate d)
        {
            if (d == null) return;
            // Removes every registration of an equal delegate (same target and method), as Unity does.
            Runtime.RemoveAll(x => x.Equals(d));
        }

        protected void InvokeAll(object[] args, Action<Delegate> runtimeInvoker)
        {
            // Copies first, so listeners may add or remove listeners while the event runs.
            if (m_PersistentCalls != null && m_PersistentCalls.Count > 0)
            {
                foreach (PersistentCall call in m_PersistentCalls.ToArray())
                    call.Invoke(args);
            }
            if (m_RuntimeCalls != null && m_RuntimeCalls.Count > 0)
            {
                foreach (Delegate d in m_RuntimeCalls.ToArray())
                    runtimeInvoker(d);
            }
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            InvokeAll(null, d => ((UnityAction)d)());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent() { }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            InvokeAll(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public UnityEvent() { }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            InvokeAll(new object[] { arg0, arg1, arg2, arg3 }, d => ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3));
        }
    }
}
