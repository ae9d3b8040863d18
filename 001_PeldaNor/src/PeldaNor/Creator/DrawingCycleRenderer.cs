/*
 * Makes one arrow button step the creator to the next or previous drawing, chosen by CycleType.
 * RefreshEnable runs on Awake and after every store event. It makes the Button interactable only
 * when the store allows that direction, and it plays a matching "Normal" or "Disabled" animator
 * trigger. A pointer click dispatches the navigation action only when the store still allows the
 * move.
 */
namespace PeldaNor.Creator {

    using Flux;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class DrawingCycleRenderer : FluxBaseMonoBehaviourRenderer, IPointerClickHandler {

        public enum Type {
            Next,
            Previous
        }

        public Type CycleType;

        public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

        public Animator Animator;

        private void Awake() {
            RefreshEnable();
        }

        public override void Refresh(IFluxEvent transition) {
            RefreshEnable();
        }

        /// <summary>
        /// This handler belongs to this component, not to the Button, so disabling the Button does
        /// not stop it; the guards in ProcessNext and ProcessPrevious block moves that the store
        /// does not allow.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            if (CycleType == Type.Next) {
                ProcessNext();
            } else {
                ProcessPrevious();
            }
        }

        private void ProcessNext() {

            if (!FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CanGoToNextDrawing) {
                return;
            }

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_GO_TO_NEXT_DRAWING, null));
        }

        private void ProcessPrevious() {

           if (!FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CanGoToPreviousDrawing) {
                return;
            }

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_GO_TO_PREV_DRAWING, null));
        }

        private void RefreshEnable() {

            // For example, a Next button on the last drawing gets false here, and a Previous
            // button ignores CanGoToNextDrawing.
            bool enable = (CycleType == Type.Next && FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CanGoToNextDrawing) ||
                (CycleType == Type.Previous && FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CanGoToPreviousDrawing);
            
            GetComponent<UnityEngine.UI.Button>().interactable = enable;
            GetComponent<UnityEngine.UI.Button>().enabled = enable;

            // Both triggers are cleared before one is set, so a trigger still queued from an
            // earlier refresh cannot fire after the new one.
            Animator.ResetTrigger("Normal");
            Animator.ResetTrigger("Disabled");
            Animator.SetTrigger(enable ? "Normal" : "Disabled");
        }

    }
}
