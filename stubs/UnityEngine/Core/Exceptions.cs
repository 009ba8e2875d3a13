// Stand-in for Unity's engine exception types (engine not available here).
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    /// <summary>Unity throws this when a destroyed object is used; the stand-in keeps destroyed objects usable, so it is
    /// only here for the code that catches it.</summary>
    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException() { }
    }
}
