/*
 * Shows a rating prompt with yes, no and remind-me-later buttons, and reports each choice as a
 * dispatcher event. Choosing yes first passes through the parent gate. A passed gate opens the
 * store page, and a failed one shows the prompt again. Every path that ends the prompt plays the
 * hide animation and then calls Unload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	[PrefabSettings ("appraterprefab", false)]
	public class AppRaterRenderer : AssetSingleton<AppRaterRenderer> {

		public Button yesButton;
		public Button noButton;
		public Button remindMeLaterButton;
		public Animator boxAnimator;
		public GameObject root;


		void Start () {
			yesButton.onClick.AddListener (Yes);
			noButton.onClick.AddListener (NoThankYou);
			remindMeLaterButton.onClick.AddListener (RemindMeLater);
		}

		public void Show() {
			root.SetActive (true);
			FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MKOpenAppRater ());
		}

		private void Yes ()
		{
			StartCoroutine (ProcessYes ());
		}

		IEnumerator ProcessYes(){
			root.SetActive (false);
			// The gate may not exist yet, so this waits for its instance before ShowGate is called
			// on it.
			Coroutine<ParentGate> waitParentCoroutine = this.StartCoroutine<ParentGate> (AssetSingleton<ParentGate>.WaitForInstance());
			yield return waitParentCoroutine.coroutine;

			Coroutine<bool> result = this.StartCoroutine<bool> (AssetSingleton<ParentGate>.Instance.ShowGate ());
			yield return result.coroutine;

			if (result.Value) {
				FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MKAppRaterAccepted ());
				RedirectUserToAppInStore ();
				CloseBox ();
			} else {
				root.SetActive (true);
			}
		}

		public static bool Active() {
			// IsInstanciated is checked first, so the root is read only from an instance that
			// exists.
			if (AppRaterRenderer.IsInstanciated && AppRaterRenderer.Instance.root.activeSelf)
			{
				return true;
			}
			return false;
		}

		private void NoThankYou ()
		{
			FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MKAppRaterRejected ());
			CloseBox ();
		}

		private void RemindMeLater ()
		{

			FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MKAppRaterLater ());
			CloseBox ();
		}

		void CloseBox ()
		{
			StartCoroutine (CloseBoxEnumerator ());
		}

		IEnumerator CloseBoxEnumerator ()
		{
			boxAnimator.SetBool ("Hidden", true);
			// The delay gives the Hidden animation time to play before the root is turned off.
			yield return new WaitForSeconds (1.2f);
			root.gameObject.SetActive (false);
			Unload ();
		}

		void RedirectUserToAppInStore(){
			Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.kidsapp.tablet");
		}
	}
}
