// Stand-in for UnityEngine.Networking download handlers: keep the received bytes and make text, textures, audio clips, files or bundles from them.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        byte[] m_Data;

        public bool isDone { get; private set; }
        public string error { get; protected set; }

        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return m_Data; }

        protected virtual string GetText()
        {
            var d = GetData();
            if (d == null) return null;
            int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(d, skip, d.Length - skip);
        }

        internal void Receive(byte[] bytes, UnityWebRequest request)
        {
            m_Data = bytes ?? new byte[0];
            try { Completed(m_Data, request); }
            catch (Exception e) { error = e.Message; }
            isDone = true;
        }

        /// <summary>What the handler makes of the bytes once the transfer has finished.</summary>
        protected virtual void Completed(byte[] bytes, UnityWebRequest request) { }

        public virtual void Dispose() { }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public partial class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable;
        Texture2D m_Texture;

        public DownloadHandlerTexture() : this(true) { }
        /// <summary>
        /// The readable flag is stored but has no effect in this stub; in Unity, false leaves the
        /// texture's pixels unreadable from scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        public Texture2D texture { get { return m_Texture; } }

        protected override void Completed(byte[] bytes, UnityWebRequest request)
        {
            if (request.result == UnityWebRequest.Result.Success) m_Texture = AssetFiles.TextureFrom(bytes);
        }
    }

    public partial class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_Url;
        AudioClip m_Clip;

        /// <summary>
        /// The audio type is ignored here, unlike Unity, which uses it to decode the clip.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Url = url; }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.AbsoluteUri, audioType) { }

        public AudioClip audioClip { get { return m_Clip; } }

        protected override void Completed(byte[] bytes, UnityWebRequest request)
        {
            if (request.result == UnityWebRequest.Result.Success)
                m_Clip = AudioClip.FromBytes(Path.GetFileNameWithoutExtension(new Uri(m_Url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(m_Url).AbsolutePath : m_Url), bytes);
        }
    }

    public partial class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;

        public DownloadHandlerFile(string path) { m_Path = path; }
        public DownloadHandlerFile(string path, bool append) { m_Path = path; this.append = append; }

        bool append;

        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported"); }

        protected override void Completed(byte[] bytes, UnityWebRequest request)
        {
            if (request.result != UnityWebRequest.Result.Success) return;
            string dir = Path.GetDirectoryName(m_Path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using (var f = new FileStream(m_Path, append ? FileMode.Append : FileMode.Create)) f.Write(bytes, 0, bytes.Length);
        }
    }

    public partial class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle m_Bundle;

        /// <summary>
        /// The url and crc are both ignored, so no CRC check is made; Unity fails the download when
        /// a non-zero CRC does not match.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { }

        public AssetBundle assetBundle { get { return m_Bundle; } }

        protected override void Completed(byte[] bytes, UnityWebRequest request)
        {
            if (request.result == UnityWebRequest.Result.Success) m_Bundle = AssetBundle.LoadFromMemory(bytes);
        }
    }
}
