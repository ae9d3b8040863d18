/*
 * Flux event and action carrying two bubble items, a toucher and a touched item.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{

    public class BubbleAddEvent : IFluxEvent, IFluxAction
    {
        public IBubblezorItem Toucher { get; set; }

        public IBubblezorItem Touched { get; set; }
    }
}
