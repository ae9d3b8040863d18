/*
 * Central Flux store for the content: it reads the host app context on initialization, forwards
 * most dispatched actions to observers unchanged as events, and handles playlist unlocking itself.
 * Unlocks come from three paths: a code checked by the request manager, a purchase with 20 stars
 * from the host app, and a QR code passed in the app context at launch. Each of these paths ends
 * in UnlockPlaylist when it succeeds, which stamps the playlist's unlock time, saves through the
 * data manager and emits an unlock-success event. Playlist queries read the data manager's
 * playlist list, and the static GetText resolves localized strings through the translations asset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using MKExternal;
using TaltaZo;
using UnityEngine;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace EmojiMusic
{
    public class EmojiMusic_Store : FluxBaseMonoBehaviourStore<EmojiMusic_Store>
    {
        /// <summary>
        /// Read once in Initialize from the host interface; LaunchQRCodeUnlock reads its scanned QR
        /// code again later.
        /// </summary>
        public MKAppContextData AppContextData { get; private set; }


        private EmojiMusic_DataManager dataManager;
        private EmojiMusic_Playlist _currentPlaylist;

        public EmojiMusic_Playlist currentPlaylist
        {
            get
            {
                return _currentPlaylist;
            }
            set
            {
                _currentPlaylist = value;
            }
        }

        /// <summary>
        /// Set to the playlist index when a QR code opens the unlock screen.
        /// </summary>
        public int currentMusicIndex = 0;

        public EmojiMusic_Localization translations;


        protected override void Initialize()
        {
            Debug.Log("Initializing MKEmojiMusic");
            
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.Log("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "EmojiMusic";
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext.Invoke();

            dataManager = Singleton<EmojiMusic_DataManager>.instance;

            Debug.LogError("EMOJI QRCODE SCANNED [" + AppContextData.ScannedQRCode + "]");

            // A non-empty scanned QR code starts the QR unlock coroutine, which waits for playlist
            // data before acting.
            if (!string.IsNullOrEmpty(AppContextData.ScannedQRCode))
            {
                StartCoroutine(LaunchQRCodeUnlock(AppContextData.ScannedQRCode));
            }
        }
        

        public override void OnDispatch(IFluxAction action)
        {
            if (action is EmojiMusic_DatabaseEvt)
            {
                EmitChanges(action);
            }
            else if (action is EmojiMusic_AlbumPressed)
            {
                EmitChanges(action);
            }
            else if (action is EmojiMusic_PlayAlbum)
            {
                EmitChanges(action);
            }
            else if (action is EmojiMusic_MusicPressed)
            {
                EmitChanges(action);
            }
            else if (action is EmojiMusic_BackToMenuPressed)
            {
                EmitChanges(action);
            }
            else if (action is EmojiMusic_UnlockPlaylistSuccess)
            {
                EmitChanges(action);
            }
            else if (action is EmojiMusic_UnlockPlaylist)
            {
                EmojiMusic_UnlockPlaylist newAction = (EmojiMusic_UnlockPlaylist) action;

                // Both unlock kinds, code and stars, need connectivity; without it only the
                // connection message is shown.
                if (!Singleton<COM.EmojiMusic_InternetChecker>.instance.HasInternet)
                {
                    Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                        ErrorMessages.GetMessage(ErrorMessages.TITLE_UNLOCK_CONNECTION, ErrorMessages.CONTENT_UNLOCK_CONNECTION));
                }
                else
                {
                    if (newAction.wasCode)
                    {
                        // The handler is attached to the static event before the request starts,
                        // and it detaches itself when it runs, so each subscription handles one
                        // reply.
                        RequestManager.OnUnlockFinished += RequestManagerOnOnUnlockFinished;

                        MKAppContextData context = MKExternalInterface.Instance.GetAppContext.Invoke();
                        // The country argument joins the host country code and the app language
                        // code with an underscore, e.g. "DE" and "de" give "DE_de".
                        string countryCode = context.CountryCode + "_" + Macros.languageCode;
                        
                        Singleton<RequestManager>.instance.UnlockCode(newAction.code, newAction.playlistIndex,
                            context.DeviceUDID, countryCode, context.ParentID);
                    }
                    else
                    {
                        // A star unlock costs 20: the balance is checked first, 20 stars are spent
                        // with the reason "Playlist_Purchased" only when it reaches 20, and below
                        // that the unlock screen shows its star-count error.
                        if (MKExternalInterface.Instance.GetStars.Invoke() >= 20)
                        {
                            MKExternalInterface.Instance.UseStars.Invoke(20, "Playlist_Purchased");
                            MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "UnlockStars",
                                dataManager.GetPlaylistByIndex(newAction.playlistIndex).GetTrackingName());

                            UnlockPlaylistLocal(newAction.playlistIndex);
                        }
                        else
                        {
                            Singleton<UI.UnlockScreenController>.instance.ErrorStarCount();
                        }
                    }
                }
            }
            else if (action is EmojiMusic_TimesUp)
            {
                EmitChanges(action);
            }
        }

        /// <summary>
        /// Unlocks at the current UTC time, and when the host context has a parent ID above 0, also
        /// sends the playlist's tracklist ID and the unlock time as a Unix timestamp to the request
        /// manager. Code unlocks that match a playlist skip this method and pass the server's
        /// timestamp to UnlockPlaylist directly.
        /// </summary>
        public void UnlockPlaylistLocal(int index)
        {
            DateTime date = DateTime.Now.ToUniversalTime();
            UnlockPlaylist(index, date);

            if (MKExternalInterface.Instance.GetAppContext.Invoke().ParentID > 0)
            {
                Singleton<RequestManager>.instance.SetUserUnlockedPlaylist(
                    dataManager.GetPlaylistByIndex(index).tracklistID,
                    MKExternalInterface.Instance.GetAppContext.Invoke().ParentID, Macros.DateTimeToUnixTimestamp(date));

            }

        }

        private void RequestManagerOnOnUnlockFinished(object sender, EventArgs _args)
        {
            // Detaching first keeps this handler from running again for a later, unrelated unlock
            // reply.
            RequestManager.OnUnlockFinished -= RequestManagerOnOnUnlockFinished;

            RequestArgs args = (RequestArgs) _args;

            Debug.Log("Unlock Returned: " + args.success + " - " + args.code + " - " + _args);

            if (args.success)
            {
                DateTime time = Macros.UnixTimestampToDateTime(args.timestamp);

                int playlist_index = -1;

                Debug.LogError(args.playlistIndex + " a " + args.playlistCountryIds[0]);

                // The first of the returned country playlist IDs is matched against the data
                // manager's playlists; -1 means no match.
                playlist_index = dataManager.GetPlaylistIndex(args.playlistCountryIds[0].ToString());

                // With no match, a random still-locked playlist is unlocked through
                // UnlockPlaylistLocal, so it gets the local time and the parent report; if none is
                // locked, an error message is shown.
                if (playlist_index == -1)
                {
                    Debug.LogError("playlist id (" + playlist_index + ") doesn't match any country playlist list");
                    List<EmojiMusic_Playlist> playlists = dataManager.GetLockedPlaylists();
                    if (playlists.Count > 0)
                    {
                        int index = UnityEngine.Random.Range(0, playlists.Count);
                        int playlistIndex = dataManager.GetPlaylistIndex(playlists[index].tracklistID);

                        Debug.LogError("Unlocked Random Playlist: " + playlists[index].GetTrackingName());
                        UnlockPlaylistLocal(playlistIndex);
                    }
                    else
                    {
                        Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(ErrorMessages.GetMessage(
                        ErrorMessages.TITLE_PLAYLIST_ERROR, ErrorMessages.CONTENT_PLAYLIST_ERROR));
                    }
                }
                else
                {
                    
                    // A matched code uses the unlock time returned with the reply, converted from
                    // its Unix timestamp.
                    UnlockPlaylist(playlist_index, time);
                    MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "UnlockCode",
                        dataManager.GetPlaylistByIndex(playlist_index).GetTrackingName());
                }

            }
            else
            {

                // Failure replies are told apart by their status code: 490 and 491 also flag the
                // input field through ErrorInputCode, while 492 and any other code only show a
                // message and log analytics.
                switch (args.code)
                {
                    case 490:
                        Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                            ErrorMessages.GetMessage(ErrorMessages.TITLE_UNLOCK_INVALID,
                                ErrorMessages.CONTENT_UNLOCK_INVALID));
                        MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "Error", "Code Invalid",
                            args.code);
                        Singleton<UI.UnlockScreenController>.instance.ErrorInputCode();

                        break;

                    case 491:
                        Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                            ErrorMessages.GetMessage(ErrorMessages.TITLE_UNLOCK_USED,
                                ErrorMessages.CONTENT_UNLOCK_USED));
                        MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "Error",
                            "Code Already Used", args.code);
                        Singleton<UI.UnlockScreenController>.instance.ErrorInputCode();
                        break;

                    case 492:
                        Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                            ErrorMessages.GetMessage(ErrorMessages.TITLE_UNLOCK_TOOMANYATTEMPTS,
                                ErrorMessages.CONTENT_UNLOCK_TOOMANYATTEMPTS));
                        MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "Error",
                            "Code - Too Many Attempts", args.code);
                        break;

                    default:
                        Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                            ErrorMessages.GetMessage(ErrorMessages.TITLE_UNLOCK_OTHER,
                                ErrorMessages.CONTENT_UNLOCK_OTHER));
                        MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "Error", "Code Other",
                            args.code);
                        break;
                }
            }
        }

        /// <summary>
        /// The actions of this content are their own events: they are passed on as such.
        /// </summary>
        private void EmitChanges(IFluxAction action)
        {
            base.EmitChanges(action as IFluxEvent);
        }

        public override int FluxStoreID
        {
            get { return 1; }
        }

        public override IFluxDispatcher Dispatcher
        {
            get { return FluxDispatcher<EmojiMusic_Dispatcher>.Instance; }
        }
        
        public int GetPlaylistCount()
        {
            return dataManager.data.playlists.Count;
        }

        /// <summary>
        /// An out-of-range index, e.g. -1 or a value equal to the count, gives null instead of
        /// throwing.
        /// </summary>
        public EmojiMusic_Playlist GetPlaylistByIndex(int index)
        {
            if (index < 0 || index >= dataManager.data.playlists.Count)
            {
                return null;
            }

            return dataManager.data.playlists[index];
        }

        /// <summary>
        /// Matches by tracklist ID, not by reference, and returns 0 when no playlist matches.
        /// </summary>
        public int GetPlaylistIndex(EmojiMusic_Playlist playlist)
        {
            for (int i = 0; i < dataManager.data.playlists.Count; i++)
            {
                if (dataManager.data.playlists[i].tracklistID == playlist.tracklistID)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// An out-of-range index counts as locked.
        /// </summary>
        public bool IsPlaylistUnlocked(int index)
        {
            if (index < 0 || index >= dataManager.data.playlists.Count)
            {
                return false;
            }

            return dataManager.data.playlists[index].IsUnlocked();
        }

        private int UnlockPlaylist(int _playlistIndex, DateTime _unlockTime)
        {

            // The unlock time is set and saved before the success event is emitted, so observers
            // that react to the event see the saved state.
            dataManager.GetPlaylistByIndex(_playlistIndex).SetTime(_unlockTime);
            dataManager.SaveData();

            EmitChanges(new EmojiMusic_UnlockPlaylistSuccess() {playlistIndex = _playlistIndex});

            return _playlistIndex;

        }
        
        /// <summary>
        /// Polls once a second until the data manager exists and has data, then handles the code in
        /// one of three ways. A current code is sent to the server with the country argument. An
        /// unused old code waits 2 seconds, unlocks a random locked playlist locally and is
        /// recorded as used. Any other code shows the already-used message, but only when it is
        /// recorded as used.
        /// </summary>
        private IEnumerator LaunchQRCodeUnlock(string code)
        {
            // Start of the 3 second minimum delay before the unlock screen appears;
            // RequestManagerOnQrCodeFinished measures the elapsed time from here.
            qrcodeStartTime = DateTime.Now;
            while(dataManager == null || !dataManager.HasData())
            {
                yield return new WaitForSeconds(1);
            }

            if (Macros.QrCodes.Contains(code))
            {
                RequestManager.OnQrCodeFinished += RequestManagerOnQrCodeFinished;

                // fetch country code for unlocking
                string countryCode = MKExternalInterface.Instance.GetAppContext.Invoke().CountryCode + "_" + Macros.languageCode;
                
                Singleton<RequestManager>.instance.CheckQrCode(code, countryCode);
            }
            else if (Macros.QrCodes_old.Contains(code) && !dataManager.IsQRCodeUsed(code))
            {
                Debug.Log("Old Code Found");
                yield return new WaitForSeconds(2);

                List<EmojiMusic_Playlist> playlists = dataManager.GetLockedPlaylists();
                if (playlists.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, playlists.Count);
                    int playlistIndex = dataManager.GetPlaylistIndex(playlists[index].tracklistID);

                    Debug.LogError("Unlocked Random Playlist: " + playlists[index].GetTrackingName());
                    
                    // The code is recorded before the unlock, so a second scan of the same old
                    // code falls into the last branch.
                    dataManager.AddToUsedQRCodes(AppContextData.ScannedQRCode);
                    
                    MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "Old QRCode Used", playlists[index].GetTrackingName());

                    UnlockPlaylistLocal(playlistIndex);
                }
                else
                {
                    Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(ErrorMessages.GetMessage(
                        ErrorMessages.TITLE_PLAYLIST_ERROR, ErrorMessages.CONTENT_PLAYLIST_ERROR));
                }
                
                
            }
            else
            {
                Debug.LogError("QrCode " + AppContextData.ScannedQRCode + " Not Available");
                if (dataManager.IsQRCodeUsed(code))
                {
                    Singleton<UI.EmojiMusic_MessageBox>.instance.ShowMessageAsync(
                        ErrorMessages.GetMessage(ErrorMessages.TITLE_UNLOCK_USED, ErrorMessages.CONTENT_UNLOCK_USED));
                }
            }
        }

        private void RequestManagerOnQrCodeFinished(object sender, EventArgs e)
        {
            RequestManager.OnQrCodeFinished -= RequestManagerOnQrCodeFinished;
            RequestArgs args = (RequestArgs) e;
            string playlistID = args.playlistID;
            int playlistIndex = dataManager.GetPlaylistIndex(playlistID);
        
            // -1 (no such playlist) opens no unlock screen.
            if (playlistIndex >= 0)
            {
                // Remaining delay so the unlock screen opens no sooner than 3 seconds after the
                // scan began, e.g. 1200 ms elapsed gives (3000 - 1200) / 1000 = 1.8 s, while 3500
                // ms elapsed gives -0.5, which is clamped to 0.
                float time = (float) (3000 - (DateTime.Now - qrcodeStartTime).TotalMilliseconds) / 1000;
                StartCoroutine(LaunchUnlockScreenDelayed(playlistIndex, time > 0? time:0));
            }
        }

        private DateTime qrcodeStartTime = DateTime.Now;

        private IEnumerator LaunchUnlockScreenDelayed(int playlistIndex, float time = 2)
        {
            yield return new WaitForSeconds(time);
            currentMusicIndex = playlistIndex;
            // The unlock screen is opened through an album-press event flagged as a QR code,
            // emitted straight to observers rather than dispatched.
            EmitChanges(new EmojiMusic_AlbumPressed() { playlistIndex = playlistIndex, isQrCode = true });
        }

        #region Translations

        /// <summary>
        /// Looks a key up in the host app's language, then in the "en" table when the value is
        /// missing or empty, and returns "" if neither has it. GetLocalization already returns "en"
        /// for an unknown language, so both a missing language and a missing key end in English
        /// text.
        /// </summary>
        public static string GetText(string key)
        {
            EmojiMusic_LocalizationData localization =
                FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.translations.GetLocalization(
                    MKExternalInterface.Instance.GetAppContext.Invoke().LanguageCode);
            
            string text = string.Empty;
            if (localization == null)
            {
                return "";
            }

            localization.TryGetValue(key, out text);

            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.translations.GetLocalization("en").TryGetValue(key, out text))
            {
                return text;
            }

            return "";
        }
        #endregion

        void Start()
        {

            // Stops the device screen from going to sleep.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// The "temp" file in the music folder is deleted when the app loses focus and again on
        /// quit, the same step taken on return to the menu; any exception is ignored.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                try
                {
                    System.IO.File.Delete(System.IO.Path.Combine(EmojiMusic_DataManager.musicFolder, "temp"));
                }
                catch (Exception)
                {
                }
            }
        }

        void OnApplicationQuit()
        {
            try
            {
                System.IO.File.Delete(System.IO.Path.Combine(EmojiMusic_DataManager.musicFolder, "temp"));
            }
            catch (Exception)
            {
            }
        }
    }
}
