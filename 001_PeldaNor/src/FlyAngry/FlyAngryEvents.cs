/*
 * Declares the change events the game store emits to its listeners. Most are empty markers whose
 * type alone says what happened. A few carry data: the toy bonus gained, whether the toy bonus is
 * available, which onboarding to start, the flier to unlock or the one freed, and whether the
 * round ended in a landing. Each has a parameterless constructor and public fields that the store
 * fills through object initializers.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
	public class SlingshotFiredEvent : IFluxEvent {
		public SlingshotFiredEvent(){}
	}

    public class LoadMapEvent : IFluxEvent
    {
        public LoadMapEvent() { }
    }

	public class FocusCrashedEvent : IFluxEvent {
		public FocusCrashedEvent(){}
	}
	public class LoadCheckPointEvent : IFluxEvent
	{
		public LoadCheckPointEvent() { }
	}

	public class TeamSelectionInitEvent : IFluxEvent
	{
		public TeamSelectionInitEvent(){}
	}

	public class TeamSelectionUpdateEvent : IFluxEvent{
		public TeamSelectionUpdateEvent(){}
	}

    public class InitSlingshotEvent : IFluxEvent
    {
        public InitSlingshotEvent() { }
    }

    public class ReloadSlingshotEvent : IFluxEvent
    {
        public ReloadSlingshotEvent(){}
    }
		
    public class CollectablesUpdated : IFluxEvent
    {
        public CollectablesUpdated() { }
    }

    public class CheckpointActivatedEvent : IFluxEvent
    {
        public CheckpointActivatedEvent() { }
    }

	public class BoostUpUsedEvent : IFluxEvent
	{
		public BoostUpUsedEvent() { }
	}

    public class ToyUsedEvent : IFluxEvent
    {
        /// <summary>
        /// True when a toy is detected during team selection after the campaign's bonus reset time
        /// has passed, otherwise false.
        /// </summary>
        public bool IsEnabled;
        public ToyUsedEvent() { }
    }

	public class ToyBonusGainedEvent : IFluxEvent
	{
		public ToyBonusType ToyBonusType;
		public ToyBonusGainedEvent() { }
	}

	public class PowerUsedEvent : IFluxEvent
	{
		public PowerUsedEvent() { }
	}

	public class PowerActivatedEvent : IFluxEvent
	{
		public PowerActivatedEvent() { }
	}

	public class PowerDeactivatedEvent : IFluxEvent
	{
		public PowerDeactivatedEvent() { }
	}

	public class KickedPigEvent : IFluxEvent
	{
		public KickedPigEvent() { }
	}

	public class StartGameOnboarding : IFluxEvent
	{
		/// <summary>
		/// The onboarding kind, copied from the ActivateGameOnboarding action.
		/// </summary>
		public OnboardingType OType;
		public StartGameOnboarding() { }
	}
	
	public class ShowPowerOnboardingEvent : IFluxEvent
	{
		public ShowPowerOnboardingEvent() { }
	}

	public class UnlockFlierEvent : IFluxEvent{
		public FlierType FlierType;
		public UnlockFlierEvent(){ }
	}

	public class BirdFreedEvent : IFluxEvent {
		/// <summary>
		/// The bird that was freed; the store has already revived a matching dead team entry, if
		/// one existed, before emitting this.
		/// </summary>
		public BaseFlier Flier;
		public BirdFreedEvent(){ }
	}

    public class ShowResultEvent : IFluxEvent
    {
        /// <summary>
        /// True when the flight ended in a landing, false when the team ran out of lives.
        /// </summary>
        public bool Landed;
        public List<Vector3> PointList;
        public ShowResultEvent() { }
    }
}
