/*
 * Empty event type with no data; only its type tells it apart from other IFluxEvent values.
 */
using Flux;

namespace PeldaNor.Creator
{
    public class CreatorStateChangelEvent : IFluxEvent
    {
    }
}
