/*
 * Shows the profession selection root only while the store's screen state is SelectionView. The
 * check runs once in Start and then on each menu-state-changed event; other store refreshes are
 * ignored.
 */
using UnityEngine;
using FluxUnity;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikProfessionSelectionRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        private RalvovikStore _Store;
        private bool _Uregistered;
        // Start is called before the first frame update
        void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<RalvovikStore>.Instance;

            // Register it
            _Store.RegisterObserver(this);

            // This initial check covers a state that was already set before this observer
            // registered.
            Root.SetActive(FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.ScreenState == RalvovikMenuState.SelectionView);
        }

        void OnDestroy()
        {
            // Unregisters only while the store still exists; if the store is gone, the call is
            // skipped.
            if (!_Uregistered && FluxBaseMonoBehaviourStore<RalvovikStore>.InstanceExists)
            {
                FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.UnregisterObserver(this);
                _Uregistered = false;
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Other event types leave Root as it is.
            if (refreshEvent is RalvovikMenuStateChangedEvt)
            {
                bool state = FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.ScreenState == RalvovikMenuState.SelectionView;
                Root.SetActive(state);
            }
        }
    }
}
