/*
 * Empty event type that the user store emits for a REASON_REGISTER_OPEN action.
 */
namespace Flux
{
	public class RTROpenEvent:IFluxEvent
	{
		public RTROpenEvent(){}
	}
}
