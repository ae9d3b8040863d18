/*
 * Flux events for panning: one marks that a pan ended, the other carries a segment end index and a
 * new x position.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class BubblePanEndEvent : IFluxEvent
    {
    }

    public class BubblePanEvent : IFluxEvent, IFluxAction
    {
        public int SegmentEnd { get; set; }
        public float NewX { get; set; }
    }
}
