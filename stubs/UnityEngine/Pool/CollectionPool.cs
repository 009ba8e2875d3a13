// Stand-in for Unity's UnityEngine.Pool collection pools (CollectionPool, PooledObject): a plain stack of
// cleared collections per collection type, reused by Get and returned by Release.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        static readonly Stack<TCollection> s_Free = new Stack<TCollection>();
        static readonly object s_Lock = new object();

        public static TCollection Get()
        {
            lock (s_Lock)
            {
                if (s_Free.Count > 0) return s_Free.Pop();
            }
            return new TCollection();
        }

        public static void Release(TCollection toRelease)
        {
            if (toRelease == null) return;
            toRelease.Clear();
            lock (s_Lock)
            {
                foreach (TCollection c in s_Free)
                    if (ReferenceEquals(c, toRelease))
                        throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
                s_Free.Push(toRelease);
            }
        }
    }
}
