/*
 * Empty event type that the user store emits after it handles a set-active-child action.
 */
namespace Flux
{
	public class ActiveChildChanged:IFluxEvent
	{
		public ActiveChildChanged(){}
	}
}
