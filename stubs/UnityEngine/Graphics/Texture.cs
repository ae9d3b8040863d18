// Stand-in for UnityEngine (graphics): Texture, Texture2D and RenderTexture holding real pixel arrays (bottom row first); PNG/JPG through StbImageSharp.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, R8 = 16, RFloat = 14, RHalf = 15 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public partial class Texture : Object
    {
        protected int m_Width, m_Height;
        protected Color32[] m_Pixels = new Color32[0];

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public virtual int mipmapCount { get { return 1; } }

        /// <summary>
        /// Always zero here, while Unity returns the graphics API's handle for the texture.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }

        internal void Allocate(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        /// <summary>The pixel array (row by row, bottom row first), for copies between textures.</summary>
        internal Color32[] pixelData { get { return m_Pixels; } }

        internal Color32 Sample(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return new Color32(0, 0, 0, 0);
            // Always the nearest pixel here, whatever filterMode is, whereas Unity blends
            // neighbouring pixels under Bilinear and Trilinear.
            int x = (int)Mathf.Floor(u * m_Width), y = (int)Mathf.Floor(v * m_Height);
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        internal int Wrap(int i, int size)
        {
            if (size <= 0) return 0;
            // Mirror and MirrorOnce clamp here just as Clamp does, while Unity mirrors the
            // coordinates.
            if (wrapMode == TextureWrapMode.Repeat) { i %= size; return i < 0 ? i + size : i; }
            return i < 0 ? 0 : i >= size ? size - 1 : i;
        }

        /// <summary>Copies src into this texture, scaled by nearest pixel.</summary>
        internal void CopyScaledFrom(Texture src)
        {
            if (src == null || m_Pixels.Length == 0) return;
            if (src.width == m_Width && src.height == m_Height && src.m_Pixels.Length == m_Pixels.Length)
            {
                Array.Copy(src.m_Pixels, m_Pixels, m_Pixels.Length);
                return;
            }
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                    m_Pixels[y * m_Width + x] = src.Sample((x + 0.5f) / m_Width, (y + 0.5f) / m_Height);
        }

        internal void Fill(Color32 c)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
        }
    }

    public partial class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;
        int m_MipCount = 1;
        public override int mipmapCount { get { return m_MipCount; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // Pixels are held as 8-bit RGBA whatever the format, so half and float formats lose
            // precision here, unlike Unity.
            format = textureFormat;
            m_MipCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            Allocate(width, height);
            // A new texture is filled grey-white, as in the engine, until the code writes its pixels.
            Fill(new Color32(205, 205, 205, 205));
        }

        static Texture2D s_White;
        public static Texture2D whiteTexture { get { if (s_White == null) { s_White = new Texture2D(4, 4); s_White.Fill(new Color32(255, 255, 255, 255)); } return s_White; } }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
        /// <summary>
        /// The mip level is ignored and the full-size pixels are returned here, while Unity returns
        /// that smaller level's pixels.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return result;
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, m_Pixels, (y + j) * m_Width + x, blockWidth);
        }

        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException(string.Format("Texture rectangle is out of bounds ({0},{1},{2},{3}) in {4}x{5}", x, y, w, h, m_Width, m_Height));
        }

        /// <summary>
        /// Apply does nothing here, since drawing reads the pixel array directly and writes show at
        /// once; in Unity, changes reach the GPU only after Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// Only isReadable changes here and pixel reads and writes still work, whereas Unity
        /// refuses them on a non-readable texture.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

        /// <summary>
        /// Old pixels are dropped and the new array starts at (0,0,0,0) here; Unity leaves the
        /// contents undefined after a resize.
        /// </summary>
        public bool Resize(int width, int height) { Allocate(width, height); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
        public bool Reinitialize(int width, int height) { return Resize(width, height); }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { return Resize(width, height, format, hasMipMap); }

        /// <summary>Copies pixels of the active render texture (the screen's blank frame without one) into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var src = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                int ty = destY + j;
                if (ty < 0 || ty >= m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int tx = destX + i;
                    if (tx < 0 || tx >= m_Width) continue;
                    Color32 c = new Color32(0, 0, 0, 255);
                    if (src != null)
                    {
                        int px = sx + i, py = sy + j;
                        if (px >= 0 && py >= 0 && px < src.width && py < src.height) c = src.pixelData[py * src.width + px];
                    }
                    m_Pixels[ty * m_Width + tx] = c;
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        /// <summary>Decodes PNG or JPG data into this texture, taking the image's size; false (and the texture left as is) when the data is no image.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null || image.Data == null) return false;
            Allocate(image.Width, image.Height);
            for (int row = 0; row < m_Height; row++)
            {
                int srcRow = (m_Height - 1 - row) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    int s = srcRow + x * 4;
                    m_Pixels[row * m_Width + x] = new Color32(image.Data[s], image.Data[s + 1], image.Data[s + 2], image.Data[s + 3]);
                }
            }
            if (markNonReadable) isReadable = false;
            return true;
        }

        byte[] TopDownRgba()
        {
            var data = new byte[m_Pixels.Length * 4];
            for (int row = 0; row < m_Height; row++)
                for (int x = 0; x < m_Width; x++)
                {
                    var c = m_Pixels[row * m_Width + x];
                    int d = ((m_Height - 1 - row) * m_Width + x) * 4;
                    data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
                }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        public byte[] EncodeToJPG(int quality)
        {
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, Mathf.Clamp(quality, 1, 100));
                return stream.ToArray();
            }
        }
    }

    public partial class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();
        static RenderTexture s_Active;

        public static RenderTexture active { get { return s_Active; } set { s_Active = value; } }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public int antiAliasing { get; set; } = 1;
        bool m_InPool;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.depth = depth;
            this.format = format;
            Allocate(width, height);
        }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }

        public override int width { get { return m_Width; } set { if (value != m_Width) Allocate(value, m_Height); } }
        public override int height { get { return m_Height; } set { if (value != m_Height) Allocate(m_Width, value); } }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            // Only size, depth and format are compared, so a reused texture keeps its old
            // antiAliasing, while Unity also matches the requested antiAliasing and read-write
            // mode.
            var rt = s_Pool.Find(t => t != null && t.m_InPool && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (rt != null) { rt.m_InPool = false; s_Pool.Remove(rt); return rt; }
            return new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || temp.m_InPool) return;
            temp.m_InPool = true;
            // Released textures stay pooled for good here, while Unity destroys temporaries left
            // unused for a few frames.
            s_Pool.Add(temp);
        }
    }
}
