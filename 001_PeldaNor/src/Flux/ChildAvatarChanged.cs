/*
 * Empty event type that the user store emits when a child avatar change action is dispatched.
 */
namespace Flux
{
	public class ChildAvatarChanged:IFluxEvent
	{
		public ChildAvatarChanged(){}
	}
}
