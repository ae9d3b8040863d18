/*
 * Exposes the image resources produced by a page pre-processor.
 */
using System.Collections.Generic;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public interface IStoryPagePreProcessor
	{
		IEnumerable<StoryImageResource> PreProcessedImageResources { get; }
	}
}
