using UnityEngine;
using FluxUnity;
using UnityEngine.UI;
using MKExternal;

namespace DorraFen {
    public class ADTopLayerRenderer : FluxBaseRenderer {
        [SerializeField]
        private Button _ResetBtn;
        [SerializeField]
        private Button _CloseBtn;
        [SerializeField]
        private AudioSource _TapAudioSource;

        private bool _Unregistered;
        private ADStore _Store;

        /// <summary>
        /// The buttons are forced visible and wired up here. The listeners are never removed.
        /// </summary>
        private void Start() {
            _Store = FluxBaseMonoBehaviourStore<ADStore>.Instance;
            _Store.RegisterObserver(this);

            _ResetBtn.gameObject.SetActive(true);
            _CloseBtn.gameObject.SetActive(true);

            _CloseBtn.onClick.AddListener(OnCloseClicked);
            _ResetBtn.onClick.AddListener(OnResetClicked);
        }

        private void OnDestroy() {
            // OnDestroy is a Unity life-cycle method that gets called when the Game Object, this script is attached
            //  to has been destroyed.
            if (!_Unregistered) {
                // Since Store instances are scene specific we need to ensure we only ever unregister if the store
                //  still exists, or we can cause several Unity bugs and crashes in both Editor and Device builds.
                if (FluxBaseMonoBehaviourStore<ADStore>.InstanceExists) {
                    FluxBaseMonoBehaviourStore<ADStore>.Instance.UnregisterObserver(this);
                }

                // The _Unregistered flag is also needed to ensure we don't cause several Unity bugs as a result of the
                //  Flux Store dispose procedure and then reset, as that will cause OnDestroy to be called in the same frame.
                //  Preventing the instance is null exceptions that are otherwise caused by calling unregister in
                //   Store.Reset.
                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition) {
            
        }

        private void OnResetClicked() {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADReset());
        }

        /// <summary>
        /// The reset is dispatched before the store is disposed, so observers still receive it. The
        /// external app is closed last.
        /// </summary>
        private void OnCloseClicked() {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<ADDispatcher>.Instance.Dispatch(new ADReset());
            _Store.Dispose();
            MKExternalInterface.Instance.CloseExternalApp();
        }

       
    }
}
