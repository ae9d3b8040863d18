/*
 * Drives the QR scanner screen from the surprisery store: Refresh shows the scanner canvas while
 * the store is in the QR reader state and hides it otherwise. On the first visit, when no tutorial
 * setting is stored, the help window opens after a short delay and the setting is written so later
 * visits skip it. While help is open the scanner and back button are hidden, and the back action
 * closes help before it leaves to the collection.
 */
namespace Flux
{
	using UnityEngine;
	using PeldaNor;
	
	public class QRCodeRenderer : FluxBaseRenderer
	{
		public GameObject Root;
		public GameObject EditorRoot;
		public GameObject BackButton;
		public Camera ScreenspaceCamera;
		public Camera EditorCamera;
		public Canvas QRCanvas;
		public QRScanner LiveScanner;
		public QRReader EditorScanner;
		public CamTutorialHandler TutorialWindow;
		
		private SurpriseryStore m_SurpriseryStore;
		private bool m_Uregistered;
		private bool _HelpActive;
		private GameObject _Scanner;
		
		private static string S_QR_TUTORIAL_STATE = "QR_TUTORIAL_STATE";
		private bool _FirstTime;
		
		private void Start()
		{
			m_SurpriseryStore = SurpriseryStore.Instance;
			m_SurpriseryStore.RegisterObserver(this);
			// A missing setting comes back as the empty default, which marks this as the first
			// visit.
			string tutorialSetting = DBManager.Instance.GetSetting(S_QR_TUTORIAL_STATE, string.Empty);
			if(string.IsNullOrEmpty(tutorialSetting))
			{
				_FirstTime = true;
			}
			
			QRCanvas.worldCamera = ScreenspaceCamera;
			_Scanner = LiveScanner.gameObject;
		}
		
		private void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape) && !MessageBox.Instance.Active)
			{
				ProcessBackButton();
			}
		}
		
		public override void Refresh(IFluxEvent refreshEvent)
		{
			this.Log("QRCodeRenderer => OnRefresh()");
			if(m_SurpriseryStore.RenderState == SurpriseryRenderState.QRREADER)
			{
				EffectiveRoot.SetActive(true);
				QRCanvas.gameObject.SetActive(true);
				if(_FirstTime)
				{
					// Refresh can run again before the delay ends, but OpenHelp clears the
					// first-time flag, so the tutorial setting is written only once.
					Invoke("OpenHelp",0.5f);
				}
			}
			else
			{
				EffectiveRoot.SetActive(false);
				QRCanvas.gameObject.SetActive(false);
			}
		}
		
		private GameObject EffectiveRoot
		{
			get { return Root; }
		}
		
		public void OpenHelp()
		{
			if(_FirstTime)
			{
				DBManager.Instance.AddSetting(S_QR_TUTORIAL_STATE, true);
			}
			
			_FirstTime = false;
			BackButton.SetActive(false);
			_HelpActive = true;
			_Scanner.SetActive(false);
			TutorialWindow.Open();
		}
		
		public void CloseHelp()
		{
			BackButton.SetActive(true);
			_HelpActive = false;
			_Scanner.SetActive(true);
			TutorialWindow.Close();
		}
		
		private void OnDestroy()
		{
			if(!m_Uregistered)
			{
				m_Uregistered = true;
				SurpriseryStore.Instance.UnregisterObserver(this);
			}
		}
		
		public void ProcessBackButton()
		{
			// The screen lock helper is released on every back action, whether that action closes
			// help or leaves the screen.
			if(AssetSingleton<ScreenlockHelper>.Instance != null)
			{
				AssetSingleton<ScreenlockHelper>.Instance.Toggle(false);
			}
			
			if(!_HelpActive)
			{
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_OPEN_COLLECTION));
			}
			else
			{
				CloseHelp();
			}
		}
	}
}
