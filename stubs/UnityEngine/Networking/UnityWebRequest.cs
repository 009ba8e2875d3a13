// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): hands the request on to
// System.Net.Http.HttpClient on a background task; the UnityWebRequestAsyncOperation that SendWebRequest
// returns is done when that task has finished, and the results are taken over on the main thread.
//
// Setting: environment variable WEB_STANDIN_URL (e.g. http://127.0.0.1:5080). When set, every http/https
// request goes to that base address instead of the host that the code names; path and query are kept, and
// the named host is sent in the header "X-Original-Host". When unset, requests go where the code says.
// file:// addresses are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        public const string kHttpVerbGET = "GET";

        public const string StandInUrlVariable = "WEB_STANDIN_URL";
        public const string OriginalHostHeader = "X-Original-Host";

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler()) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly HttpClient s_LocalClient = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string m_Url;
        string m_Method = kHttpVerbGET;
        Result m_Result = Result.InProgress;
        long m_ResponseCode;
        string m_Error;
        bool m_Sent;
        bool m_Done;
        bool m_Disposed;
        bool m_Aborted;
        CancellationTokenSource m_Cancel;
        Task<Outcome> m_Task;
        UnityWebRequestAsyncOperation m_Operation;

        /// <summary>
        /// Unity throws InvalidOperationException when a handler is replaced after SendWebRequest;
        /// these setters accept the change, and Poll then hands the body to whatever
        /// downloadHandler is set when it runs.
        /// </summary>
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds; 0 means no limit.</summary>
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public UnityWebRequest() { }

        public UnityWebRequest(string url, string method)
        {
            m_Url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            m_Url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        // ---- factories ----

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        // ---- properties ----

        public string url
        {
            get { return m_Url; }
            set { ThrowIfSent(); m_Url = value; }
        }

        public Uri uri
        {
            get { return string.IsNullOrEmpty(m_Url) ? null : new Uri(m_Url); }
            set { url = value != null ? value.AbsoluteUri : null; }
        }

        public string method
        {
            get { return m_Method; }
            set { ThrowIfSent(); m_Method = string.IsNullOrEmpty(value) ? kHttpVerbGET : value.ToUpperInvariant(); }
        }

        /// <summary>
        /// These three change only inside Poll, so they stay InProgress, 0 and null until Poll runs
        /// after the background task ends, through isDone or another caller; Unity updates them
        /// without such a check.
        /// </summary>
        public Result result { get { return m_Result; } }
        public long responseCode { get { return m_ResponseCode; } }
        public string error { get { return m_Error; } }
        public bool isDone { get { Poll(); return m_Done; } }

        // ---- headers ----

        public void SetRequestHeader(string name, string value)
        {
            ThrowIfSent();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
            // Unity throws ArgumentException for a null header value; this stub sends it as an
            // empty value instead.
            m_RequestHeaders[name] = value ?? string.Empty;
        }

        // ---- sending ----

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            m_Sent = true;
            m_Operation = new UnityWebRequestAsyncOperation(this);

            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));

            string target;
            string originalHost;
            string problem = ResolveTarget(m_Url, out target, out originalHost);
            if (problem != null)
            {
                m_Task = Task.FromResult(Outcome.Fail(Result.ConnectionError, problem));
            }
            else
            {
                HttpRequestSnapshot snapshot = Snapshot(target, originalHost);
                CancellationToken token = m_Cancel.Token;
                m_Task = Task.Run(() => Run(snapshot, token));
            }
            return m_Operation;
        }

        public void Abort()
        {
            if (m_Cancel != null && !m_Done)
            {
                m_Aborted = true;
                try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { }
            }
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        void ThrowIfSent()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent and its properties cannot be changed");
        }

        /// <summary>Takes over the finished task's outcome; main thread (called from isDone / the operation).</summary>
        internal bool Poll()
        {
            if (m_Done) return true;
            if (m_Task == null || !m_Task.IsCompleted) return false;

            Outcome o = m_Task.IsFaulted || m_Task.IsCanceled
                ? Outcome.Fail(Result.ConnectionError, "Request aborted")
                : m_Task.Result;

            m_ResponseCode = o.ResponseCode;
            m_Error = o.Error;
            if (m_Aborted && o.Result == Result.ConnectionError) m_Error = "Request aborted";
            if (downloadHandler != null)
            {
                if (o.Body != null) downloadHandler.ReceiveData(o.Body);
                downloadHandler.Complete(o.Result == Result.Success ? null : o.Error);
            }
            if (uploadHandler != null) uploadHandler.progress = 1f;
            m_Result = o.Result;
            m_Done = true;
            if (m_Cancel != null) { m_Cancel.Dispose(); m_Cancel = null; }
            return true;
        }

        // ---- the request on the background task ----

        sealed class HttpRequestSnapshot
        {
            public Uri Target;
            public string Method;
            public string OriginalHost;
            public byte[] Body;
            public string BodyContentType;
            public List<KeyValuePair<string, string>> Headers;
            public bool WantBody;
            public bool Local;
        }

        sealed class Outcome
        {
            public Result Result;
            public long ResponseCode;
            public string Error;
            public byte[] Body;
            /// <summary>
            /// Poll never copies these response headers onto the request, and this stub has no
            /// GetResponseHeader, so callers cannot read them as they can in Unity.
            /// </summary>
            public Dictionary<string, string> Headers;

            public static Outcome Fail(Result r, string error)
            {
                return new Outcome { Result = r, Error = error };
            }
        }

        /// <summary>Where the request really goes; null or a problem text (the request then fails).</summary>
        static string ResolveTarget(string url, out string target, out string originalHost)
        {
            target = null;
            originalHost = null;
            if (string.IsNullOrEmpty(url)) return "Cannot resolve destination host";
            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u))
            {
                // Unity treats a scheme-less address as http://.
                if (!Uri.TryCreate("http://" + url, UriKind.Absolute, out u)) return "Cannot resolve destination host";
            }
            if (u.IsFile)
            {
                target = u.AbsoluteUri;
                return null;
            }
            if (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps) return "Unsupported Protocol";

            string standIn = Environment.GetEnvironmentVariable(StandInUrlVariable);
            if (!string.IsNullOrWhiteSpace(standIn))
            {
                Uri b;
                if (!Uri.TryCreate(standIn.Trim(), UriKind.Absolute, out b)) return "Cannot resolve destination host";
                originalHost = u.Authority;
                // Only the base's scheme, host, port and path are kept, and its query is dropped.
                // Example: a base whose path is /base/ and a request for /v1?q=2 give the base's
                // host with /base/v1?q=2.
                string prefix = b.GetLeftPart(UriPartial.Authority) + b.AbsolutePath.TrimEnd('/');
                target = prefix + u.PathAndQuery;
                return null;
            }
            target = u.AbsoluteUri;
            return null;
        }

        HttpRequestSnapshot Snapshot(string target, string originalHost)
        {
            var s = new HttpRequestSnapshot
            {
                Target = new Uri(target),
                Method = m_Method,
                OriginalHost = originalHost,
                WantBody = downloadHandler != null,
                Headers = new List<KeyValuePair<string, string>>(m_RequestHeaders),
                Local = originalHost != null,
            };
            if (uploadHandler != null && uploadHandler.data != null)
            {
                s.Body = (byte[])uploadHandler.data.Clone();
                s.BodyContentType = uploadHandler.contentType;
            }
            return s;
        }

        static async Task<Outcome> Run(HttpRequestSnapshot s, CancellationToken token)
        {
            if (s.Target.IsFile) return ReadFile(s);
            try
            {
                using (var msg = new HttpRequestMessage(new HttpMethod(s.Method), s.Target))
                {
                    if (s.Body != null)
                    {
                        msg.Content = new ByteArrayContent(s.Body);
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", s.BodyContentType);
                    }
                    foreach (var h in s.Headers)
                    {
                        if (msg.Content != null && IsContentHeader(h.Key))
                        {
                            msg.Content.Headers.Remove(h.Key);
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        {
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (s.OriginalHost != null) msg.Headers.TryAddWithoutValidation(OriginalHostHeader, s.OriginalHost);

                    // Rerouted requests bypass any system proxy; all others go through the default
                    // handler's proxy settings.
                    HttpClient client = s.Local ? s_LocalClient : s_Client;
                    using (HttpResponseMessage resp = await client.SendAsync(msg, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false))
                    {
                        var o = new Outcome { ResponseCode = (long)resp.StatusCode };
                        o.Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in resp.Headers) o.Headers[h.Key] = string.Join(", ", h.Value);
                        if (resp.Content != null)
                            foreach (var h in resp.Content.Headers) o.Headers[h.Key] = string.Join(", ", h.Value);
                        byte[] body = resp.Content != null ? await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false) : new byte[0];
                        if (s.WantBody) o.Body = body;
                        int code = (int)resp.StatusCode;
                        if (code >= 400)
                        {
                            o.Result = Result.ProtocolError;
                            o.Error = "HTTP/1.1 " + code + " " + (resp.ReasonPhrase ?? string.Empty);
                        }
                        else
                        {
                            o.Result = Result.Success;
                        }
                        return o;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Abort and a timeout both land here; Poll later replaces this text with "Request
                // aborted" when Abort was called.
                return Outcome.Fail(Result.ConnectionError, "Request timeout");
            }
            catch (HttpRequestException e)
            {
                return Outcome.Fail(Result.ConnectionError, DescribeConnectionError(e));
            }
            catch (Exception e)
            {
                return Outcome.Fail(Result.ConnectionError, "Cannot connect to destination host (" + e.GetType().Name + ")");
            }
        }

        static string DescribeConnectionError(HttpRequestException e)
        {
            for (Exception x = e; x != null; x = x.InnerException)
            {
                var se = x as System.Net.Sockets.SocketException;
                if (se != null && (se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound ||
                                   se.SocketErrorCode == System.Net.Sockets.SocketError.TryAgain ||
                                   se.SocketErrorCode == System.Net.Sockets.SocketError.NoData))
                    return "Cannot resolve destination host";
            }
            return "Cannot connect to destination host";
        }

        static Outcome ReadFile(HttpRequestSnapshot s)
        {
            try
            {
                byte[] body = File.ReadAllBytes(s.Target.LocalPath);
                return new Outcome { Result = Result.Success, ResponseCode = 200, Body = s.WantBody ? body : null };
            }
            catch (Exception)
            {
                return Outcome.Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
        }

        static bool IsContentHeader(string name)
        {
            return name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(name, "Expires", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(name, "Last-Modified", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(name, "Allow", StringComparison.OrdinalIgnoreCase);
        }
    }
}
