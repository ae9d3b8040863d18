/*
 * Data-free bubble game events that observers tell apart by type alone.
 */
using FluxUnity;

namespace PeldaNor
{
    public class MKWakaBubbleGameStartEvent : IFluxEvent
    {

    }

   public class MKWakaBubbleGameEndEvent : IFluxEvent
    {

    }

   public class WakaGameCloseEvent:IFluxEvent
   {
       
   }

    public class WakaGameStarAdded : IFluxEvent
    {
    }
}
