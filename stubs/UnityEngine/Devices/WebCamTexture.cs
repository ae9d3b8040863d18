// Stand-in for UnityEngine.WebCamTexture: a camera device with no devices and no frames.
namespace UnityEngine
{
    public partial struct WebCamDevice
    {
        public string name { get; set; }
        public bool isFrontFacing { get; set; }
    }

    public partial class WebCamTexture : Texture
    {
        static WebCamDevice[] s_Devices = new WebCamDevice[0];
        static Texture2D s_Image;

        /// <summary>The image every camera shows from now on (the host's `camera FILE`); null shows a blank frame.</summary>
        public static void ShowImage(Texture2D image) { s_Image = image; }
        internal static Texture2D ShownImage { get { return s_Image; } }

        bool m_Playing;
        int m_Width, m_Height;

        /// <summary>
        /// Unity's devices is read-only and lists the attached cameras; here it starts empty and
        /// can be set, with null becoming an empty array.
        /// </summary>
        public static WebCamDevice[] devices { get { return s_Devices; } set { s_Devices = value ?? new WebCamDevice[0]; } }

        public WebCamTexture() : this("") { }

        public WebCamTexture(string deviceName)
        {
            this.deviceName = deviceName;
            m_Width = 16;
            m_Height = 16;
        }

        public string deviceName { get; set; }
        public bool isPlaying { get { return m_Playing; } }
        public bool didUpdateThisFrame { get { return m_Playing && s_Image != null; } }
        /// <summary>
        /// These are fixed at false and 0 here; Unity reports the device's mirroring and rotation.
        /// </summary>
        public bool videoVerticallyMirrored { get { return false; } }
        public int videoRotationAngle { get { return 0; } }

        public override int width { get { return s_Image != null ? s_Image.width : m_Width; } set { } }
        public override int height { get { return s_Image != null ? s_Image.height : m_Height; } set { } }

        public void Play() { m_Playing = true; }
        public void Pause() { m_Playing = false; }
        public void Stop() { m_Playing = false; }

        public Color[] GetPixels() { return s_Image != null ? s_Image.GetPixels() : new Color[m_Width * m_Height]; }
        public Color32[] GetPixels32() { return s_Image != null ? s_Image.GetPixels32() : new Color32[m_Width * m_Height]; }
        public Color32[] GetPixels32(Color32[] colors)
        {
            var pixels = GetPixels32();
            if (colors == null || colors.Length != pixels.Length) return pixels;
            pixels.CopyTo(colors, 0);
            return colors;
        }
    }
}
