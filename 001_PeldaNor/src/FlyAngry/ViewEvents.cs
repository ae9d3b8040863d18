using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    // used to trigger the animations for opening and closing the menu
    public class MainMenuStateChange : IFluxEvent { }

    // event so something moves to where the unfold for the new bird is
    public class ShowMainMenuUnlock : IFluxEvent
    {
        public FlierType FlierType;
    }

    // Anything that wants to do something after a bird has been unlocked.
    // Like flip a panel or animate somehting
    public class BirdUnlockedEvent : IFluxEvent
    {
        /// <summary>
        /// Names the bird just unlocked, so each listener can react only for its own bird.
        /// </summary>
        public FlierType FlierType;
    }
}
