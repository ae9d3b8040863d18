/*
 * Flux event and action carrying a toucher bubble item and a 3D position.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{

    public class BubbleAddRootEvent : IFluxEvent, IFluxAction
    {
        public IBubblezorItem Toucher { get; set; }

        public Vector3 Position { get; set; }
    }
}
