/*
 * Action classes for the gameplay flow, from map and slingshot setup through crashes, power use
 * and scene changes. Most carry no data and act as plain signals; the others carry a position,
 * flier, type, flag or amount. BigRedBird dispatches PowerActivated, then PowerDecrease each
 * frame, then PowerDeactivated around its power.
 */
using System;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class MapInitialized : IFluxAction
    {
        public Vector3 Position;
    }

    public class TeamselectorInitialized : IFluxAction { }

    public class TeamSelected : IFluxAction { }

    public class OpenUnlockControl : IFluxAction
    {
        public FlierType FlierType;
    }

    public class ToyReleased : IFluxAction { }

    public class SlingshotInitialized : IFluxAction { }

    public class SlingshotFired : IFluxAction
    {
        public BaseFlier Flier;
    }

    public class FlierCrashed : IFluxAction { }

    public class ProcessCrash : IFluxAction { }

    public class NewGame : IFluxAction { }

    public class MapLoaded : IFluxAction { }

    public class EggCollected : IFluxAction
    {
        public int EggPower;
    }

    public class PowerUsed : IFluxAction { }

    public class PowerActivated : IFluxAction { }

    public class PowerDeactivated : IFluxAction { }

    /// <summary>
    /// Amount is one frame's share of the drain: BigRedBird sends its per-second rate times
    /// Time.deltaTime, for example 10 * 0.02 = 0.2.
    /// </summary>
    public class PowerDecrease : IFluxAction
    {
        public float Amount;
    }

    public class PowerOnBoardingClosed : IFluxAction { }

    public class KickedPig : IFluxAction { }

    public class ActivateCheckPoint : IFluxAction { public Vector3 Position; }

    public class FreeFlier : IFluxAction
    {
        public BaseFlier Flier;
    }

    public class ActivateGameOnboarding : IFluxAction
    {
        public OnboardingType Type;
    }

    public class OpenFlierUnlock : IFluxAction
    {
        public FlierType FlierType;
    }
    public class CloseFlierUnlock : IFluxAction
    {
        public FlierType FlierType;
    }

    public class ReplayGame : IFluxAction { public bool Landed; }


    public class TransitionSceneLoaded : IFluxAction { }

    public class OpenMainMenu : IFluxAction { }

    public class OpenGame : IFluxAction { }

    public class OpenQR : IFluxAction { }

    public class OpenEndGame : IFluxAction { }
}
