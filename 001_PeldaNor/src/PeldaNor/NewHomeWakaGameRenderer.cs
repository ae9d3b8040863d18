/*
 * Runs the bubble mini-game when app navigation enters the WakaGame state and tears it down when
 * the game ends. It observes AppNavigationStore for its whole life, but observes WakaBubbleStore
 * only from game start until game end. Both the start and the end are announced through the
 * UnityEvents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Flux;
using PeldaNor.Flux;

namespace PeldaNor
{
    public class NewHomeWakaGameRenderer : MonoBehaviour, IFluxStoreObserver
    {
        public UnityEvent OnGameStartedEvent;
        public UnityEvent OnGameEndedEvent;
        public UnityEvent OnStarEarnedEvent;

        #region UnityCallbacks

        void Start()
        {
            AppNavigationStore.Instance.RegisterObserver(this);
        }

        void OnDestroy()
        {
            AppNavigationStore.Instance.UnregisterObserver(this);
            // The instance is checked first because this object is registered with WakaBubbleStore
            // only while a game is running.
            if (WakaBubbleStore.InstanceExists)
            {
                WakaBubbleStore.Instance.UnregisterObserver(this);
            }
        }
        
        #endregion

        #region IFluxStoreObserver

        /// <summary>
        /// Star events are checked separately from the if/else chain, so they trigger
        /// OnStarEarnedEvent regardless of the other branches.
        /// </summary>
        public void Refresh(IFluxEvent ev)
        {
            if (ev is AppNavigationStateChanged)
            {
                var action = (AppNavigationStateChanged)ev;
                if (action.CurrentState == AppNavigationStore.AppNavigationState.WakaGame)
                {
                    StartCoroutine(StartGame());
                }
            }
            else if (ev is WakaGameEndEvent)
            {
                OnGameEnded();
            }

            if (ev is WakaStarEarned)
                OnStarEarnedEvent.Invoke();
        }

        #endregion

        /// <summary>
        /// Every BaseWakaBubble left in the scene is destroyed before the catalog is reopened, and
        /// then this object stops listening to the bubble store.
        /// </summary>
        private void OnGameEnded()
        {
            var bubbles = GameObject.FindObjectsOfType<BaseWakaBubble>();
            bubbles.ForEach(bubble =>
            {
                bubble.Destroy();
            });

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));

            WakaBubbleStore.Instance.UnregisterObserver(this);

            OnGameEndedEvent.Invoke();
        }

        /// <summary>
        /// The coroutine waits until WakaLoader exists, shows it, and dispatches the start action.
        /// After one frame it fires the started event and registers with WakaBubbleStore, which is
        /// when end and star events can begin to reach Refresh.
        /// </summary>
        private IEnumerator StartGame()
        {
            var res = this.StartCoroutine<WakaLoader>(WakaLoader.WaitForInstance());
            yield return res.coroutine;

            WakaLoader.Instance.Show(() => { });

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.WAKABUBBLE_START));

            yield return null;

            OnGameStartedEvent.Invoke();
            WakaBubbleStore.Instance.RegisterObserver(this);
        }
    }
}
