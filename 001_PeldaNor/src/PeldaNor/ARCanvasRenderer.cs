/*
 * Runs the AR screen's back and tutorial controls. On first launch it saves a setting marking the
 * tutorial as seen and opens the tutorial after 1.5 seconds. Escape or Close either dispatches
 * OPEN_CREATOR or, while the tutorial is showing, closes the tutorial instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Flux;

namespace PeldaNor
{
	public class ARCanvasRenderer : FluxBaseMonoBehaviourRenderer
	{
		private static string S_AR_TUTORIAL_STATE = "AR_TUTORIAL_STATE";

		public override StoreType StoreType => StoreType.AR_STORE;

		public CamTutorialHandler TutorialWindow;
		public GameObject BackButton; 

		void Start()
		{
			string state = Singleton<DBManager>.Instance.GetSetting(S_AR_TUTORIAL_STATE, string.Empty);
			// An empty setting means the tutorial was never shown, and the flag is saved before
			// opening, so the tutorial opens automatically only once.
			if (string.IsNullOrEmpty(state))
			{
				Singleton<DBManager>.Instance.AddSetting(S_AR_TUTORIAL_STATE, true);
				Invoke("OpenTutorial", 1.5f);
			}
		}

		/// <summary>
		/// True while the tutorial is open, which makes Close close the tutorial rather than leave
		/// the screen.
		/// </summary>
		private bool _HelpActive = false;

		public override void Refresh(IFluxEvent transition)
		{
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Close();
			}
		}

		public void Close()
		{
			if (!_HelpActive)
			{
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CREATOR, null));
			}
			else
			{
				CloseTutorial();
			}
		}

		public void OpenTutorial()
		{
			BackButton.SetActive(false); 

			// The Vuforia camera stays stopped while the tutorial is open, and CloseTutorial
			// restarts it and shows BackButton again.
			Vuforia.CameraDevice.Instance.Stop();
			_HelpActive = true;
			TutorialWindow.Open();
		}

		public void CloseTutorial()
		{
			Vuforia.CameraDevice.Instance.Start();
			_HelpActive = false;
			TutorialWindow.Close();

			BackButton.SetActive(true);
		}
	}
}
