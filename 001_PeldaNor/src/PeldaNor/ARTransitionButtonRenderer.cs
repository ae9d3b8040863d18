/*
 * Controls the button that opens the AR view for the current drawing, using state from the creator
 * store. RefreshEnable decides whether the button is shown and whether it can be pressed. It runs
 * on enable and on every store event. OnClick checks the drawing again, asks the native layer for
 * camera permission, and then either dispatches OPEN_ARVIEW with the drawing's marker and animal
 * type or shows a localized message.
 */
using Flux;
using UnityEngine;
using PeldaNor.Creator;
using UnityEngine.UI;

namespace PeldaNor {
	public class ARTransitionButtonRenderer : FluxBaseMonoBehaviourRenderer {

		public Button ARButton;

        public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

        private void OnEnable() {
            base.OnEnable ();
            RefreshEnable ();
        }
        
        public override void Refresh(IFluxEvent transition) {
            RefreshEnable ();
        }

        /// <summary>
        /// The same checks as RefreshEnable are made again here, plus the lock check, so a click
        /// that arrives after the state has changed does nothing.
        /// </summary>
        public void OnClick() {
            if (FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing != null && 
                FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model != null && 
                FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model.IsValid &&
                !FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.IsLocked(UserManagerStore.Instance.CurrentChild)) {
				int accessType = DeviceUtils.NativeCheckCamPermission();
				// A result of 0 from NativeCheckCamPermission is the case that opens the AR view;
				// any other value shows the no-camera message.
				if (accessType == 0)
				{
					ARPaylod payload = new ARPaylod (){
						PDFMarker = FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model.MarkerPDF,
						Type = FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model.AnimalType
					};
					FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.OPEN_ARVIEW, payload));
		       }
		       else
				{
                    Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("NO_CAMERA_AUTHORIZED"), false);
		         }
		    }
		}
		/// <summary>
		/// Takes a numeric string; int.Parse throws on anything else. In this method 0 means the
		/// message is shown and any other number opens the AR view. It reads CurrentDrawing.Model
		/// directly, so a drawing with a model must already be current.
		/// </summary>
		private void IOSCameraPerssionHandler(string code)
		{
			int buttonPressed = int.Parse(code);
			if (buttonPressed == 0)
			{
				Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("NO_CAMERA_AUTHORIZED"), false);
			}
			else
			{
				ARPaylod payload = new ARPaylod (){
					PDFMarker = FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model.MarkerPDF,
					Type = FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model.AnimalType
				};
				FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.OPEN_ARVIEW, payload));
			}
		}
        private void RefreshEnable() {
            if (FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing != null && 
                FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model != null &&
                FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.Model.IsValid) {
                // The button is visible only while the user can move to another drawing, so a
                // gallery where neither next nor previous is possible hides it.
                bool show = FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CanGoToNextDrawing || FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CanGoToPreviousDrawing;
                ARButton.gameObject.SetActive(show);
                // A locked drawing keeps the button visible but makes it not pressable.
                ARButton.interactable = !FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CurrentDrawing.IsLocked(UserManagerStore.Instance.CurrentChild);
            } else {
                ARButton.gameObject.SetActive(false);
            }
        }
	}
}
