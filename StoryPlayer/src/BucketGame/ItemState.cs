/*
 * Holds two flags for an item: whether it is bad and whether it is shielded.
 */
namespace StoryPlayer.BucketGame
{
	public struct ItemState
	{
		public bool IsBad;
		public bool IsShielded;
	}
}
