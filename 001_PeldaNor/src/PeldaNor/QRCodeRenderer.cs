/*
 * Runs the QR reader screen of the surprise collection and turns each scanned code into either
 * opened content or a server-validated surprise unlock. Start registers with SurpriseryStore,
 * whose render state Refresh uses to show or hide the reader, and hooks the scanner's callback to
 * OnCodeScanned. Codes that ContentManager maps to a content type open that content through
 * CloseWithSuccess. Any other code goes to ValidateQR, which asks the server for a surprise ID,
 * adjusts it against the local item list, and dispatches the unlock. The scanner stays paused from
 * the scan until success or until a message box callback calls SetPause(false), which also hides
 * the screenlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using SimpleJSON;
using UnityEngine;
using SurpriseryRenderState = Flux.SurpriseryRenderState;

namespace PeldaNor
{
    public class QRCodeRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Settings key for whether the tutorial has been seen; an empty stored value means it has
        /// not.
        /// </summary>
        private static string S_QR_TUTORIAL_STATE = "QR_TUTORIAL_STATE";
        
        /// <summary>
        /// Assigned in the inspector; Start sets its OnCodeScanned callback, and SetPause, OpenHelp
        /// and CloseHelp drive it.
        /// </summary>
        [SerializeField]
        private QRScanner _Scanner;

        public GameObject Root;
        public GameObject BackButton;
        public Canvas QRCanvas;
        public CamTutorialHandler TutorialWindow;
        public Animator CrossairAnimator;

        private SurpriseryStore m_SurpriseryStore;
        /// <summary>
        /// Guards OnDestroy so the store observer is removed at most once.
        /// </summary>
        private bool m_Uregistered;
        private bool _HelpActive;
        /// <summary>
        /// True only until OpenHelp first runs, which is when the tutorial flag gets stored.
        /// </summary>
        private bool _FirstTime;

        /// <summary>
        /// Registering as an observer makes the store call Refresh, which shows or hides Root and
        /// QRCanvas.
        /// </summary>
        void Start()
        {
            TutorialWindow.gameObject.SetActive(false);
            m_SurpriseryStore = FluxBaseStore<SurpriseryStore>.Instance;
            m_SurpriseryStore.RegisterObserver(this);
            if (string.IsNullOrEmpty(UnitySingleton<DBManager>.Instance.GetSetting(S_QR_TUTORIAL_STATE, "")))
            {
                _FirstTime = true;
            }

            // From here on every decoded code arrives in OnCodeScanned.
            _Scanner.OnCodeScanned = OnCodeScanned;
        }

        private void OnCodeScanned(string code)
        {
            // Freezes scanning and shows the screenlock before any branch runs, so a second code
            // can't be handled while this one is in flight.
            SetPause(true);
            StartCoroutine(ToggleScreenlock(true));
            Debug.Log("On QrCode Scanned");
            // Null means the code names no known content type, so the server decides what it
            // unlocks.
            ContentType? contentType = UnitySingleton<ContentManager>.Instance.GetTypeForQR(code);
            if (contentType != null)
            {
                switch (contentType)
                {
                    case ContentType.Hub:
                    case ContentType.Surprisery:
                    case ContentType.UserManager:
                    case ContentType.Planet:
                    case ContentType.StoryPlayer:
                    case ContentType.StoryMaker:
                    case ContentType.Bubblezor:
                    case ContentType.Minigames:
                    case ContentType.AngryBirds:
                    case ContentType.Emoji:
                    case ContentType.IxraDor:
                    case ContentType.Ralvovik:
                    case ContentType.HotWheels:
                    case ContentType.CVSandbox:
                        // A content code seen for the first time is registered through
                        // RegisterExternalQR and passed on to the content. A repeat opens the same
                        // content with an empty code instead.
                        if (!FluxBaseStore<SurpriseryStore>.Instance.UsedQRCodes.ContainsKey(code))
                        {
                            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                            {
                                AnalyticsTrackEvent = new AnalyticsTrackEvent()
                                {
                                    Category = "QR Code scan completed",
                                    Action = string.Format("[{0}] Code -> {1}", contentType.Value, code),
                                    Label = ""
                                }
                            });
                            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new RegisterExternalQR {UnlockCode = code});
                            SetPause(true);
                            Debug.LogError("Opening code with qr: " + code);
                            StartCoroutine(CloseWithSuccess(contentType.Value, code));
                        }
                        else
                        {
                            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                            {
                                AnalyticsTrackEvent = new AnalyticsTrackEvent()
                                {
                                    Category = "QR Code scan failed",
                                    Action = string.Format("[{0}] Code -> {1}", contentType.Value, code),
                                    Label = "Already unlocked locally"
                                }
                            });
                            Debug.LogError("Opening code with qr empty");
                            StartCoroutine(CloseWithSuccess(contentType.Value, string.Empty));
                        }

                        break;
                    // Content types outside the list above open straight away with no UsedQRCodes
                    // check. The coroutine is started before the analytics dispatch, and any
                    // exception from that dispatch is swallowed, so the content still opens.
                    default:
                        StartCoroutine(CloseWithSuccess(contentType.Value, code));
                        try
                        {
                            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                            {
                                AnalyticsTrackEvent = new AnalyticsTrackEvent()
                                {
                                    Category = "QR Code scan completed",
                                    Action = string.Format("[{0}] Code -> {1}", contentType.Value, code),
                                    Label = ""
                                }
                            });
                        }
                        catch (Exception e)
                        {
                        }

                        break;
                }
            }
            else
            {
                StartCoroutine(ValidateQR(code));
            }
        }

        void Update()
        {
            // Escape is ignored while a message box is up, so the back action can't fire under an
            // error dialog.
            if (Input.GetKeyDown(KeyCode.Escape) && !UnitySingleton<MessageBox>.Instance.Active)
            {
                ProcessBackButton();
            }
        }

        /// <summary>
        /// Called by SurpriseryStore on changes; the reader and its canvas are visible only while
        /// the render state is QRREADER.
        /// </summary>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            this.Log("QRCodeRenderer => OnRefresh()");
            if (m_SurpriseryStore.RenderState == SurpriseryRenderState.QRREADER)
            {
                    Root.SetActive(true);
                    QRCanvas.gameObject.SetActive(true);
            }
            else
            {
                Root.SetActive(false);
                QRCanvas.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// On the first call the tutorial flag is stored, so a later Start finds a non-empty
        /// setting. Scanning and the back button stay off until CloseHelp.
        /// </summary>
        public void OpenHelp()
        {
            if (_FirstTime)
            {
                UnitySingleton<DBManager>.Instance.AddSetting(S_QR_TUTORIAL_STATE, true);
            }

            _FirstTime = false;
            BackButton.gameObject.SetActive(false);
            _HelpActive = true;
            _Scanner.SetActive(false);
            TutorialWindow.Open();
        }

        /// <summary>
        /// Undoes OpenHelp: re-enables the back button and resumes the scanner.
        /// </summary>
        public void CloseHelp()
        {
            BackButton.gameObject.SetActive(true);
            _HelpActive = false;
            _Scanner.SetActive(true);
            TutorialWindow.Close();
        }

        void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                FluxBaseStore<SurpriseryStore>.Instance.UnregisterObserver(this);
            }
        }

        /// <summary>
        /// Hides the screenlock if one exists, then asks the dispatcher to switch to the collection
        /// view.
        /// </summary>
        public void ProcessBackButton()
        {
            if (AssetSingleton<ScreenlockHelper>.Instance != null)
            {
                AssetSingleton<ScreenlockHelper>.Instance.Toggle(false);
            }

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_OPEN_COLLECTION());
        }

        /// <summary>
        /// Server path for codes with no content type. A local key made from the code plus today's
        /// date decides whether to ask the server at all.
        /// </summary>
        private IEnumerator ValidateQR(string code)
        {
            // Month and day are appended without zero padding, so code "X" scanned in month 3 on
            // day 5 gets the suffix year + "35".
            string dateCode = code + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day;
            if (!FluxBaseStore<SurpriseryStore>.Instance.UsedQRCodes.ContainsKey(dateCode))
            {  
                // Guests send child ID -1 rather than the current child's ID.
                int currentChildID = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID;
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                {
                    currentChildID = -1;
                }

                SvValidateQR qr = new SvValidateQR(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(), code, currentChildID, FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID);
                // Waits for the service request to finish; request.Value then holds the response
                // code and body.
                var request = this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(qr));
                yield return request.coroutine;

                if (request.Value.ResponseCode == 200)
                {
                    // The server's surprise ID is replaced if it is not in AllItemList (random
                    // locked item) or is already unlocked (random locked item of its family).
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

                    // Hides the screenlock and stops the crosshair animation, then waits 2 seconds
                    // before dispatching the unlock and opening the machine.
                    StartCoroutine(ToggleScreenlock(false));
                    CrossairAnimator.SetBool("Camera_ON", false);
                    yield return new WaitForSeconds(2);
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                    {
                        AnalyticsTrackEvent = new AnalyticsTrackEvent()
                        {
                            Category = "QR Code scan completed",
                            Action = "Code -> " + code,
                            Label = ""
                        }
                    });
                    // Carries the chosen surprise ID, the date-suffixed key checked above, and the
                    // raw code.
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_PROCESS_QR() { UnlockQRCodeAction = new UnlockQRCodeAction() { QRCodeIndex = surpriseID, ProcessedQRCode = dateCode, UnprocessedQRCode = code } });
                    ContentManager.OpenMachine();
                }
                else if (request.Value.ResponseCode == 480)
                {
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                    {
                        AnalyticsTrackEvent = new AnalyticsTrackEvent()
                        {
                            Category = "QR Code scan failed",
                            Action = "Code -> " + code,
                            Label = request.Value.ResponseCode + " : " + request.Value.Body
                        }
                    });

                    UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, (_args =>
                    {
                        SetPause(false);
                        _Scanner.LastCheck = DateTime.Now;
                    }));
                }
                else
                {
                    // Any other response code is logged and shown as a network or generic error.
                    OnQrCodeUnavailableDueToUnrecognizedResponseCode(request.Value);
                }
            }
            else
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                {
                    AnalyticsTrackEvent = new AnalyticsTrackEvent()
                    {
                        Category = "QR Code scan failed",
                        Action = "Code -> " + code,
                        Label = "Already unlocked locally"
                    }
                });

                // The local "already used" case only unpauses and does not touch LastCheck.
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), false, (_args => { SetPause(false); }));
            }
        }

        /// <summary>
        /// Sends the parent and child IDs, the response code and the URL to Crashlytics. It then
        /// picks the network-missing or generic message from InternetChecker; either dialog resumes
        /// scanning when closed.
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
                        _Scanner.LastCheck = DateTime.Now;
                    }));
            }
            else
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_GENERIC"), false,
                    (_args =>
                    {
                        SetPause(false);
                        _Scanner.LastCheck = DateTime.Now;
                    }));
            }
        }

        /// <summary>
        /// Reads the integer at result.content_id from the JSON response body.
        /// </summary>
        private int GetID(string body)
        {
            return JSON.Parse(body)["result"]["content_id"].AsInt;
        }

        /// <summary>
        /// Picks uniformly among all locked surprises: with 3 locked items Random.Range(0, 3)
        /// yields 0, 1 or 2. Returns -1 when every item is unlocked.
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
        /// Prefers a locked item from the same family as sItem. If the whole family is unlocked, it
        /// falls back to any locked surprise.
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
        /// Waits until the ScreenlockHelper asset exists, since it may not be loaded yet. It then
        /// toggles it and parents it to the main camera, 10 units in front with no rotation.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {
            var screenlockCoroutine = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return screenlockCoroutine.coroutine;
            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.SetParent(Camera.main.transform);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 10.0f);
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.localRotation = Quaternion.identity;
            yield return true;
        }

        /// <summary>
        /// Pausing only stops the scanner, so callers show the screenlock themselves. Unpausing
        /// also hides it.
        /// </summary>
        public void SetPause(bool paused)
        {
            _Scanner.SetPause(paused);
            if (!paused)
            {
                StartCoroutine(ToggleScreenlock(false));
            }
        }

        /// <summary>
        /// Waits 1.5 seconds after stopping the crosshair animation, then opens the content only if
        /// ContentManager reports it Ready. Otherwise it falls back to ValidateQR with the same
        /// code.
        /// </summary>
        private IEnumerator CloseWithSuccess(ContentType cTyoe, string code)
        {
            CrossairAnimator.SetBool("Camera_ON", false);
            yield return new WaitForSeconds(1.5f);

            ContentState state = UnitySingleton<ContentManager>.Instance.GetState(cTyoe);
            if (state == ContentState.Ready)
            {
                ContentManager.OpenContent(cTyoe, null, null, code);
            }
            else
            {
                Debug.LogError($"Content {cTyoe} could not be opened because state is {state}");
                StartCoroutine(ValidateQR(code));
            }
        }
    }
}
