/*
 * Flux events marking the start and end of a bubble game; the end event carries the number of
 * stars gained.
 */
using UnityEngine;
using FluxUnity;

namespace PeldaNor
{
    public class BubbleGameStartEvent : IFluxEvent
    {
    }

    public class BubbleGameEndEvent : IFluxEvent
    {
        public int StarsGained { get; set; }
    }
}
