/*
 * Keeps the app's playlist data on disk and fills it from the network through a chain of request
 * callbacks. Start sets the region codes and folders, then Initialize loads saved data and logs
 * in. A successful login requests playlists; that handler stores and saves them, then walks the
 * playlists with LoadTracklistAll, fetching tracklists one at a time for unlocked ones. When the
 * parent ID is positive, server unlock times are merged in as well. Each handler subscribes to a
 * static RequestManager event just before its request and removes itself in the callback, and
 * saves go to a per-user file when a parent ID is known, otherwise to a shared per-region file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using EMComm = EmojiMusic.COM;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;


namespace EmojiMusic
{
	public class EmojiMusic_DataManager : TaltaZo.Singleton<EmojiMusic_DataManager>
	{
		/// <summary>
		/// The loaded persistent state; every save and lookup goes through it, and LoadData leaves
		/// it non-null once Initialize has run.
		/// </summary>
		public EmojiMusic_PersistentData data;		

        
		/// <summary>
		/// Static so other classes such as the player can reach musicFolder; all of these are set
		/// in InitializeDirectories, which Start calls.
		/// </summary>
		public static string baseFolder;
		public static string musicFolder;
		public static string artworkFolder;
		public static string dataFile;
		/// <summary>
		/// Empty when no per-user file applies; LoadData and SaveData branch on that.
		/// </summary>
		public static string dataFileUser;
		
		/// <summary>
		/// Searched by sprite name in GetDefaultArtWork.
		/// </summary>
		public List<Sprite> defaultPlaylistArtwork;
		public Sprite defaultArtwork;

		/// <summary>
		/// Cursor for the LoadTracklistAll walk, shared between it and its tracklist callback.
		/// </summary>
		int idxTemp;
        /// <summary>
        /// Position of the next track to download in the playlist at playlistDownloadIndex; only
        /// the finish handler advances it.
        /// </summary>
        int trackDownloadIndex;
        int playlistDownloadIndex;

        /// <summary>
        /// Data must be loaded before the login chain can store playlists into it; the retry after
        /// a failed login passes 5f instead of 0f.
        /// </summary>
        void Initialize ()
		{
			LoadData ();
			RequestManager.OnLoginFinished += RequestManagerOnLoginFinished;
			TaltaZo.Singleton<RequestManager>.instance.Login (0f);
		}

		void InitializeDirectories ()
		{
			baseFolder = MKExternal.MKExternalInterface.Instance.GetAppContext ().ContentSavePath;
			musicFolder = Path.Combine (baseFolder, "music");
			artworkFolder = Path.Combine (baseFolder, "images");
            // Example: territory RS and language en give data_RS_en under the base folder.
            dataFile = Path.Combine (baseFolder, "data_" + Macros.territoryCode + "_" + Macros.languageCode);

            dataFileUser = "";
            try
            {
                // With parent ID 42 this becomes data_42_RS_en; an ID of -1, or an exception from
                // the context, leaves the user file empty so only the shared file is used.
                int _parentID = MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID;
                if (_parentID != -1)
                {
                    dataFileUser = Path.Combine(baseFolder, "data_" + _parentID + "_" + Macros.territoryCode + "_" + Macros.languageCode);
                }
            } catch (Exception) {
                dataFileUser = "";
            }

			// Folders are created here, before any download or temp file writes into them.
			if (Directory.Exists (baseFolder) == false) {
				Directory.CreateDirectory (baseFolder);
			}
			if (Directory.Exists (musicFolder) == false) {
				Directory.CreateDirectory (musicFolder);
			}
			if (Directory.Exists (artworkFolder) == false) {
				Directory.CreateDirectory (artworkFolder);
			}			
		}
		
		// Tracklist
		public void LoadTracklist (int index)
		{
			// Subscribed just before the request; the handler removes itself when the result
			// arrives.
			RequestManager.OnTracklistFinished += RequestManagerOnOnTracklistFinished;
			TaltaZo.Singleton<RequestManager>.instance.GetTracklist (data.playlists [index].tracklistID ?? "");
			// The artwork download starts alongside the tracklist request, not after it.
			TaltaZo.Singleton<EmojiMusic_ContentManager>.instance.DownloadImage (data.playlists [index].GetImageURL (), data.playlists [index].GetImageLocalPath ());
		}

		public void LoadTracklistAll (int index)
		{
			// Stored so the callback knows which playlist to move past.
			idxTemp = index;
		
			// Artwork is fetched for every playlist visited, locked or not.
			TaltaZo.Singleton<EmojiMusic_ContentManager>.instance.DownloadImage (data.playlists [index].GetImageURL (), data.playlists [index].GetImageLocalPath ());

			// Locked playlists get no request and the walk recurses straight to the next one; with
			// playlists [locked, unlocked], index 0 is skipped and index 1 is requested. If the
			// last one is locked, the walk ends with nothing pending.
			if (!data.playlists[index].IsUnlocked())
			{
				idxTemp++;
				if (idxTemp < GetPlaylists().Count)
				{
					LoadTracklistAll(idxTemp);
					return;
				}
				
			} else {
				RequestManager.OnTracklistFinished += RequestManagerOnOnTracklistFinished_All;
				TaltaZo.Singleton<RequestManager>.instance.GetTracklist (data.playlists [index].tracklistID ?? "");
			}

		}

		/// <summary>
		/// Second half of the LoadTracklistAll loop: it stores one tracklist, then advances idxTemp
		/// and asks for the next, so tracklist requests run strictly one after another.
		/// </summary>
		void RequestManagerOnOnTracklistFinished_All (object sender, EventArgs eventArgs)
		{
			RequestArgs e = (RequestArgs)eventArgs;
			if (e.success) {

                EMComm.Tracklist.RootObject _tracklist = e.tracklist;
                if (_tracklist != null && _tracklist.result != null && _tracklist.result.item != null && _tracklist.result.item.playlist != null)
                {
                    // The target playlist is found by the id inside the response, not by idxTemp.
                    data.GetPlaylist(_tracklist.result.item.playlist.id).UpdateTracks(_tracklist.result.item.playlist, e.playlistID);
                }
                SaveData();
                FluxUnity.FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_DatabaseEvt(true, EmojiMusic_DatabaseEvt.TYPE.NONE));

			} else {
				Debug.Log ("Error on PlaylistFinished");
			}

			// Removed before LoadTracklistAll re-adds it, so only one subscription is live at a
			// time.
			RequestManager.OnTracklistFinished -= RequestManagerOnOnTracklistFinished_All;

			// Also advances after a failure, so one bad tracklist does not stop the walk.
			idxTemp++;
			if (idxTemp < GetPlaylists().Count)
			{
				LoadTracklistAll(idxTemp);
			}
		}

		/// <summary>
		/// The tracklist walk starts at index 0 only after the new playlists are merged and saved.
		/// </summary>
		void ProcessPlaylists (EMComm.Playlists.RootObject playlist)
		{
			data.AddPlaylists (playlist);
			SaveData ();
			TaltaZo.Singleton<EmojiMusic_DataManager>.instance.LoadTracklistAll (0);
		}

		// Request

		void RequestManagerOnLoginFinished (object sender, EventArgs eventArgs)
		{
			RequestArgs e = (RequestArgs)eventArgs;
			// Unsubscribed first so the retry below leaves exactly one subscription.
			RequestManager.OnLoginFinished -= RequestManagerOnLoginFinished;
			if (e.success) {                

                // Analytics exceptions are swallowed so they cannot break the login chain.
                try
                {
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM Login Success", "", e.code);
                }
                catch
                {
                }
                
                RequestManager.OnPlaylistFinished += RequestManagerOnPlaylistFinished;
				TaltaZo.Singleton<RequestManager>.instance.GetPlaylist ();
			} else {

                try
                {
                    // An error code of -1 is not sent to analytics.
                    if (e.code != -1)
                    {
                        MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM Login Error", e.message, e.code);
                    }
                }
                catch
                {

                }
                
                // The failure is broadcast and login is retried; this loops until a login succeeds
                // or OnDestroy removes the handler.
                FluxUnity.FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch (new EmojiMusic_DatabaseEvt (false, EmojiMusic_DatabaseEvt.TYPE.LOGIN));
                RequestManager.OnLoginFinished += RequestManagerOnLoginFinished;
				TaltaZo.Singleton<RequestManager>.instance.Login (5f);
			}
		}

		/// <summary>
		/// Merges server unlock records into local data. A record applies only when its timestamp
		/// is later than the local unlock time and it lies within Macros.MAX_TIME of now; if
		/// MAX_TIME were 24 hours and the unlock 30 hours ago, _result is negative and the record
		/// is skipped.
		/// </summary>
		void RequestManagerGetUserPlaylist(object sender, EventArgs eventArgs)
		{
			RequestArgs e = (RequestArgs)eventArgs;
			Debug.Log("Getting User Playlist finished" + e.success);
			if (e.success)
			{
				foreach (EMComm.GetUserPlayList.UnlockedPlaylist _item in e.userUnlockedPlaylist.unlocked_playlists)
                {
					DateTime _validTime = Macros.UnixTimestampToDateTime(Convert.ToDouble(_item.timestamp));
					// Records are matched by tracklist ID; unknown IDs are ignored.
					EmojiMusic_Playlist _playlist = data.GetPlaylistTracklistId(_item.playlist_id);
                    if (_playlist != null && DateTime.Compare(_playlist.unlockedTime, _validTime) < 0)
                    {
                        TimeSpan _diff = (DateTime.Now.ToUniversalTime()).Subtract(_validTime);
                        TimeSpan _result = Macros.MAX_TIME.Subtract(_diff);
                        if (_result.TotalMilliseconds > 0)
                        {
                            data.GetPlaylistTracklistId(_item.playlist_id)?.SetTime(_validTime);
						    // Data is saved once per applied record.
						    SaveData();
                        }
                    }
				}
			}
			RequestManager.OnGetUserPlayList -= RequestManagerGetUserPlaylist;
		}

		void RequestManagerOnPlaylistFinished (object sender, EventArgs eventArgs)
		{
			RequestArgs e = (RequestArgs)eventArgs;
			if (e.success) {

                try
                {
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM Playlist Success", "", e.code);
                }
                catch
                {
                
                }

                // An empty list means nothing is offered for the region: once the user dismisses
                // the message, local playlists are cleared and the app closes, and no tracklist
                // walk starts.
                if (e.playlist.result.list.count == 0)
                {
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "Error", "Region Not Supported (" + Macros.territoryCode + ")", 0);
                    EmojiMusic.UI.EmojiMusic_MessageBox.instance.ShowMessageAsync("Error", "No Playlist Available for the selected Region/Language", false, delegate(object payload) {
                        data.playlists.Clear();       
                        MKExternal.MKExternalInterface.Instance.CloseExternalApp();
                    }, null);
                }
                else
                {
                    // The success event goes out after the tracklist walk has been started, not
                    // after it completes.
                    ProcessPlaylists(e.playlist);
                    FluxUnity.FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_DatabaseEvt(true, EmojiMusic_DatabaseEvt.TYPE.NONE));
                }

			} else 
            {

                try
                {
                    if (e.code != -1)
                    {
                        MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM Playlist Error", e.message, e.code);
                    }
                }
                catch
                {

                }

				Debug.Log ("Error on PlaylistFinished");
                FluxUnity.FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_DatabaseEvt(false, EmojiMusic_DatabaseEvt.TYPE.PLAYLIST));
			}

			// Removed on every path before the unlock request below.
			RequestManager.OnPlaylistFinished -= RequestManagerOnPlaylistFinished;

            // Only a positive parent ID fetches server unlocks, and this runs whether or not the
            // playlists loaded.
            if (MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID > 0)
            {
                RequestManager.OnGetUserPlayList += RequestManagerGetUserPlaylist;
                TaltaZo.Singleton<RequestManager>.instance.GetUserUnlockedPlaylist();
            }
		}

		/// <summary>
		/// Handler for a single LoadTracklist call; unlike the walk's handler it dispatches the
		/// TRACKLIST event type.
		/// </summary>
		void RequestManagerOnOnTracklistFinished (object sender, EventArgs eventArgs)
		{
			RequestArgs e = (RequestArgs)eventArgs;
			Debug.Log ("TrackList Finished: " + e.success);

			if (e.success) {

                try
                {
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM Tracklist Success", "", e.code);
                }
                catch
                {

                }

                EMComm.Tracklist.RootObject _tracklist = e.tracklist;
                if (_tracklist != null && _tracklist.result != null && _tracklist.result.item != null && _tracklist.result.item.playlist != null)
                {
                    Debug.Log("Playlist: " + _tracklist.result.item.playlist.title + " - " + _tracklist.result.item.playlist.tracks.Count);
                    data.GetPlaylist(_tracklist.result.item.playlist.id).UpdateTracks(_tracklist.result.item.playlist, e.playlistID);
                }
                SaveData();
                
                FluxUnity.FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_DatabaseEvt(true, EmojiMusic_DatabaseEvt.TYPE.TRACKLIST));
			} else {
                try
                {
                    if (e.code != -1)
                    {
                        MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM Tracklist Error", e.message, e.code);
                    }
                }
                catch
                {

                }
                

                // On an expired token only a new login is sent; the tracklist is not requested
                // again here.
                if (e.message.Contains("expired_token"))
                {
                    // Call Login
                    TaltaZo.Singleton<RequestManager>.instance.Login(0f);
                }


				Debug.Log ("Error on PlaylistFinished");
                
			}

			RequestManager.OnTracklistFinished -= RequestManagerOnOnTracklistFinished;
		}

        /// <summary>
        /// Downloads the playlist at playlistDownloadIndex one track per round trip, starting at
        /// trackDownloadIndex; each finished file calls back here with the index advanced. Neither
        /// index is reset here, and both start at zero.
        /// </summary>
        public void DownloadPlaylist ()
        {
            // Once past the last track no request is made, and no handler is left subscribed.
            if(trackDownloadIndex < data.playlists[playlistDownloadIndex].tracks.Count)
            {
                RequestManager.OnDownloadTrackListFinished += RequestManagerOnOnDownloadTrackListFinished;
                // The track is named by its sevenDigitalTrackIdentifier together with the region
                // and language codes.
                TaltaZo.Singleton<RequestManager>.instance.DownloadTrackList(Macros.territoryCode, Macros.languageCode, data.playlists[playlistDownloadIndex].tracklistID,data.playlists[playlistDownloadIndex].tracks[trackDownloadIndex].track.sevenDigitalTrackIdentifier);                    
			}
        }

		void RequestManagerOnOnDownloadTrackListFinished (object sender, EventArgs eventArgs)
		{
			RequestArgs e = (RequestArgs)eventArgs;
			Debug.Log ("DownloadList Finished: " + e.success);
			
			// Removed before branching, so a failure ends the chain with no handler left and the
			// index unchanged.
			RequestManager.OnDownloadTrackListFinished -= RequestManagerOnOnDownloadTrackListFinished;
			if (e.success) {

                try
                {
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM DownloadTracklist Success", "", e.code);
                }
                catch
                {

                }
                
                // Both content events are added per track and removed together in the finish
                // handler.
                EmojiMusic_ContentManager.OnDownloadFinish += EmojiMusicContentManagerOnOnDownloadFinish;   
				EmojiMusic_ContentManager.OnDownloading += EmojiMusicContentManagerOnOnDownloading;
                
				// The audio URL from the response is saved to the track's local path.
				TaltaZo.Singleton<EmojiMusic_ContentManager>.instance.DownloadMusic (e.download.result.track.audioUrl, data.playlists[playlistDownloadIndex].tracks[trackDownloadIndex].GetTrackLocalPath());
			}
			else {
                try
                {
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("EmojiMusic", "API UM DownloadTracklist Error", e.message, e.code);
                }
                catch
                {

                }
            }               
		}

		void EmojiMusicContentManagerOnOnDownloading (object sender, EventArgs e)
		{
			Debug.Log (trackDownloadIndex + " - " + ((ContentManagerArgs)e).progress);
		}

		void EmojiMusicContentManagerOnOnDownloadFinish (object sender, EventArgs e)
		{
			// Unsubscribing before DownloadPlaylist keeps a single subscription per track.
			EmojiMusic_ContentManager.OnDownloadFinish -= EmojiMusicContentManagerOnOnDownloadFinish;
			EmojiMusic_ContentManager.OnDownloading -= EmojiMusicContentManagerOnOnDownloading;
            trackDownloadIndex++;
            DownloadPlaylist();
			
		}

		/// <summary>
		/// Returns the first sprite whose name matches, or null when none does.
		/// </summary>
		public static Sprite GetDefaultArtWork (string imageName)
		{
			for (int i = 0; i < TaltaZo.Singleton<EmojiMusic_DataManager>.instance.defaultPlaylistArtwork.Count; i++) {
				if (TaltaZo.Singleton<EmojiMusic_DataManager>.instance.defaultPlaylistArtwork [i].name == imageName) {
					return TaltaZo.Singleton<EmojiMusic_DataManager>.instance.defaultPlaylistArtwork [i];
				}
			}
			return null;
        }

        // Data Management
        void LoadData()
        {
            // Tries the per-user file, then the shared region file, then fresh empty data; if the
            // user file loaded and the shared file exists, unlocks from the shared file are merged
            // in.
            data = TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(dataFileUser);
            if (data == null)
            {
                data = TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(dataFile);
                if (data == null)
                    data = new EmojiMusic_PersistentData();
            } else
            {
                if (File.Exists(dataFile))
                    MigrateData();
            }
        }

        void MigrateData ()
            {
                EmojiMusic_PersistentData _data = TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(dataFile);
                
                // Runs only when the shared file has no owner yet (empty tempUserID) or belongs to
                // this parent ID.
                if (_data != null && 
                (_data.tempUserID == "" || _data.tempUserID.CompareTo(MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID.ToString()) == 0)
                ) 
                    {
                    bool _save = false;
                    foreach (EmojiMusic_Playlist _playlist in _data.playlists)
                    {
                        // Only unlocked playlists from the shared file are carried over.
                        if (_playlist.IsUnlocked())
                        {
                            EmojiMusic_Playlist _playlistCurrent = data.GetPlaylistTracklistId(_playlist.tracklistID);
                            if (_playlistCurrent != null)
                            {
                                _playlistCurrent.IsUnlocked();
                                // A later shared unlock time wins: it is copied locally and
                                // reported to the server.
                                if (_playlistCurrent.unlockedTime < _playlist.unlockedTime)
                                {
                                    Debug.Log("Update Playlist for recent Time");
                                    _playlistCurrent.unlockedTime = _playlist.unlockedTime;
                                    TaltaZo.Singleton<RequestManager>.instance.SetUserUnlockedPlaylist(_playlist.tracklistID, MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID, Macros.DateTimeToUnixTimestamp(_playlist.unlockedTime));
                                    _save = true;
                                }
                            }
                            else
                            {
                                // A playlist missing locally is still reported to the server but
                                // is not added to local data.
                                TaltaZo.Singleton<RequestManager>.instance.SetUserUnlockedPlaylist(_playlist.tracklistID, MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID, Macros.DateTimeToUnixTimestamp(_playlist.unlockedTime));
                            }
                        }
                    }
                    
                    // After a change only the user data is saved; otherwise the shared file is
                    // stamped with this parent ID, so later migrations by other parent IDs skip
                    // it.
                    if (_save)
                    {
                        SaveData();
                    }
                    else
                    {
                        _data.tempUserID = MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID.ToString();
                        TaltaZo.MyJSON.SaveInfoBytes<EmojiMusic_PersistentData>(_data, dataFile);
                    }
                }
            }
        
        /// <summary>
        /// With a user file, data is stamped with the parent ID, written there, and mirrored to the
        /// shared file only when that file has the same owner; without one it goes to the shared
        /// file.
        /// </summary>
        public void SaveData ()
        {
            if (data != null)
			{
                if (dataFileUser != "")
                {
                    data.tempUserID = MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID.ToString();
                    TaltaZo.MyJSON.SaveInfoBytes<EmojiMusic_PersistentData>(data, dataFileUser);
                    SaveDataGuestFallback();
                }
                else
                {
                    TaltaZo.MyJSON.SaveInfoBytes<EmojiMusic_PersistentData>(data, dataFile);
                }
            }
        }

        void SaveDataGuestFallback()
        {
            // The shared file is loaded on each such save just to compare its owner.
            if (File.Exists(dataFile)
                && TaltaZo.MyJSON.LoadInfoBytes<EmojiMusic_PersistentData>(dataFile).tempUserID == MKExternal.MKExternalInterface.Instance.GetAppContext().ParentID.ToString())
            {
                TaltaZo.MyJSON.SaveInfoBytes<EmojiMusic_PersistentData>(data, dataFile);
            }

        }

		/// <summary>
		/// False when nothing is loaded or there are no playlists; the getters below then return
		/// null rather than an empty list.
		/// </summary>
		public bool HasData ()
		{
			return (data != null && data.GetPlaylistCount () > 0);
		}

		public List<EmojiMusic_Playlist> GetPlaylists ()
		{
			if (!HasData ()) {
				return null;
			}
			return data.playlists;
		}

		public List<EmojiMusic_Playlist> GetLockedPlaylists ()
		{
			if (!HasData ()) {
				return null;
			}

			// A new list on each call, holding the same playlist objects as data.
			List<EmojiMusic_Playlist> _playlists = new List<EmojiMusic_Playlist> ();

			for (int i = 0; i < data.playlists.Count; i++) {

				if (!data.playlists[i].IsUnlocked()) {
					_playlists.Add(data.playlists[i]);
				}
			}
			return _playlists;
		}

		public List<EmojiMusic_Playlist> GetUnLockedPlaylists ()
		{
			if (!HasData ()) {
				return null;
			}

			List<EmojiMusic_Playlist> _playlists = new List<EmojiMusic_Playlist> ();

			for (int i = 0; i < data.playlists.Count; i++) {

				if (data.playlists[i].IsUnlocked()) {
					_playlists.Add(data.playlists[i]);
				}
			}
			return _playlists;
		}

        /// <summary>
        /// Compares tracklistID rather than list position; returns the first match or null.
        /// </summary>
        public EmojiMusic_Playlist GetPlaylistByID (string id)
        {
            List<EmojiMusic_Playlist> playlist = GetPlaylists();
            for (int i = 0; i < playlist.Count; i++)
            {
                if (playlist[i].tracklistID == id)
                {
                    return playlist[i];
                }
            }

            return null;
        }
		public EmojiMusic_Playlist GetPlaylistByIndex (int index)
		{
			if (!HasData () || index < 0 || index >= data.GetPlaylistCount ()) {
				return null;
			}
			return data.playlists [index];
		}
        /// <summary>
        /// Returns -1 when no tracklistID matches.
        /// </summary>
        public int GetPlaylistIndex (string id)
        {
            List<EmojiMusic_Playlist> playlist = GetPlaylists();
            for (int i = 0; i < playlist.Count; i++)
            {
                if (playlist[i].tracklistID == id)
                {
                    return i;
                }
            }

            return -1;
        }

        public bool IsPlaylistOffline (int index)
		{
			EmojiMusic_Playlist _playlist = GetPlaylistByIndex (index);
			if (_playlist != null) {
				return _playlist.IsAvalilableOffline();
			}
			return false;
		}

		/// <summary>
		/// Reads from the store's current playlist, not from data.
		/// </summary>
		public EmojiMusic_Track GetTrack (int indexOnPlaylist)
		{
			if (EmojiMusic_Store.Instance.currentPlaylist != null) {
				return EmojiMusic_Store.Instance.currentPlaylist.GetTrack (indexOnPlaylist);
			}
			return null;
		}

        public void AddToUsedQRCodes(string code)
        {
            data.usedQrCodes.Add(code);
        }
        public bool IsQRCodeUsed(string code)
        {
            return data.usedQrCodes.Contains(code);
        }

        // Use this for initialization
        void Start ()
        {
			// Without an external context, a tester bridge is set up so the rest of Start can run.
			if (MKExternal.MKExternalInterface.Instance.GetAppContext == null) {
				Debug.LogError ("Interface is null. Setting up debug bridge!");
				MKInterfaceTester.Instance.SaveFolder = "EmojiMusic";
				MKInterfaceTester.Instance.Initialize ();
			}
			Macros.territoryCode = MKExternal.MKExternalInterface.Instance.GetAppContext ().CountryCode;
			// A few country codes are remapped to another region's code before paths and requests
			// use them; the language is fixed to en.
			if (Macros.territoryCode.ToUpper () == "XK") {Macros.territoryCode = "RS";}
			if (Macros.territoryCode.ToUpper () == "GP") {Macros.territoryCode = "MQ";}
			if (Macros.territoryCode.ToUpper () == "LU") {Macros.territoryCode = "BE";}
			if (Macros.territoryCode.ToUpper () == "CY") {Macros.territoryCode = "GR";}
			Macros.languageCode = "en";
			// Directories come before Initialize because LoadData reads the file paths set there.
			InitializeDirectories ();
			Initialize ();
        }		

		// The request events are static: a handler left on them by this scene's copy would answer the
		// next copy's requests (a failed login retries forever) and stop the later handlers with its error.
		void OnDestroy ()
		{
			RequestManager.OnLoginFinished -= RequestManagerOnLoginFinished;
			RequestManager.OnPlaylistFinished -= RequestManagerOnPlaylistFinished;
			RequestManager.OnGetUserPlayList -= RequestManagerGetUserPlaylist;
			RequestManager.OnTracklistFinished -= RequestManagerOnOnTracklistFinished;
			RequestManager.OnTracklistFinished -= RequestManagerOnOnTracklistFinished_All;
			RequestManager.OnDownloadTrackListFinished -= RequestManagerOnOnDownloadTrackListFinished;
			EmojiMusic_ContentManager.OnDownloadFinish -= EmojiMusicContentManagerOnOnDownloadFinish;
			EmojiMusic_ContentManager.OnDownloading -= EmojiMusicContentManagerOnOnDownloading;
		}
	}
}
