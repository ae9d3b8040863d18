/*
 * Empty event type that the user store emits when a country-change action is dispatched.
 */
namespace Flux
{
	public class UserCountryChangeEvent:IFluxEvent
	{
		public UserCountryChangeEvent(){}

	}
}
