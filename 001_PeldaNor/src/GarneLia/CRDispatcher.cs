/*
 * Flux dispatcher singleton for the racing game; all its behaviour comes from the generic
 * FluxDispatcher base.
 */
using FluxUnity;
using UnityEngine;

namespace GarneLia
{
    public class CRDispatcher : FluxDispatcher<CRDispatcher>
    {
    }
}
