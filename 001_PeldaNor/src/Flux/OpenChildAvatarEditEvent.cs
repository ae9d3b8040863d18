/*
 * Event carrying a ProcessState that reports Loading, Success or Failed while avatars load for the
 * catalog avatar editor.
 */
namespace Flux
{
	public class OpenChildAvatarEditEvent:IFluxEvent
	{
		public ProcessState State;
		public OpenChildAvatarEditEvent(){}
	}
}
