/*
 * Reports an image resource's size as its main sprite's texture rectangle, truncated to whole
 * pixels, e.g. a width of 120.6 becomes 120.
 */
using UnityEngine.Assertions;

namespace PeldaNor.StoryPlayer {
	public static class StorySizeUtils {

		public static StoryElementSize GetSize(this StoryImageResource imageResource) {
			return new StoryElementSize {
				Width = (int)imageResource.MainSprite.textureRect.width,
				Height = (int)imageResource.MainSprite.textureRect.height
			};
		}
	}
}
