/*
 * A Flux event and action naming the bubble that exploded, dispatched from a bomb bubble's special
 * action.
 */
using FluxUnity;

namespace PeldaNor
{
    public class BombExplodedEvent : IFluxEvent, IFluxAction
    {
        public IBubblezorItem Exploder { get; set; }
    }
}
