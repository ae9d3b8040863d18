/*
 * Drives the QR scanning screen. The scanner reports each code it reads, and the code is checked
 * either against the active external content's QR list or through a server request for the
 * surprise collection. A content-list match records the code, shows a screen lock and, after a
 * short delay, calls the context's success callback. A server success unlocks a surprise and opens
 * the surprise machine. Error paths show a message and resume the scanner, and resuming also
 * removes the screen lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class QRServiceInterface : MonoBehaviour
    {
        /// <summary>
        /// Outcome of checking a code against the active content's own QR list.
        /// </summary>
        private enum QRCodeResult
        {
            Valid,
            Invalid,
            Used
        }
        
        [SerializeField] private QRScanner _Scanner;
        public Animator CrossairAnimator;
        public GameObject ErrorBox;
        public Text ErrorBoxText;
        public GameObject BlockPanel;

        private bool _AnimationStarted;
        private QRServiceContext _Context;
        /// <summary>
        /// Set once by Close, so repeated close requests don't run OnExit again.
        /// </summary>
        private bool _Closing;

        private void Start()
        {
            _Scanner.OnCodeScanned = OnCodeScanned;
            // The "as" cast yields null when the active service's context isn't a QR context. Both
            // callbacks check for null before use.
            _Context = FluxBaseStore<AppNavigationStore>.Instance.ActiveService.ServiceContext as QRServiceContext;
            BlockPanel.SetActive(false);
        }

        private void OnCodeScanned(string code)
        {
            var content = FluxBaseStore<AppNavigationStore>.Instance.ActiveContent;
            
            // With no active content, or content without QR codes, the code goes to server
            // validation instead.
            if (content != null && content.QRList.Count > 0)
            {
                // An Invalid result falls to the default case, which resumes the scanner (it pauses
                // on every code it reads), so the scanner keeps reading.
                var valid = ProcessExtenalContentCode(content.QRList, code);
                switch (valid)
                {
                    case QRCodeResult.Valid:
                        FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT
                        {
                            AnalyticsTrackEvent = new AnalyticsTrackEvent
                            {
                                Category = $"QR Code scan completed",
                                Action = $"[{content.ContentType}] Code -> {code}",
                                Label = ""
                            }
                        });

                        FluxDispatcher<MKDispatcher>.Instance.Dispatch(new RegisterExternalQR
                        {
                            UnlockCode = code
                        });

                        // Keeps the scanner paused so no further codes are handled while the
                        // success exit runs.
                        SetPause(true);
                        StartCoroutine(CloseWithSuccess(code));
                        break;
                    
                    case QRCodeResult.Used:
                        // The scanner stays paused until CloseErrorBox hides the box and resumes
                        // it.
                        SetPause(true);
                        ErrorBoxText.text = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED");
                        ErrorBox.SetActive(true);
                        return;
                    
                    default:
                        SetPause(false);
                        return;
                }
            }
            else
            {
                StartCoroutine(ValidateQR(code));
            }
        }

        /// <summary>
        /// A code missing from the list, compared case-insensitively, is Invalid. A code found in
        /// UsedQRCodes within the last 24 hours is Used, and anything else is Valid.
        /// </summary>
        private static QRCodeResult ProcessExtenalContentCode(List<string> qrList, string code)
        {
            if (qrList == null || qrList.FindIndex(x => x.Equals(code, System.StringComparison.OrdinalIgnoreCase)) == -1)
            {
                Debug.LogError("QRService was called with an external content active in the MK Bridge that has no QR codes assigned.");
                return QRCodeResult.Invalid;
            }

            if (FluxBaseStore<SurpriseryStore>.Instance.UsedQRCodes.ContainsKey(code))
            {
                // UsedQRCodes values are read as DateTime ticks.
                var surpriseDate = new System.DateTime(FluxBaseStore<SurpriseryStore>.Instance.UsedQRCodes[code]);
                var differenceDate = System.DateTime.Now - surpriseDate;
                
                // Example: a code stored 10 hours ago is Used, while one stored 30 hours ago is
                // Valid again.
                if (differenceDate < System.TimeSpan.FromHours(24))
                {
                    return QRCodeResult.Used;
                }
            }
            
            return QRCodeResult.Valid;
        }

        /// <summary>
        /// The 1.5 second wait lets the crosshair animation and the screen lock show before the
        /// context's success callback runs.
        /// </summary>
        private IEnumerator CloseWithSuccess(string code)
        {
            CrossairAnimator.SetBool("Camera_ON", false);
            BlockPanel.SetActive(true);
            StartCoroutine(ToggleScreenlock(true));
            yield return new WaitForSeconds(1.5f);
            if (_Context != null)
            {
                _Context.OnScanSuccessExit(code);
            }
        }

        private IEnumerator ValidateQR(string code)
        {
            // Appends the unpadded year, month and day to the code, so month 3, day 5 appends the
            // year followed by "35".
            var dateCode = code + System.DateTime.Now.Year + System.DateTime.Now.Month + System.DateTime.Now.Day;
            // The local check runs first; only a key not yet stored for today reaches the server.
            if (!FluxBaseStore<SurpriseryStore>.Instance.UsedQRCodes.ContainsKey(dateCode))
            {
                var id = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID;
                // Guests are sent as child id -1 instead of the current child's id.
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest) id = -1;

                var msg = new SvValidateQR(
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(),
                    code, id,
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID);

                // Waits for the request to finish before reading its response code and body.
                var requestCoroutine = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(msg));
                yield return requestCoroutine.coroutine;

                if (requestCoroutine.Value.ResponseCode == 200)
                {
                    int contentID = GetID(requestCoroutine.Value.Body);
                    
                    // When the server's id isn't in the local list, a random locked surprise from
                    // the whole collection is used instead.
                    if (!FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.ContainsKey(contentID))
                    {
                        int fallback = contentID;
                        // GetRandomSurprise returns -1 when everything is unlocked, and that value
                        // is dispatched as the index.
                        contentID = GetRandomSurprise();
                        Debug.LogWarning("QR Scan : Server returned susprise ID that doesn't exist " + fallback + ", generating new id " + contentID);
                    }
                    else if (FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.ContainsKey(contentID) && FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList[contentID].unlocked)
                    {
                        int fallback = contentID;
                        // For an id that is already unlocked, a locked item from the same family
                        // is chosen, falling back to the whole collection.
                        contentID = GetRandomSurpriseFamily(FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList[contentID]);
                        Debug.LogWarning("QR Scan : Server returned susprise ID already unlocked " + fallback + ", generating new id " + contentID);
                    }

                    StartCoroutine(ToggleScreenlock(false));
                    CrossairAnimator.SetBool("Camera_ON", false);

                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT
                    {
                        AnalyticsTrackEvent = new AnalyticsTrackEvent
                        {
                            Category = $"QR Code scan completed",
                            Action = "[Surprisery] Code -> " + code,
                            Label = ""
                        }
                    });

                    // Sends both the day-stamped key, which is the form the local check above
                    // looks for, and the raw code.
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_PROCESS_QR
                    {
                        UnlockQRCodeAction = new UnlockQRCodeAction
                        {
                            QRCodeIndex = contentID,
                            ProcessedQRCode = dateCode,
                            UnprocessedQRCode = code
                        }
                    });

                    // The two second pause comes before the surprise machine opens.
                    yield return new WaitForSeconds(2f);

                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MkOpenSupMachine());
                }
                else if (requestCoroutine.Value.ResponseCode == 480)
                {
                    // Response code 480 is handled here as a code already used on the server side.
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT
                    {
                        AnalyticsTrackEvent = new AnalyticsTrackEvent
                        {
                            Category = $"QR Code scan failed",
                            Action = "Code -> " + code,
                            Label = requestCoroutine.Value.ResponseCode + " : " + requestCoroutine.Value.Body
                        }
                    });

                    UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                        "", 
                        UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"), 
                        false,
                        _ =>
                        {
                            SetPause(false);
                            // Resetting LastCheck when the message is dismissed restarts the
                            // scanner's timing from that moment.
                            _Scanner.LastCheck = System.DateTime.Now;
                        }
                    );
                }
                else
                {
                    // Any other response code goes to crash logging and a network or generic error
                    // message.
                    OnQrCodeUnavailableDueToUnrecognizedResponseCode(requestCoroutine.Value);
                }
            }
            else
            {
                // This branch means the day-stamped key is already stored locally, so no request
                // is sent.
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT
                {
                    AnalyticsTrackEvent = new AnalyticsTrackEvent
                    {
                        Category = $"QR Code scan failed",
                        Action = "Code -> " + code,
                        Label = "Already unlocked locally"
                    }
                });

                UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                    "",
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue("SORPRESARIO_QRCODE_ALREADY_USED"),
                    false,
                    _ => { SetPause(false); });
            }
        }

        /// <summary>
        /// Waits until the screen lock asset instance is available, which loads it the first time,
        /// before toggling it.
        /// </summary>
        private IEnumerator ToggleScreenlock(bool isON)
        {
            // Search For the prefab and load it if it's the first time.
            Coroutine<ScreenlockHelper> loadingCoroutine = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
            yield return loadingCoroutine.coroutine;

            AssetSingleton<ScreenlockHelper>.Instance.Toggle(isON);
 
            // Parents the lock to the main camera, 10 units in front, with rotation reset, so it
            // stays in view.
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.SetParent(Camera.main.transform); //Set screenlock as a child of the camera
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.localPosition = new Vector3(0, 0, 10); //Show screenlock in front of camera
            AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.localRotation = Quaternion.identity;  //Reset rotation

            yield return true;
        }

        int GetID(string body)
        {
            // Reads "result.content_id" from the response body as an int.
            return JSON.Parse(body)["result"]["content_id"].AsInt;
        }

        int GetRandomSurprise()
        {
            // Collects every surprise whose unlocked flag is false.
            var locked = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.ToList().FindAll(item => !item.Value.unlocked);

            if (locked.Count == 0)
            {
                this.LogError("All surprises are unlocked...");
                return -1;
            }

            // Random.Range with int arguments excludes the upper bound, so with 3 locked items it
            // returns 0, 1 or 2.
            var r = Random.Range(0, locked.Count);
            return locked[r].Value.id;
        }

        int GetRandomSurpriseFamily(SurpriseItem sItem)
        {
            // Only locked items from the given item's family are candidates here.
            var locked = sItem.Family.ItemList.FindAll(item => !item.unlocked);

            if (locked.Count == 0)
            {
                // When the whole family is unlocked, the pick falls back to any locked surprise,
                // which can return -1.
                return GetRandomSurprise();
            }

            var r = Random.Range(0, locked.Count);
            return locked[r].id;
        }
        
        private void OnQrCodeUnavailableDueToUnrecognizedResponseCode(IServiceRequest request)
        {
            // The parent and child ids go into the crash log for context.
            var parentId = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.UserID;
            var childId = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID;
            
            CrashlyticsThreadSafe.Log($"Current Parent -> {parentId}, current Child -> {childId}");
            // Records the response code and URL with the current stack trace.
            CrashlyticsThreadSafe.RecordCustomException(
                "Failed to get surprise for QR code", 
                $"Unexpected response code {request.ResponseCode} for URL {request.URL}", 
                new System.Diagnostics.StackTrace());
            
            // The message shown depends on current connectivity, and both branches resume the
            // scanner when dismissed.
            if (UnitySingleton<InternetChecker>.Instance.HasInternet == false)
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                    "", 
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), 
                    false,
                    _ =>
                    {
                        SetPause(false);
                        _Scanner.LastCheck = System.DateTime.Now;
                    }
                );
            }
            else
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync(
                    "", 
                    UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_GENERIC"),
                    false,
                    _ =>
                    {
                        SetPause(false);
                        _Scanner.LastCheck = System.DateTime.Now;
                    }
                );
            }
        }

        public void Close()
        {
            // Later calls return early, so OnExit runs at most once per screen.
            if (_Closing) return;

            // The block panel stops further input while the exit runs.
            BlockPanel.SetActive(true);
            _Closing = true;

            if (_Context != null)
            {
                _Context.OnExit();
            }
        }

        // for ui
        public void CloseErrorBox()
        {
            // This is the only shown path that resumes the scanner after the "already used" error
            // box.
            ErrorBox.SetActive(false);
            SetPause(false);
        }

        public void SetPause(bool paused)
        {
            // The scanner is paused or resumed first.
            _Scanner.SetPause(paused);
            if (!paused)
            {
                // Resuming also removes the screen lock, so every path that calls SetPause(false)
                // clears it.
                StartCoroutine(ToggleScreenlock(false));
            }
        }
    }
}
