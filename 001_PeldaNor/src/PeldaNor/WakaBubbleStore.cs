/*
 * A Flux store that runs one timed bubble round. MKWakaBubbleStart resets the counters and starts
 * the clock. Each pop during play fills the star bar, and a full bar emits MKWakaBubbleStarEarned
 * and resets it. The round ends on MKWakkaBubbleClose or when Update sees MaxTime seconds have
 * passed. Every start raises both MAX_STAR_POWER and _BaseSpeed, so later rounds need more pops
 * and run faster.
 */
using System;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class MKWakaBubbleStarEarned : IFluxEvent
    {}

    public class MKWakaBubblePopped : IFluxEvent,IFluxAction
    {
        public BaseWakaBubble Bubble;
    }

    /// <summary>
    /// Runs this store's Unity callbacks before scripts at the default order.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class WakaBubbleStore : FluxBaseMonoBehaviourStore<WakaBubbleStore>
    {
        public int MaxStar = 3;
        public int MaxTime = 10;
        public float Step = 1;
        private float _BaseSpeed = -14;
        /// <summary>
        /// Static, so it is shared by all instances and keeps its value across rounds.
        /// </summary>
        private static int MAX_STAR_POWER = 20;
        private DateTime _GameStart;
        public override int FluxStoreID
        {
            get { return 14; }
        }

        public override IFluxDispatcher Dispatcher
        {
            get { return FluxDispatcher<MKDispatcher>.Instance; }
        }

        public int MaxStarPower
        {
            get { return MAX_STAR_POWER; }
        }
        public int UnlockedStarCount { get; private set; }
        public int CurStarPower { get; private set; }
        public float Speed { get; private set; }
        /// <summary>
        /// Measured from the last start. It has no meaning before the first round.
        /// </summary>
        public double TimeElapsed => (DateTime.Now - _GameStart).TotalSeconds;

        public WakaGameState GameState { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            GameState = WakaGameState.Closed;
            CurStarPower = 0;
        }

        public override void OnDispatch(IFluxAction action)
        {
            if (action is MKWakaBubbleStart)
            {
                UnlockedStarCount = CurStarPower = 0;
                // Example: the first round needs 25 pops with base speed 1. The second needs 30
                // with base 16.
                MAX_STAR_POWER += 5;
                _BaseSpeed += 15;
                GameState = WakaGameState.Playing;
                _GameStart = DateTime.Now;
                var evt = new MKWakaBubbleGameStartEvent();
                EmitChanges(evt);
            }
            else if (action is MKWakaBubblePopped)
            {
                // Pops that arrive outside a running round are ignored.
                if (GameState != WakaGameState.Playing)
                {
                    return;
                }
                
                CurStarPower += 1;
                // Observers get the pop itself first, then either a star event or a null event.
                EmitChanges((MKWakaBubblePopped)action);
                // The exact-equality test works because the counter goes up by one and resets to 0
                // when it reaches the maximum.
                if (CurStarPower == MaxStarPower)
                {
                    CurStarPower = 0;
                    EmitChanges(new MKWakaBubbleStarEarned());
                }
                else
                {
                    // Observers receive null here. The renderers' type checks ignore it.
                    EmitChanges(null);
                }
            }
            else if (action is MKWakkaBubbleClose)
            {
                EndGame();
            }
        }

        private void Update()
        {
            if (GameState == WakaGameState.Playing)
            {
                var diff = DateTime.Now - _GameStart;
                if (diff.TotalSeconds < MaxTime)
                {
                    // Speed grows linearly with time. Example: with Step 1 and base 1, 4.5 s gives
                    // 5.5.
                    Speed = (float) (diff.TotalSeconds / Step)  + _BaseSpeed;
                }
                else
                {
                    // EndGame sets the state to Closed, so it runs only once per timeout.
                    EndGame();
                }
            }
        }

        private void EndGame()
        {
            GameState = WakaGameState.Closed;
            EmitChanges(new MKWakaBubbleGameEndEvent());
        }
    }
}
