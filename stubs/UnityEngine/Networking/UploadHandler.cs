// Stand-in for Unity's upload handlers (UnityEngine.Networking.UploadHandler, UploadHandlerRaw): the body of
// a UnityWebRequest, handed to HttpClient as its content.
using System;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        protected byte[] m_Data;
        string m_ContentType;

        public byte[] data { get { return m_Data; } }

        /// <summary>Content-Type sent when the request sets none (Unity: application/octet-stream).</summary>
        public string contentType
        {
            get { return m_ContentType ?? "application/octet-stream"; }
            set { m_ContentType = value; }
        }

        public float progress { get; internal set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data ?? new byte[0];
        }
    }
}
