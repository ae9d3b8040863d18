/*
 * Serializable element size: a negative dimension means fit the content, and zero or more is an
 * absolute value. Both dimensions default to -1, so a new size, including the shared FitContent
 * instance, fits its content on both axes. CopyFrom copies the two numbers into a new object so
 * the copy can be changed on its own.
 */
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [System.Serializable]
    public class StoryElementSize
    {
        [HideInInspector]
        public static StoryElementSize FitContent = new StoryElementSize();

        public int Width = -1;
        public int Height = -1;

        public StoryElementSizeType WidthType {
            get {
                if (Width >= 0)
                    return StoryElementSizeType.Absolute;
                return StoryElementSizeType.FitContent;
            }
        }

        public StoryElementSizeType HeightType
        {
            get
            {
                if (Height >= 0)
                    return StoryElementSizeType.Absolute;
                return StoryElementSizeType.FitContent;
            }
        }

        public static StoryElementSize CopyFrom(StoryElementSize OtherSize)
        {
            return new StoryElementSize
            {
                Width = OtherSize.Width,
                Height = OtherSize.Height
            };
        }
    }
}
