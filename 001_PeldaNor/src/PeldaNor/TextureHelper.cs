using UnityEngine;

namespace PeldaNor
{
    public static class TextureHelper
    {
        /// <summary>
        /// The centred part of the texture that has the rect's aspect, as a uvRect, so the picture
        /// fills the rect without stretching: a 400x200 texture in a square rect gives (0.25, 0,
        /// 0.5, 1). An empty rect or texture shows the whole texture.
        /// </summary>
        public static Rect CalcUVRect(Rect rect, Texture texture)
        {
            if (rect.width <= 0 || rect.height <= 0 || texture.width <= 0 || texture.height <= 0)
            {
                return new Rect(0, 0, 1, 1);
            }

            float rectAspect = rect.width / rect.height;
            float textureAspect = (float)texture.width / texture.height;
            if (textureAspect > rectAspect)
            {
                float width = rectAspect / textureAspect;
                return new Rect((1 - width) / 2, 0, width, 1);
            }

            float height = textureAspect / rectAspect;
            return new Rect(0, (1 - height) / 2, 1, height);
        }
    }
}
