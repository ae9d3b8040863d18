/*
 * Runs a standalone QR scanning scene in which every scanned code is checked against the server
 * and can unlock a surprise. Start wires LiveScanner in through the IQRScanner interface, shows
 * the root and canvas, and opens the tutorial after half a second on first use. OnCodeScanned
 * pauses scanning, shows the screenlock and starts ValidateQR. That either dispatches the unlock
 * and the machine-open event, or shows a message box whose callback resumes the scanner. Help
 * state and a back-button flag decide what the Escape or back action does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using SimpleJSON;
using UnityEngine;

namespace PeldaNor
{
    public class QRScannerScene : MonoBehaviour
    {
        /// <summary>
        /// Settings key for the tutorial flag; an empty stored value means the tutorial has not
        /// been seen yet.
        /// </summary>
        private const string S_QR_TUTORIAL_STATE = "QR_TUTORIAL_STATE";
        public GameObject Root;
        public GameObject EditorRoot;
        public GameObject BackButton;

        public Camera ScreenspaceCamera;
        public Camera EditorCamera;
        public Canvas QRCanvas;

        public MobileQRScanner LiveScanner;

        public QRScanner Scanner;

        private SurpriseryStore m_SurpriseryStore;
        private bool m_HelpActive;
        /// <summary>
        /// The active scanner behind its interface; all pausing, enabling and LastCheck updates go
        /// through it.
        /// </summary>
        private IQRScanner m_Scanner;
        private bool m_FirstTime;
        /// <summary>
        /// Set by the first back press while help is hidden; reset in Start.
        /// </summary>
        private bool m_WasBackButtonPressed;

        void Start()
        {
            if (string.IsNullOrEmpty(UnitySingleton<DBManager>.Instance.GetSetting(S_QR_TUTORIAL_STATE, "")))
            {
                m_FirstTime = true;
            }

            // The canvas renders through the screenspace camera, and the live mobile scanner feeds
            // OnCodeScanned.
            QRCanvas.worldCamera = ScreenspaceCamera;
            m_Scanner = LiveScanner;
            m_Scanner.OnCodeScanned = OnCodeScanned;
            EffectiveRoot.SetActive(true);
            QRCanvas.gameObject.SetActive(true);

            if (m_FirstTime)
            {
                // Delayed by 0.5 seconds; OpenHelp then stores the flag so later visits skip it.
                Invoke(nameof(OpenHelp), 0.5f);
            }
            m_WasBackButtonPressed = false;
        }


        /// <summary>
        /// Every code goes to the server here: no content-type lookup happens first.
        /// </summary>
        private void OnCodeScanned(string code)
        {
            SetPause(true);
            StartCoroutine(ToggleScreenlock(true));
            StartCoroutine(ValidateQR(code));
        }

        void Update()
        {
            // Ignored while a message box is showing.
            if (Input.GetKeyDown(KeyCode.Escape) && !UnitySingleton<MessageBox>.Instance.Active)
            {
                ProcessBackButton();
            }
        }

        private GameObject EffectiveRoot => Root;

        /// <summary>
        /// The first call stores the tutorial flag. The back button and scanner stay disabled until
        /// CloseHelp.
        /// </summary>
        public void OpenHelp()
        {
            if (m_FirstTime)
            {
                UnitySingleton<DBManager>.Instance.AddSetting(S_QR_TUTORIAL_STATE, true);
            }

            m_FirstTime = false;
            BackButton.gameObject.SetActive(false);
            m_HelpActive = true;
            m_Scanner.SetActive(false);
            TutorialWindow.Open();
        }

        public void CloseHelp()
        {
            BackButton.gameObject.SetActive(true);
            m_HelpActive = false;
            m_Scanner.SetActive(true);
            TutorialWindow.Close();
        }

        /// <summary>
        /// Always hides the screenlock if present. With help hidden, the first press only sets
        /// m_WasBackButtonPressed; any later press, or a press while help is open, calls CloseHelp.
        /// </summary>
        public void ProcessBackButton()
        {
            if (AssetSingleton<ScreenlockHelper>.Instance != null)
            {
                AssetSingleton<ScreenlockHelper>.Instance.Toggle(false);
            }

            if (!m_HelpActive && !m_WasBackButtonPressed)
            {
                m_WasBackButtonPressed = true;
            }
            else
            {
                CloseHelp();
            }
        }

        /// <summary>
        /// Skips the server when today's date-suffixed key for this code is already in UsedQRCodes.
        /// </summary>
        private IEnumerator ValidateQR(string code)
        {
            // For example, month 3 and day 5 add "35" after the year, with no padding.
            string dateCode = code + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day;
            if (!FluxBaseStore<SurpriseryStore>.Instance.UsedQRCodes.ContainsKey(dateCode))
            {
                int currentChildID = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID;
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                {
                    currentChildID = -1; //Edge Case if the user is guest we need to avoid Guest Child
                }

                SvValidateQR qr = new SvValidateQR(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(), code, currentChildID, FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID);
                var request = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(qr));
                yield return request.coroutine;

                // On 200 the server's ID is kept only if it names a locked item; otherwise a
                // locked replacement is picked.
                if (request.Value.ResponseCode == 200)
                {
                    int surpriseID = GetID(request.Value.Body);

                    if (!FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.ContainsKey(surpriseID))
                    {
                        var oldID=surpriseID;
                        surpriseID = GetRandomSurprise();
                        Debug.LogWarning("QR Scan : Server returned susprise ID that doesn't exist "+oldID+", generating new id "+surpriseID); 
                    }
                    else if (FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.ContainsKey(surpriseID) && FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList[surpriseID].unlocked)
                    {
                        var oldID=surpriseID;
                        surpriseID = GetRandomSurpriseFamily(FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList[surpriseID]);
                        Debug.LogWarning("QR Scan : Server returned susprise ID already unlocked "+oldID+", generating new id "+surpriseID);
                    }

                    // The screenlock is dropped and the crosshair animation stopped. The 2 second
                    // wait comes before the unlock and machine-open events are sent.
                    StartCoroutine(ToggleScreenlock(false));
                    CrossairAnimator.SetBool("Camera_ON", false);
                    yield return new WaitForSeconds(2);
                    MKDispatcher.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                    {
                        AnalyticsTrackEvent = new AnalyticsTrackEvent()
                        {
                            Category = "QR Code scan completed",
                            Action = "Code -> " + code,
                            Label = ""
                        }
                    });
                    // Both the date-suffixed key and the raw code go with the chosen ID, then the
                    // machine view is requested.
                    MKDispatcher.Instance.Dispatch(new MK_SUP_PROCESS_QR() { UnlockQRCodeAction = new UnlockQRCodeAction() { QRCodeIndex = surpriseID, ProcessedQRCode = dateCode, UnprocessedQRCode = code } });
                    MKDispatcher.Instance.Dispatch(new MkOpenSupMachine());
                }
                else if (request.Value.ResponseCode == 480)
                {
                    MKDispatcher.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                    {
                        AnalyticsTrackEvent = new AnalyticsTrackEvent()
                        {
                            Category = "QR Code scan failed",
                            Action = "Code -> " + code,
                            Label = request.Value.ResponseCode + " : " + request.Value.Body
                        }
                    });

                        // Closing the message resumes scanning and stamps LastCheck on the
                        // scanner.
                        UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, (_args =>
                    {
                        SetPause(false);
                        m_Scanner.LastCheck = DateTime.Now;
                    }));
                }
                else
                {
                    OnQrCodeUnavailableDueToUnrecognizedResponseCode(request.Value);
                }
            }
            else
            {
                MKDispatcher.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                {
                    AnalyticsTrackEvent = new AnalyticsTrackEvent()
                    {
                        Category = "QR Code scan failed",
                        Action = "Code -> " + code,
                        Label = "Already unlocked locally"
                    }
                });

                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, (_args => { SetPause(false); }));
            }
        }

        /// <summary>
        /// Logs user IDs and the failing URL and response code to Crashlytics, then shows a network
        /// or generic error depending on InternetChecker.
        /// </summary>
        private void OnQrCodeUnavailableDueToUnrecognizedResponseCode(IServiceRequest request)
        {
            int parent = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.UserID;
            int child = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID;
            CrashlyticsThreadSafe.Log(
                $"Current Parent -> {parent}, current Child -> {child}");
            CrashlyticsThreadSafe.RecordCustomException("Failed to get surprise for QR code", $"Unexpected response code {request.ResponseCode} for URL {request.URL}", new System.Diagnostics.StackTrace());

            if (!UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue(
                        "ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), false, (_args =>
                    {
                        SetPause(false);
                        m_Scanner.LastCheck = DateTime.Now;
                    }));
            }
            else
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_GENERIC"), false,
                    (_args =>
                    {
                        SetPause(false);
                        m_Scanner.LastCheck = DateTime.Now;
                    }));
            }
        }

        /// <summary>
        /// Reads the integer at result.content_id from the response JSON.
        /// </summary>
        private int GetID(string body)
        {
            return JSON.Parse(body)["result"]["content_id"].AsInt;
        }

        /// <summary>
        /// Returns the ID of a random locked surprise, or -1 if none remain.
        /// </summary>
        private int GetRandomSurprise()
        {
            List<KeyValuePair<int, SurpriseItem>> items = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.ToList().FindAll(item => !item.Value.unlocked);
            if (items.Count == 0)
            {
                this.LogError("All surprises are unlocked...");
                return -1;
            }

            int rnd = UnityEngine.Random.Range(0, items.Count);
            return items[rnd].Value.id;
        }

        /// <summary>
        /// Tries locked items in sItem's family first, then any locked surprise.
        /// </summary>
        private int GetRandomSurpriseFamily(SurpriseItem sItem)
        {
            List<SurpriseItem> items = sItem.Family.ItemList.FindAll(item => !item.unlocked);
            if (items.Count == 0)
            {
                return GetRandomSurprise();
            }

            int rnd = UnityEngine.Random.Range(0, items.Count);
            return items[rnd].id;
        }

        /// <summary>
        /// Waits for the ScreenlockHelper instance before toggling it. It is moved to world
        /// position (0, 0, 100) only when it is being shown.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {
            var screenlockCoroutine = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return screenlockCoroutine.coroutine;
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            if (isON)
            {
                AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.position = new Vector3(0.0f, 0.0f, 100f);
            }
            yield return true;
        }

        /// <summary>
        /// Unpausing also hides the screenlock; pausing leaves it to the caller.
        /// </summary>
        public void SetPause(bool paused)
        {
            m_Scanner.SetPause(paused);
            if (!paused)
            {
                StartCoroutine(ToggleScreenlock(false));
            }
        }

        public CamTutorialHandler TutorialWindow;
        public Animator CrossairAnimator;
    }
}
