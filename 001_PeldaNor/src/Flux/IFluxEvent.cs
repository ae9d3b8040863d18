namespace Flux
{
	/// <summary>
	/// Marker for what a store emits. It is a FluxUnity event too, so one event serves both
	/// generations of stores and observers.
	/// </summary>
	public interface IFluxEvent : FluxUnity.IFluxEvent
	{
	}
}
