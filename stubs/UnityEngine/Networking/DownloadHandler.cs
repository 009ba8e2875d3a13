// Stand-in for Unity's download handlers (UnityEngine.Networking.DownloadHandler, DownloadHandlerBuffer,
// DownloadHandlerTexture): they keep the response body that HttpClient received; the texture handler decodes
// it with Texture2D.LoadImage (SkiaSharp) when first asked, on the caller's (main) thread.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        bool m_IsDone;
        string m_Error;

        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public bool isDone { get { return m_IsDone; } }
        public string error { get { return m_Error; } }

        protected virtual byte[] GetData()
        {
            return m_Data;
        }

        protected virtual string GetText()
        {
            byte[] d = GetData();
            if (d == null) return null;
            // A UTF-8 byte-order mark is skipped, as Unity does.
            int start = (d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF) ? 3 : 0;
            return Encoding.UTF8.GetString(d, start, d.Length - start);
        }

        /// <summary>Called by UnityWebRequest with the whole body once the response is in.</summary>
        internal virtual void ReceiveData(byte[] body)
        {
            m_Data = body ?? new byte[0];
        }

        internal void Complete(string error)
        {
            m_Error = error;
            m_IsDone = true;
        }

        protected byte[] RawData { get { return m_Data; } }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable;
        Texture2D m_Texture;
        bool m_Decoded;

        public DownloadHandlerTexture() : this(true) { }

        public DownloadHandlerTexture(bool readable)
        {
            m_Readable = readable;
        }

        /// <summary>The decoded picture (null if the body is not an image).</summary>
        public Texture2D texture
        {
            get
            {
                if (!m_Decoded && isDone)
                {
                    m_Decoded = true;
                    byte[] d = RawData;
                    if (d != null && d.Length > 0)
                    {
                        var tex = new Texture2D(2, 2);
                        if (tex.LoadImage(d, !m_Readable)) m_Texture = tex;
                    }
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            var handler = www != null ? www.downloadHandler as DownloadHandlerTexture : null;
            if (handler == null) throw new InvalidOperationException("The request's downloadHandler is not a DownloadHandlerTexture");
            return handler.texture;
        }
    }
}
