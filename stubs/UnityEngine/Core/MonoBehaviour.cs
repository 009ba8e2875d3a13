// Stand-in for Unity's UnityEngine.MonoBehaviour (engine not available here): the script base class. Messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are found by reflection and called by EngineLoop;
// coroutines and Invoke are run by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_StartQueued;
        internal MessageTable m_Messages;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.IsLiveInScene)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            EngineLoop.StartRoutine(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            m_Coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in m_Coroutines.ToArray()) co.Stop();
            m_Coroutines.Clear();
        }

        /// <summary>Calls the method methodName (no parameters, any visibility) after time seconds.</summary>
        public void Invoke(string methodName, float time) => EngineLoop.ScheduleInvoke(this, methodName, time);
    }
}
