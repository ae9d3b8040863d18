/*
 * Shows, locks or hides a 3D view button based on creator store events. On click it switches the
 * camera and both pages into 3D view and dispatches CREATOR_OPEN_MODEL. The button is shown only
 * when the current drawing has a valid model and the store can move to a next or previous drawing,
 * and its Locked bool follows the drawing's lock state for the current child. When the button is
 * shown and unlocked and the onboarding store says no 3D model has been opened yet, a coroutine
 * waits and then points an onboarding clicker at the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using Flux;

namespace PeldaNor
{
    public class Mode3DButtonRenderer : FluxBaseMonoBehaviourRenderer, IPointerClickHandler
    {
        public Animator MainAnimator;
        public Animator CamAnimator;
        public Animator PageAAnimator;
        public Animator PageBAnimator;

        public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

        /// <summary>
        /// Set once the clicker is shown, and checked before calling Hide. Only the click path
        /// clears it.
        /// </summary>
        private bool _ShowingOnboarding;

        void Awake()
        {
            RefreshEnable();
        }

        public override void Refresh(IFluxEvent transition)
        {
            // A DrawingStarted event only hides onboarding and leaves the button as it is; every
            // other event re-evaluates visibility.
            if (transition is Creator.DrawingStarted)
            {
                if (OnBoardingControl.Instance != null && _ShowingOnboarding)
                {
                    OnBoardingControl.Instance.Hide();
                }
            }
            else
            {
                RefreshEnable();
            }
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // A click on a locked drawing does nothing.
            if (Creator.CreatorStore.Instance.CurrentDrawing.IsLocked(UserManagerStore.Instance.CurrentChild) == false)
            {
                CamAnimator.SetTrigger("3D_View");
                PageAAnimator.SetTrigger("3D_View");
                PageBAnimator.SetTrigger("3D_View");

                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_OPEN_MODEL));

                if (_ShowingOnboarding && OnBoardingControl.Instance != null)
                {
                    OnBoardingControl.Instance.Hide();
                    _ShowingOnboarding = false;   
                }   
            }
        }

        void RefreshEnable()
        {
            if (Creator.CreatorStore.Instance.CurrentDrawing != null && Creator.CreatorStore.Instance.CurrentDrawing.Model != null && Creator.CreatorStore.Instance.CurrentDrawing.Model.IsValid)
            {
                bool showing3DViewButton = Creator.CreatorStore.Instance.CanGoToNextDrawing || Creator.CreatorStore.Instance.CanGoToPreviousDrawing;
                MainAnimator.SetBool("hidden", !showing3DViewButton);

                bool isLocked = Creator.CreatorStore.Instance.CurrentDrawing.IsLocked(UserManagerStore.Instance.CurrentChild);
                
                MainAnimator.SetBool("Locked",  isLocked);


                if (showing3DViewButton && isLocked == false && OnBoardingStore.Instance.HasOpened3DModel == false)
                {
                    StartCoroutine(ShowOnboarding());
                }
                else if(OnBoardingControl.Instance != null && _ShowingOnboarding)
                {
                    OnBoardingControl.Instance.Hide();
                }
            }
            else
            {
                MainAnimator.SetBool("hidden", true);

                if (OnBoardingControl.Instance != null && _ShowingOnboarding)
                {
                    OnBoardingControl.Instance.Hide();
                }
            }
        }

        IEnumerator ShowOnboarding()
        {
            yield return new WaitForSeconds(0.5f);
            // Half a second after the request, this waits for OnBoardingControl to exist, then
            // places the clicker at offset (-0.4, 0.4) from this object.
            var result = this.StartCoroutine<OnBoardingControl>(OnBoardingControl.WaitForInstance());
            yield return result.coroutine;

            _ShowingOnboarding = true;


            OnBoardingControl.Instance.ShowClicker(this.gameObject, new Vector2(-0.4f, 0.4f));


            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_TYPE_ACTIVATED, OnBoardingType.Open3DModelView));
        }
    }
}
