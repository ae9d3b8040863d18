/*
 * Shows the template sprite of each newly loaded drawing, then hides it after 1.5 seconds by
 * setting the Animator's Hidden flag. It observes ADStore from Start until OnDestroy. It keeps a
 * single hide coroutine, so each new load restarts the timer.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace DorraFen {
    [DefaultExecutionOrder(-1)]
    public class ADTemplateRenderer : FluxBaseRenderer {
        #region Serialized Fields
        [SerializeField] private Animator _Animator;
        [SerializeField] private Image _Template;
        #endregion // Serialized Fields

        #region Constants
        private static readonly int s_Hidden = Animator.StringToHash("Hidden");
        #endregion // Constants
        
        #region Private Fields
        private bool _Unregistered;
        private bool _Running;
        private Coroutine _ShowCoroutine;
        private ADStore _Store;
        #endregion // Private Fields

        #region FluxRenderer
        void Start() {
            _Store = ADStore.Instance;
            _Store.RegisterObserver(this);
        }

        void OnDestroy() {
            // The flag makes unregistering happen at most once. The existence check skips the
            // store if it is already gone.
            if (_Unregistered == false) {
                if (ADStore.InstanceExists) {
                    ADStore.Instance.UnregisterObserver(this);
                }
                
                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition) {
            if (transition is ADDrawingLoaded loaded) {
                Sprite template = loaded.Template;
                _Template.sprite = template;
                _Animator.SetBool(s_Hidden, false);
                // A pending hide from an earlier load is stopped first. Otherwise it could hide
                // the new template early: loads at t=0 and t=1 would hide at t=1.5 instead of
                // t=2.5.
                if (_Running) {
                    StopCoroutine(_ShowCoroutine);
                    _Running = false;
                }

                _ShowCoroutine = StartCoroutine(Hide(1.5f));
            }
        }
        #endregion // FluxRenderer

        #region Coroutine
        IEnumerator Hide(float seconds) {
            _Running = true;
            yield return new WaitForSeconds(seconds);
            _Animator.SetBool(s_Hidden, true);
            _Running = false;
        }
        #endregion // Coroutine
    }
}
