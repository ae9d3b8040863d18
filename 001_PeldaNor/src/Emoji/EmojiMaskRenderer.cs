/*
 * Keeps the mask for the store's selected emoji spawned under the spawn point and wired to the
 * face tracker. On every store event it swaps the mask if the selection changed. Tracking is on
 * only in MainView and is forced off when the QR view opens, and the mask is muted outside
 * MainView.
 */
using FluxUnity;
using PeldaNor;
using UnityEngine;

namespace Emoji {
    public class EmojiMaskRenderer : FluxBaseRenderer {
        [SerializeField]
        private VisageTrackerInitializer _TrackerInitializer;
        [SerializeField]
        private Transform _SpawnPoint;

        private EmojiStore _Store;
        private bool _Unregistered;

        private EmojiScriptable _ActiveEmoji;
        private EmojiBaseMask _ActiveMask;

        private void Start() {
            _Store = FluxBaseMonoBehaviourStore<EmojiStore>.Instance;
            _Store.RegisterObserver(this);

            // The first mask is built, and the tracker reset with its bindings, before tracking is
            // switched on.
            UpdateEmoji(_Store.SelectedEmoji);
            _TrackerInitializer.CurrentTracker.IsTracking = true;
        }

        public override void Refresh(IFluxEvent refreshEvent) {
            UpdateEmoji(_Store.SelectedEmoji);

            // OpeningQREvent turns tracking off even if the state is still MainView; any other
            // event ties tracking to State being MainView.
            if (refreshEvent is OpeningQREvent) {
                _TrackerInitializer.CurrentTracker.IsTracking = false;
            } else {
                _TrackerInitializer.CurrentTracker.IsTracking = _Store.State == EmojiMenuState.MainView;
            }

            if (_ActiveMask != null) {
                _ActiveMask.SetMute(_Store.State != EmojiMenuState.MainView);
            }
        }

        private void UpdateEmoji(EmojiScriptable newEmoji) {
            // A null or unchanged selection keeps the current mask, so events that don't change
            // the selection don't rebuild it.
            if(newEmoji == null || newEmoji == _ActiveEmoji) {
                return;
            }
            if(_ActiveMask != null) {
                // Unity's Destroy takes effect at the end of the frame; the new mask is spawned
                // meanwhile.
                Destroy(_ActiveMask.gameObject);
            }

            _ActiveEmoji = newEmoji;
            _ActiveMask = Instantiate(newEmoji.Prefab, _SpawnPoint).GetComponent<EmojiBaseMask>();
            // The tracker is reset with the new mask's bindings and all of its skinned mesh
            // renderers, so it drives the new face.
            _TrackerInitializer.CurrentTracker.ResetTracker(_ActiveMask.Bindings, _ActiveMask.GetComponentsInChildren<SkinnedMeshRenderer>());
        }

        private void OnDestroy() {
            if (!_Unregistered) {
                _Unregistered = true;

                if (_Store != null) {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}
