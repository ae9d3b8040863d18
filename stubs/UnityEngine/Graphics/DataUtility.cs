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

        /// <summary>The uv box inside the sprite's border (left, bottom, right, top).</summary>
        public static Vector4 GetInnerUV(Sprite sprite)
        {
            var outer = GetOuterUV(sprite);
            if (sprite == null || sprite.texture == null) return outer;
            float w = sprite.texture.width, h = sprite.texture.height;
            var b = sprite.border;
            return new Vector4(outer.x + b.x / w, outer.y + b.y / h, outer.z - b.z / w, outer.w - b.w / h);
        }

        public static Vector4 GetPadding(Sprite sprite) { return Vector4.zero; }

        public static Vector2 GetMinSize(Sprite sprite)
        {
            if (sprite == null) return Vector2.zero;
            return new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w);
        }
    }
}
