// Stand-in for UnityEngine.Sprites (graphics): DataUtility giving a sprite's uv box and padding inside its texture.
namespace UnityEngine.Sprites
{
    public static partial class DataUtility
    {
        /// <summary>The sprite rect in texture uv: (xMin, yMin, xMax, yMax).</summary>
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return new Vector4(0, 0, 1, 1);
            float w = sprite.texture.width, h = sprite.texture.height;
            var r = sprite.textureRect;
            return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
        }
    }
}
