/*
 * Marks a flux event that carries no data and signals by its type alone.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class BubblezorStarReplenished : IFluxEvent
    {
    }
}
