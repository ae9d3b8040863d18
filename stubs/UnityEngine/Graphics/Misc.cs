// Stand-in for UnityEngine (graphics): Font, GL and Graphics drawing into the active render texture's pixels.
using System;

namespace UnityEngine
{
    public sealed partial class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public bool dynamic { get { return true; } }
        public int fontSize { get; set; }
        public bool HasCharacter(char c) { return true; }
    }

    public static partial class GL
    {
        /// <summary>Clears the active render texture's pixels to the colour (depth is not kept).</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { Clear(clearDepth, clearColor, backgroundColor, 1f); }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
        }

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        /// <summary>
        /// Matrix calls do nothing here, whereas in Unity they change the matrices that later
        /// drawing uses.
        /// </summary>
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Flush() { }
    }

    public static partial class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

        /// <summary>Copies the source's pixels (scaled) into the destination; shaders are not run, so a material only tints by its colour when it has one set.</summary>
        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest, mat, -1); }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (dest == null) return;
            if (source == null && mat != null) source = mat.mainTexture;
            if (source != null) dest.CopyScaledFrom(source);
            RenderTexture.active = dest;
        }
        /// <summary>
        /// Scale and offset are ignored here, while Unity applies them to the source's texture
        /// coordinates.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { Blit(source, dest); }
        public static void Blit(Texture source, Material mat) { Blit(source, RenderTexture.active, mat); }

        public static void DrawTexture(Rect screenRect, Texture texture) { DrawTexture(screenRect, texture, null); }

        /// <summary>Stamps the texture into the active render texture at the pixel rect, blending by alpha and tinted by the material's colour.</summary>
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
            var target = RenderTexture.active;
            if (target == null || texture == null) return;
            Color tint = mat != null && mat.HasProperty("_Color") ? mat.color : Color.white;
            int x0 = Mathf.FloorToInt(screenRect.xMin), x1 = Mathf.CeilToInt(screenRect.xMax);
            int y0 = Mathf.FloorToInt(screenRect.yMin), y1 = Mathf.CeilToInt(screenRect.yMax);
            var dst = target.pixelData;
            for (int y = Math.Max(0, y0); y < Math.Min(target.height, y1); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(target.width, x1); x++)
                {
                    float u = (x + 0.5f - screenRect.xMin) / screenRect.width, v = (y + 0.5f - screenRect.yMin) / screenRect.height;
                    Color src = texture.Sample(u, v);
                    src = new Color(src.r * tint.r, src.g * tint.g, src.b * tint.b, src.a * tint.a);
                    if (src.a <= 0f) continue;
                    Color d = dst[y * target.width + x];
                    dst[y * target.width + x] = new Color(
                        src.r * src.a + d.r * (1 - src.a), src.g * src.a + d.g * (1 - src.a), src.b * src.a + d.b * (1 - src.a), src.a + d.a * (1 - src.a));
                }
        }

        /// <summary>
        /// The source rect and the four borders are ignored here, so the whole texture is stretched
        /// over the rect, while Unity draws only that part of the texture and keeps the borders
        /// unstretched.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat)
        {
            DrawTexture(screenRect, texture, mat);
        }
    }
}
