/*
 * Flux action and event that carries one picked Color value.
 */
using FluxUnity;
using UnityEngine;

namespace PriteVik
{
    public class MPColorPicked : IFluxAction, IFluxEvent
    {
        public Color Color;
    }
}
