// Stand-in for UnityEngine.WWW and WWWForm: the legacy request, handed to the same HttpClient transfer as UnityWebRequest; a coroutine yields on it until done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebTransfer m_Transfer = new WebTransfer();
        Texture2D m_Texture;
        AssetBundle m_Bundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form != null ? form.data : null, form != null ? form.headers : null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var h = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            string contentType = null;
            if (postData != null && !h.TryGetValue("Content-Type", out contentType)) contentType = "application/x-www-form-urlencoded";
            m_Transfer.Start(url, postData != null ? "POST" : "GET", h, postData, contentType, 0);
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Transfer.Poll(); } }
        public override bool keepWaiting { get { return !m_Transfer.Poll(); } }
        public float progress { get { return m_Transfer.Progress; } }
        public int size { get { return isDone ? m_Transfer.data.Length : 0; } }
        public int responseCode { get { return (int)m_Transfer.responseCode; } }
        public string error { get { return isDone ? m_Transfer.error : null; } }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                if (!isDone) return new Dictionary<string, string>();
                var h = new Dictionary<string, string>(m_Transfer.responseHeaders ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
                if (m_Transfer.responseCode != 0) h["STATUS"] = "HTTP/1.1 " + m_Transfer.responseCode;
                return h;
            }
        }

        void MustBeDone()
        {
            if (!isDone) throw new InvalidOperationException("WWW is not ready downloading yet");
        }

        public byte[] bytes { get { if (!isDone) return new byte[0]; return m_Transfer.data; } }

        public string text
        {
            get
            {
                if (!isDone) return "";
                var d = m_Transfer.data;
                int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(d, skip, d.Length - skip);
            }
        }

        public Texture2D texture
        {
            get
            {
                MustBeDone();
                if (m_Texture == null) m_Texture = AssetFiles.TextureFrom(error == null ? m_Transfer.data : null);
                return m_Texture;
            }
        }

        public Texture2D textureNonReadable { get { return texture; } }

        public AssetBundle assetBundle
        {
            get
            {
                MustBeDone();
                if (m_Bundle == null && error == null) m_Bundle = AssetBundle.LoadFromMemory(m_Transfer.data);
                return m_Bundle;
            }
        }

        public AudioClip GetAudioClip() { return GetAudioClip(true, false, AudioType.UNKNOWN); }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false, AudioType.UNKNOWN); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD, stream, AudioType.UNKNOWN); }

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            if (!isDone) return null;
            string name = url;
            try { name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath); } catch (UriFormatException) { name = Path.GetFileNameWithoutExtension(url); }
            return error != null ? AudioClip.Failed(name) : AudioClip.FromBytes(name, m_Transfer.data);
        }

        public void Dispose() { if (!m_Transfer.done) m_Transfer.Abort(); }

        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }
    }

    public partial class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); }
        }
    }
}
