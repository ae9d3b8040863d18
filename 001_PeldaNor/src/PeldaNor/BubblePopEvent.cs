/*
 * A Flux event and action that carries a count of popped bubbles.
 */
using FluxUnity;

namespace PeldaNor
{
    public class BubblePopEvent : IFluxEvent, IFluxAction
    {
        public int Count { get; set; }
    }
}
