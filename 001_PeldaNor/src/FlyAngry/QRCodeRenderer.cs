/*
 * Runs the QR scan screen that unlocks fliers. Start wires LiveScanner's callback and shows the
 * scanner UI. A code found in QRList pauses the scanner. It then either reports that the code was
 * already used today, or dispatches UnlockFlierQR and, after a short delay, OpenFlierUnlock for
 * the code's flier type. Codes missing from QRList are ignored without pausing. Close returns to
 * the main menu or to the game, depending on the previous navigation state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FluxUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
    public class QRCodeRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        public GameObject EditorRoot;
        public GameObject BackButton;

        public Camera ScreenspaceCamera;
        public Camera EditorCamera;
        public GameObject MainCameraHolder;
        public Canvas QRCanvas;

        public EditorQRScanner EditorScanner;
        public MobileQRScanner LiveScanner;

        public Animator CrossairAnimator;
        public BirdQRCodeDictionary QRList;
        public GameObject ErrorBox;
        public Text ErrorBoxText;
        public GameObject CloseButton;
        public GameObject BlockPanel;
        private FlyAngryConfigurationStore _Store;
        private bool m_Uregistered;

        private static string S_QR_TUTORIAL_STATE = "QR_TUTORIAL_STATE";
        private bool _HelpActive;

        private IQRScanner _Scanner;
        private bool _FirstTime;
        private GameObject _EffectiveRoot;
        private bool _AnimationStarted;

        // Use this for initialization
        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance;
            _Store.RegisterObserver(this);


            // BlockPanel covers the screen while the camera and scanner are set up, and is hidden
            // again at the end of Start.
            BlockPanel.SetActive(true);


            QRCanvas.worldCamera = ScreenspaceCamera;


            _Scanner = LiveScanner;
            _EffectiveRoot = Root;

            // SetPause relies on the _Scanner assigned here, so calling it before Start throws.
            _Scanner.OnCodeScanned = OnCodeScanned;
            _EffectiveRoot.SetActive(true);
            QRCanvas.gameObject.SetActive(true);
            BlockPanel.SetActive(false);
        }

        private void OnCodeScanned(string code)
        {
            if (!QRList.ContainsKey(code))
                return;

            SetPause(true);
            // Compares the stored date for this code with today's year, month and day, joined
            // without separators or padding. A match means the code was already used today.
            string qrDate = _Store.PersistentData.GetQRDate(code);
            string curDate = "" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day;
            if (!string.IsNullOrEmpty(qrDate) && qrDate.Equals(curDate))
            {
                // The scanner stays paused until CloseErrorBox runs.
                ErrorBoxText.text = FlyAngryConfigurationStore.Instance.GetLocalizationText("QRUsed");
                ErrorBox.SetActive(true);
                return;
            }

            QRUnlockFlierInfo qrInfo = new QRUnlockFlierInfo
            {
                QRCode = code
            };

            // The unlock path also leaves the scanner paused, and OpenUnlockFlier blocks input
            // before navigating.
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new UnlockFlierQR {FlierInfo = qrInfo});
            StartCoroutine(OpenUnlockFlier(QRList[code]));
        }

        [ShowInInspector]
        public void DoFinalAnimation()
        {
            string qrCode = QRList.Keys.ToList()[0];
            string curDate = "" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day;

            QRUnlockFlierInfo qrInfo = new QRUnlockFlierInfo
            {
                QRCode = qrCode
            };
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new UnlockFlierQR {FlierInfo = qrInfo});
            StartCoroutine(OpenUnlockFlier(QRList[qrCode]));
        }
        private IEnumerator OpenUnlockFlier(FlierType fType)
        {
            CrossairAnimator.SetBool("Camera_ON", false);
            BlockPanel.SetActive(true);
            // Input stays blocked for the 1.5 seconds before OpenFlierUnlock is dispatched.
            yield return new WaitForSeconds(1.5f);
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenFlierUnlock { FlierType = fType });
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
                return;
            }
        }


        public override void Refresh(IFluxEvent refreshEvent)
        {
        }

        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.UnregisterObserver(this);
            }
        }

        public void ProcessBackButton()
        {
        }
        private bool _Closing = false;
        public void Close()
        {
            if (_Closing)
                return;
            
            BlockPanel.SetActive(true);
            _Closing = true;
            // Goes to the main menu only when the previous state was AdventureDashboard; any other
            // previous state goes back into the game.
            if (FluxBaseStore<GameNavigationStore>.Instance.PreviousNavigationState ==
                GameNavigationStore.GameNavigationState.AdventureDashboard)
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenMainMenu());
            else
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenGame());
            }
        }

        public void CloseErrorBox()
        {
            // Closing the error box resumes the scanning that OnCodeScanned paused.
            ErrorBox.SetActive(false);
            SetPause(false);
        }

        public void SetPause(bool paused)
        {
            _Scanner.SetPause(paused);
        }
    }
}
