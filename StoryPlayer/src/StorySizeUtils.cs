/*
 * Reports an image resource's size as the pixel rect of its main sprite, with the float width and
 * height truncated to int, e.g. 100.7 becomes 100.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    public static class StorySizeUtils
    {
        public static StoryElementSize GetSize(this StoryImageResource imageResource)
        {
            var sprite = imageResource.MainSprite;

            return new StoryElementSize()
            {
                Width = (int)sprite.rect.width,
                Height = (int)sprite.rect.height
            };
        }
    }
}
