/*
 * Flux event and action carrying two integer counts, PopNum and DisconnectNum.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{

    public class BubbleAddResultEvent : IFluxEvent, IFluxAction
    {
        public int PopNum { get; set; }
        public int DisconnectNum { get; set; }
    }
}
