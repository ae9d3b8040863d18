/*
 * Implemented by objects that get a call when they are recycled.
 */
namespace StoryPlayer
{
	public interface IOnRecycleHandler {

		void OnRecycled();
	}
}
