// Stand-in for UnityEngine.Networking.UnityWebRequest: the request is handed to HttpClient on a task (file:// reads local files); the coroutine waits on its AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly WebTransfer transfer = new WebTransfer();
        UnityWebRequestAsyncOperation m_Operation;
        bool m_Delivered;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }

        public bool isDone { get { return Deliver(); } }
        public bool isNetworkError { get { return Deliver() && transfer.networkError; } }
        public bool isHttpError { get { return Deliver() && !transfer.networkError && transfer.responseCode >= 400; } }

        public Result result
        {
            get
            {
                if (!Deliver()) return Result.InProgress;
                if (transfer.networkError) return Result.ConnectionError;
                if (transfer.responseCode >= 400) return Result.ProtocolError;
                return Result.Success;
            }
        }

        public string error { get { return Deliver() ? transfer.error : null; } }
        public long responseCode { get { if (transfer.responseCode == 0) transfer.Poll(); return transfer.responseCode; } }
        public float downloadProgress { get { return transfer.Started ? transfer.Progress : -1f; } }

        /// <summary>When the transfer has finished, hands its bytes to the download handler (once, on the thread that asks).</summary>
        bool Deliver()
        {
            if (!transfer.Poll()) return false;
            if (!m_Delivered)
            {
                m_Delivered = true;
                if (downloadHandler != null) downloadHandler.Receive(transfer.data, this);
            }
            return true;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            m_Headers[name] = value;
        }

        string GetRequestHeader(string name) { string v; return m_Headers.TryGetValue(name, out v) ? v : null; }

        public string GetResponseHeader(string name)
        {
            string v;
            var h = transfer.responseHeaders;
            return h != null && h.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders() { return transfer.responseHeaders != null ? new Dictionary<string, string>(transfer.responseHeaders) : null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            m_Operation = new UnityWebRequestAsyncOperation(this);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            string contentType = uploadHandler != null ? GetRequestHeader("Content-Type") ?? uploadHandler.contentType : null;
            transfer.Start(url, method, m_Headers, body, contentType, timeout);
            return m_Operation;
        }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public void Abort() { transfer.Abort(); }

        public void Dispose()
        {
            if (!transfer.done) transfer.Abort();
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }

        // ----- factories -----

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(postData ?? "").Replace("%3d", "=").Replace("%26", "&"))));
            request.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), formData != null ? new UploadHandlerRaw(formData.data) : null);
            if (formData != null)
                foreach (var h in formData.headers) request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        public static string EscapeURL(string s) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+").ToLowerEscapes(); }

        public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace("+", " ")); }
    }

    internal static class EscapeExtensions
    {
        /// <summary>Unity writes percent escapes in lower case.</summary>
        internal static string ToLowerEscapes(this string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 2 < s.Length) { sb.Append('%').Append(char.ToLowerInvariant(s[i + 1])).Append(char.ToLowerInvariant(s[i + 2])); i += 2; }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequestAsyncOperation() { }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            this.CompleteWhen(() => request.isDone, () => request.downloadProgress);
        }

        public UnityWebRequest webRequest { get; private set; }
    }

    public partial class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return true; }
        public void Dispose() { }
    }

    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; } = new byte[0];
        public string contentType { get; set; } = "application/octet-stream";
        public void Dispose() { }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data ?? new byte[0]; }
    }
}
