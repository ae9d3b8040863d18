/*
 * How an image fills its area: tiled, or fitted on both axes.
 */
namespace StoryPlayer
{
	public enum StoryImageFitMode
	{
		Tile,
		FitXY,
	}
}
