/*
 * Reports the state of loading one resource: whether it finished and succeeded, its URL, and the
 * resource itself.
 */
using PeldaNor.StoryPlayer;
namespace StoryPlayer
{
	public interface StoryResourceLoadOperation
	{
		bool Success { get; }
		bool Finished { get; }
		string URL { get; }
		StoryResource Resource { get; }
	}
}
