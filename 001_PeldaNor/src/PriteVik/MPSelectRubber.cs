/*
 * Flux action and event without fields; only its type is read.
 */
using FluxUnity;
using UnityEngine;

namespace PriteVik
{
    public class MPSelectRubber : IFluxAction, IFluxEvent
    {
    }
}
