/*
 * Read-only status of one story resource load: its URL, whether it finished and whether it
 * succeeded.
 */
namespace PeldaNor.StoryPlayer
{
	public interface StoryResourceLoadOperation
	{
		bool Success { get; }
		bool Finished { get; }
		string URL { get; }
	}
}
