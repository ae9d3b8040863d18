/*
 * Holds an editable copy of a region of a source texture as a Color32 array, plus a texture built
 * from it, for the drawing activity's flood fill. The constructor copies the pixels, builds the
 * row offset table and can blacken dark lines or apply a local Bradley threshold. Edits go to
 * Pixels and are recorded as a dirty rectangle; GetTexture later uploads only that rectangle, or
 * the whole array, and clears the record. Methods that rewrite every pixel upload the array
 * themselves.
 */
using UnityEngine;
using System;

namespace StoryPlayer.DrawingActivity {

    public class DrawableTextureContainer {

        #region Static Info
        public static Color32 Black = new Color32(0, 0, 0, 255);
        public static Color32 White = new Color32(255, 255, 255, 255);

        /// <summary>
        /// Returns the first supported format in the order RGB24, RGBA32, ARGB32, BGRA32, and
        /// throws NotSupportedException when none is supported.
        /// </summary>
        public static TextureFormat GetSystemTextureFormat() {
            if (SystemInfo.SupportsTextureFormat(TextureFormat.RGB24)) {
                return TextureFormat.RGB24;
            }
            else if (SystemInfo.SupportsTextureFormat(TextureFormat.RGBA32)) {
                return TextureFormat.RGBA32;
            }
            else if (SystemInfo.SupportsTextureFormat(TextureFormat.ARGB32)) {
                return TextureFormat.ARGB32;
            }
            else if (SystemInfo.SupportsTextureFormat(TextureFormat.BGRA32)) {
                return TextureFormat.BGRA32;
            }
            else {
                throw new System.NotSupportedException("Unable to find a supported TextureFormat for current platform.");
            }
        }
        #endregion

        #region Props & Vars

        public const int COLORING_FAILSAFE_LIMIT = 256000;

        /// <summary>
        /// The floodfill Canvas
        /// </summary>
        public Color32[] Pixels;
        /// <summary>
        /// Row offsets into the pixel data array
        /// Use for flood fill operations
        /// Where mOffsetTable[y] + x = index to the pixel data
        /// </summary> 
        public int[] OffsetTable;

        readonly Texture2D m_Texture;

        public int Width { get; private set; }

        public int Height { get; private set; }

        bool m_IsDirty = false;

        /// <summary>
        /// Bounding box of edits not yet uploaded; a Width of 0 means no box has been set.
        /// </summary>
        TextureRegion m_DirtyArea;

        class TextureRegion {
            public readonly int X;
            public readonly int Y;
            public readonly int Width;
            public readonly int Height;

            /// <summary>
            /// Clips the box to the texture: x = -5 with width 20 on a 100 wide texture gives X 0
            /// and Width 15.
            /// </summary>
            public TextureRegion(int x, int y, int width, int height, int textureWidth,
                int textureHeight){
                X = Mathf.Max(x, 0);
                Y = Mathf.Max(y, 0);
                Width = Mathf.Min(x + width, textureWidth) - X;
                Height = Mathf.Min(y + height, textureHeight) - Y;
            }

            public TextureRegion() {
                X = 0;
                Y = 0;
                Width = 0;
                Height = 0;
            }

            public override string ToString() {
                return string.Format("Dirty area (x,y) = {0},{1} Width: {2}, Height: {3}",
                    X, Y, Width, Height);
            }
        }
        #endregion

        public void MarkAsDirty(){
            AddDirtyZone(0, 0, Width, Height);
        }

        public void MarkAsDirty(int x, int y, int w, int h){
            AddDirtyZone(x, y, w, h);
        }

        /// <summary>
        /// Each pixel becomes pure white or black by comparing the plain mean of r, g and b (0 to
        /// 1) with ratio; grey 128 gives 0.502, so a ratio of 0.5 makes it white.
        /// </summary>
        public void ConvertToPureBlackAndWhite(float ratio){
            for (int i = 0; i < Width; i++){
                for (int j = 0; j < Height; j++){
                    ConvertPixelToPureBlackAndWhite(i, j, ratio);
                }
            }
            m_Texture.SetPixels32(Pixels);
            m_Texture.Apply();
        }

        /// <summary>
        /// Unlike the pure conversion, only pixels darker than ratio change, to black, and lighter
        /// ones keep their colour; with the constructor's 0.25, grey 60 (0.235) turns black.
        /// </summary>
        public void NormalizeBlackLines(float ratio){
            for (int i = 0; i < Width; i++){
                for (int j = 0; j < Height; j++){
                    Color32 c = Pixels[i + OffsetTable[j]];
                    float gray = (c.r + c.g + c.b) / ((float)byte.MaxValue * 3);
                    if (gray < ratio)
                        Pixels[i + OffsetTable[j]] = Black;
                }
            }
            m_Texture.SetPixels32(Pixels);
            m_Texture.Apply();
        }

        void ConvertPixelToPureBlackAndWhite(int x, int y, float ratio){
            Color32 c = Pixels[x + OffsetTable[y]];
            float gray = (c.r + c.g + c.b) / ((float)byte.MaxValue * 3);
            Pixels[x + OffsetTable[y]] = gray > ratio ? White : Black;
        }
            
        public DrawableTextureContainer(Texture2D source, Rect sourceRect, 
            bool convertToPureBlackAndWhite = false, bool useBradleyThreshold = false) {
            Width = (int)sourceRect.width;
            Height = (int)sourceRect.height;

            m_DirtyArea = new TextureRegion();
            m_IsDirty = false;

            m_Texture = new Texture2D(Width, Height, GetSystemTextureFormat(), false);

            // GetPixels returns rows bottom to top, left to right, matching the y * Width layout
            // of OffsetTable.
            Color[] p = source.GetPixels((int)sourceRect.x, (int)sourceRect.y, 
                (int)sourceRect.width, (int)sourceRect.height);
            Color32[] p32 = new Color32[p.Length];
            for (int i = 0; i < p32.Length; i++) {
                p32[i] = (Color32)p[i];
            }
            m_Texture.SetPixels32(p32);
            m_Texture.Apply();
            // The buffer is the same array just uploaded, so texture and buffer start equal.
            Pixels = p32;

            // Built before the optional passes because NormalizeBlackLines indexes through it.
            OffsetTable = new int[Height];
            for (int i = 0; i < Height; i++){
                OffsetTable[i] = i * Width;
            }

            if (convertToPureBlackAndWhite) {                
                NormalizeBlackLines(0.25f);
            }

            // With both flags set, lines are blackened first and the threshold then runs on that
            // result.
            if (useBradleyThreshold) {
                PerformBradleyThreshold();
            }
        }

        /// <summary>
        /// Each pixel is compared with the mean grey of a window reaching 20 pixels each way (41 by
        /// 41 inside the image, clipped at edges) and turns black at or below 85% of that mean; a
        /// mean of 0.8 gives a cut of 0.68.
        /// </summary>
        void PerformBradleyThreshold() {
            int x2 = Width - 1;
            int y2 = Height - 1;

            // The sums are taken before the loop, so pixels rewritten below do not change the
            // means of later windows.
            IntegralImage intImg = new IntegralImage(this);

            for (int x = 0; x < Width; x++){
                int x1 = Mathf.Max(x - 20, 0);
                int x3 = Mathf.Min(x + 20, x2);

                for (int y = 0; y < Height; y++){
                    int y1 = Mathf.Max(y - 20, 0);
                    int y3 = Mathf.Min(y + 20, y2);

                    // Uses Unity's weighted grayscale, not the plain r, g, b mean of the other
                    // passes.
                    float pc = GetGrayFloat(x, y);
                    float gMean = intImg.GetRectangle(x1, y1, x3, y3);

                    Pixels[x + y * Width] = pc <= gMean * 0.85f ? Black : White;
                }
            }
            m_Texture.SetPixels32(Pixels);
            m_Texture.Apply();
        }

        public float GetGrayFloat(int x, int y){
            try
            {
                // An index outside the array throws and is caught below, so such reads count as
                // black (0).
                Color32 c32 = Pixels[x + y * Width];
                Color c = new Color(c32.r / 255f, c32.g / 255f, c32.b / 255f, 1f);
                return c.grayscale;
            }
            catch (Exception e)
            {
                Debug.Log("OutOfBounds while trying to GetGrayFloat at: " + x + "," + y + "\n" + e);
                return 0;
            }
        }

        /// <summary>
        /// Trigger for floodfill call
        /// </summary>
        /// <param name="x">X Position on texture to fill, starting point for the floodfill.</param>
        /// <param name="y">Y Position on texture to fill, starting point for the floodfill.</param>
        /// <param name="color">The color to fill.</param>
        public bool UsePaintBucketTool(int x, int y, Color32 color) {
            // FloodFillBorder returns false when the start lies outside the texture or on a black
            // line; on success it rewrites Pixels with a tolerance of 9 and marks the whole
            // texture dirty, so GetTexture uploads the change.
            bool paintResult = DrawingUtilities.FloodFillBorder(this, x, y, color, 9f);

            m_Texture.Apply(); // Apply all setpixel calls
            return paintResult;
        }

        public bool IsInImageBounds(int x, int y){
            return x > 0 && y > 0 && x <= Width && y <= Height;
        }

        public Color32 GetPixelColor(int x, int y){
            // No bounds check; a y outside 0 to Height-1 throws on the offset table.
            return Pixels[x + OffsetTable[y]];
        }

        /// <summary>
        /// Adds the dirty zone -
        /// while there's a dirty zone the buffer colors are copied to the texture on GetTexture
        /// </summary>
        void AddDirtyZone(int x, int y, int width, int height) {
            m_IsDirty = true;

            // The first zone is stored clipped; later zones grow the box to cover both. Example:
            // box (10,10,5,5) plus zone (30,2,4,4) gives (10,2,24,13).
            if (m_DirtyArea.Width == 0)  {
                m_DirtyArea = new TextureRegion(x, y, width, height, Width, Height);
            }
            else {
                int dirtyZoneX = Mathf.Min(x, m_DirtyArea.X);
                int dirtyZoneY = Mathf.Min(y, m_DirtyArea.Y);

                int x2 = Mathf.Max(x + width, m_DirtyArea.X + m_DirtyArea.Width);
                int y2 = Mathf.Max(y + height, m_DirtyArea.Y + m_DirtyArea.Height);

                m_DirtyArea = new TextureRegion(dirtyZoneX, dirtyZoneY,
                    x2 - dirtyZoneX, y2 - dirtyZoneY, Width, Height);
            }
        }

        /// <summary>
        /// Gets the colors in the dirty area as an array of color32 for updating the texture
        /// </summary>
        Color32[] GetDirtyAreaAsColorArray() {
            int w = m_DirtyArea.Width;
            int h = m_DirtyArea.Height;
            Color32[] dirtyPixels = new Color32[w * h];
            // Row i of the box starts at Pixels index (Y + i) * Width + X and is packed into a
            // tight w by h array, the layout the block overload of SetPixels32 takes.
            int p2d = m_DirtyArea.Y * Width;
            for (int i = 0; i < h; i++) {
                for (int j = 0; j < w; j++) {
                    dirtyPixels[(i * w) + j] = Pixels[p2d + m_DirtyArea.X + j + (i * Width)];
                }
            }
            return dirtyPixels;
        }

        /// <summary>
        /// Gets the texture from the container with any colors in the dirty area
        /// after the last time you asked for the texture.
        /// If there are no dirty areas then it gets the whole texture to make sure
        /// that you get the texture from the first touch. 
        /// </summary>
        public Texture2D GetTexture() {            
            // Nothing has been marked since the last upload, so the texture is current.
            if (m_IsDirty == false) {
                return m_Texture;
            }

            // Uploads just the box; a 24 by 13 box sends 312 colours rather than the whole image.
            if (m_DirtyArea.Width > 0) {
                m_Texture.SetPixels32(m_DirtyArea.X, m_DirtyArea.Y, m_DirtyArea.Width,
                    m_DirtyArea.Height, GetDirtyAreaAsColorArray());
                m_Texture.Apply();
                m_IsDirty = false;
                m_DirtyArea = new TextureRegion();
            }
            else {
                // Dirty without a positive-width box, such as a zone lying wholly outside the
                // texture, falls back to uploading the whole buffer.
                m_IsDirty = false;
                m_Texture.SetPixels32(Pixels);
                m_Texture.Apply();
            }

            return m_Texture;
        }
    }
}
