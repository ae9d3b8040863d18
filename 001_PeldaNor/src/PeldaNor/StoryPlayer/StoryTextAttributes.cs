/*
 * Font, color and size settings for text, where -1 or an invalid value means unset; DefaultedTo
 * fills the unset ones from another set.
 */
using System;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [Serializable]
    public class StoryTextAttributes
    {
        public static StoryTextAttributes DefaultAttributes
        {
            get
            {
                // Builds a new instance on every read, so callers may change it without affecting
                // others.
                return new StoryTextAttributes
                {
                    Font = StoryFontResource.Londrina,
                    MaxSize = 200,
                    MinSize = 20,
                    FontSize = 120,
                    Color = StoryColor.White
                };
            }
        }

        public StoryFontResource Font;
        public StoryColor Color;

        public int MaxSize = -1;
        public int MinSize = -1;
        public int FontSize = -1;

        public StoryTextAttributes DefaultedTo(StoryTextAttributes OtherTextAttributes)
        {
            // Each field keeps its own value when set. Example: FontSize -1 and MinSize 30 over
            // DefaultAttributes give FontSize 120, MinSize 30 and MaxSize 200.
            return new StoryTextAttributes
            {
                Font = Font.IsValid ? Font : OtherTextAttributes.Font,
                Color = Color.IsValid ? Color : OtherTextAttributes.Color,
                MaxSize = MaxSize > 0 ? MaxSize : OtherTextAttributes.MaxSize,
                MinSize = MinSize > 0 ? MinSize : OtherTextAttributes.MinSize,
                FontSize = FontSize > 0 ? FontSize : OtherTextAttributes.FontSize
            };
        }
    }
}
