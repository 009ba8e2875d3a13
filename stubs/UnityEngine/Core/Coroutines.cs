// Stand-in for Unity's coroutine types (engine not available here): YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction, WaitUntil and AsyncOperation.
// EngineLoop resumes coroutines once a frame (after Update) or at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>
    /// An operation that finishes later. Subclasses either override PollDone (polled by the frame loop every frame,
    /// safe to back with a background task) or call MarkDone on the main thread. completed fires on the main thread.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation() { EngineLoop.TrackAsync(this); }

        public bool isDone
        {
            get
            {
                if (!m_IsDone && PollDone()) MarkDone();
                return m_IsDone;
            }
        }

        public float progress
        {
            get => m_IsDone ? 1f : m_Progress;
            internal set => m_Progress = value;
        }

        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        protected virtual bool PollDone() => false;

        internal void MarkDone()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            var c = m_Completed;
            m_Completed = null;
            if (c != null)
            {
                try { c(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    /// <summary>A running coroutine: a stack of iterators (nested IEnumerators run inside their parent).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { None, NextFrame, Seconds, EndOfFrame, Coroutine, Async }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;

        internal WaitKind m_Wait;
        internal int m_YieldFrame;
        internal long m_YieldStamp;
        internal double m_ResumeTime;
        // The wait is measured as the scripts measure it (float Time.time minus the float start), so a script
        // that checks Time.time - start >= seconds after the wait finds it true.
        internal float m_WaitStart, m_WaitSeconds;
        internal Coroutine m_WaitCoroutine;
        internal AsyncOperation m_WaitAsync;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
        }

        /// <summary>Whether the coroutine should be resumed in this phase.</summary>
        internal bool Ready(bool endOfFrame, long phaseStamp)
        {
            if (m_Done || m_YieldStamp >= phaseStamp) return false;
            switch (m_Wait)
            {
                case WaitKind.EndOfFrame: return endOfFrame;
                case WaitKind.NextFrame: return !endOfFrame && m_YieldFrame < Time.frameCount;
                case WaitKind.Seconds: return !endOfFrame && m_YieldFrame < Time.frameCount && Time.time - m_WaitStart >= m_WaitSeconds;
                case WaitKind.Coroutine: return !endOfFrame && (m_WaitCoroutine == null || m_WaitCoroutine.m_Done);
                case WaitKind.Async: return !endOfFrame && (m_WaitAsync == null || m_WaitAsync.isDone);
                default: return !endOfFrame;
            }
        }

        /// <summary>Runs the coroutine until its next yield.</summary>
        internal void Advance()
        {
            int guard = 0;
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { Finish(); return; }
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Finish();
                    return;
                }
                if (m_Done) return; // stopped from inside
                if (!moved)
                {
                    m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                m_YieldFrame = Time.frameCount;
                m_YieldStamp = EngineLoop.NextStamp();
                switch (y)
                {
                    case null:
                        m_Wait = WaitKind.NextFrame; return;
                    case WaitForSeconds w:
                        m_Wait = WaitKind.Seconds; m_ResumeTime = Time.s_Time + w.m_Seconds;
                        m_WaitStart = Time.time; m_WaitSeconds = w.m_Seconds; return;
                    case WaitForEndOfFrame _:
                        m_Wait = WaitKind.EndOfFrame; return;
                    case Coroutine c:
                        if (c.m_Done) continue;
                        m_Wait = WaitKind.Coroutine; m_WaitCoroutine = c; return;
                    case AsyncOperation op:
                        m_Wait = WaitKind.Async; m_WaitAsync = op; return;
                    case IEnumerator nested:
                        if (++guard > 100000) { m_Wait = WaitKind.NextFrame; return; }
                        m_Stack.Push(nested);
                        continue;
                    default:
                        m_Wait = WaitKind.NextFrame; return;
                }
            }
        }

        void Finish()
        {
            m_Done = true;
            m_Stack.Clear();
            if (!ReferenceEquals(m_Owner, null)) EngineLoop.RemoveRef(m_Owner.m_Coroutines, this);
        }
    }
}
