// Stand-in for Unity's engine exception types (engine not available here).
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Unity throws this when a destroyed object is used; the stand-in keeps destroyed objects usable, so it is
    /// only here for the code that catches it.</summary>
    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
        public MissingReferenceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
