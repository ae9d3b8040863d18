/*
 * Drives the player screen for the store's current playlist: it builds a vertical row of track
 * cards, turns store events into playback, and reports each track that ends or stops to logging
 * and analytics. InitializeInfo sets the title, cover and timer, then runs Init, which rebuilds
 * the cards and after 2 seconds dispatches a press for track 0. Refresh handles that press by
 * playing the track, or by showing an offline message when there is no connection and no offline
 * copy. Next, previous and natural track ends all dispatch the same press event with a wrapped
 * index. The handlers added to the static player events in Start are removed again in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FluxUnity;
using UnityEngine.UI;
using TMPro;
using UnityEngine.UI.ScrollSnaps;
using EmojiMusic.UI;
using EmojiMusic.COM;
using System;

namespace EmojiMusic {
	public class EmojiMusic_PlayerRenderer : FluxBaseRenderer {
		[SerializeField]
		private GameObject musicPrefab = null;

		public DirectionalScrollSnap scroller;

		/// <summary>
		/// Cards repeat the tracklist to fill the row, so card i shows track i only for i below the
		/// track count.
		/// </summary>
		List<MusicCardElem> musicGO = new List<MusicCardElem>();

		public EmojiMusic_Player player;
		public TextMeshProUGUI text_AlbumName;
		public Image image_AlbumCover;
		public Button button_Back;
		public Button button_PlayPause;
		/// <summary>
		/// Taken from the play and pause button in InitializeUICallbacks, so it is null until Start
		/// has run.
		/// </summary>
		private Animator animator_PlayPause;
		public Button button_Next;
		public Button button_Previous;
		public Button button_Repeat;
		public Slider slider_Progress;
		public GameObject backgroundBars;

		public TimerElem timerElem;

		private EmojiMusic_PlaylistDatabase database;

		private bool hasInitialized = false, isClosing = false, initHack = false;

		/// <summary>
		/// Realtime value from the most recent OnEnable. OnDisable uses it to report how long the
		/// screen was open.
		/// </summary>
		private float startTime;

		void InitializeUICallbacks()
		{
			button_Back.onClick.AddListener(BackButtonPressed);
			animator_PlayPause = button_PlayPause.gameObject.GetComponent<Animator>();
			EmojiMusic_Player.onPlay += EmojiMusicPlayerOnPlay;
			EmojiMusic_Player.onEnd += EmojiMusicPlayerOnEnd;
			EmojiMusic_Player.onStop += EmojiMusicPlayerOnStop;
			EmojiMusic_Player.onStopAbrupt += EmojiMusicPlayerOnStopAbrupt;
		}

		public void InitializeInfo() {
			text_AlbumName.text = FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.GetName();

			timerElem.StartTimer(1.0f, 0);

			TaltaZo.Singleton<EmojiMusic_ContentManager>.instance.SetImage(FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist, image_AlbumCover);

			StartCoroutine(Init());
		}

		/// <summary>
		/// Each step waits one frame: first for old cards to be destroyed, then for the layout
		/// group to place the new ones, and then for the scroller to update before it jumps to the
		/// first card.
		/// </summary>
		private IEnumerator Init() {
			yield return new WaitForEndOfFrame();

			foreach (Transform child in scroller.gameObject.transform.GetChild(0)) {
				UnityEngine.Object.Destroy(child.gameObject);
			}

			scroller.transform.GetChild(0).gameObject.GetComponent<VerticalLayoutGroup>().enabled = true;

			yield return new WaitForEndOfFrame();
			// Playback restarts at the first track on every rebuild.
			FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex = 0;

			musicGO.Clear();

			// Adds whole passes of the tracklist until there are at least 14 cards. With 5 tracks
			// that gives 15 cards. With no tracks one empty pass runs and the loop stops.
			do {
				for (int i = 0; i < FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.tracks.Count; i++) {
					var go = Instantiate(musicPrefab, scroller.gameObject.transform.GetChild(0), false);
					MusicCardElem obj = go.GetComponent<MusicCardElem>();

					obj.SetRenderer(this);
					obj.SetMusicInfo(FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist, i);

					musicGO.Add(obj);
				}
			} while (musicGO.Count < 14 && FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.tracks.Count > 0);

			yield return new WaitForEndOfFrame();

			// The layout group is turned off after placement so that the snap scroller can move
			// the cards.
			scroller.transform.GetChild(0).gameObject.GetComponent<VerticalLayoutGroup>().enabled = false;

			scroller.UpdateLayout();

			yield return new WaitForEndOfFrame();
			scroller.JumpToSnapIndex(0);
			scroller.UpdateLayout();
			// When initHack is set, it is cleared and the whole rebuild runs once more in place of
			// the delayed first play.
			if (initHack) {
				initHack = false;
				yield return Init();
			}
			else {
				yield return new WaitForSeconds(2.0f);
				// Starts track 0 through the same press event that a tapped card would send.
				FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_MusicPressed() { trackIndex = FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex });
			}
		}

		public override void Refresh(IFluxEvent refreshEvent) {
			if(refreshEvent is EmojiMusic_MusicPressed) {
				FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex = (refreshEvent as EmojiMusic_MusicPressed).trackIndex;

				EmojiMusic_Track track = TaltaZo.Singleton<EmojiMusic_DataManager>.instance.GetTrack(
					FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex
				);

				// A track plays if the device is online or the track is available offline. If not,
				// only the message is shown, and the row still snaps to that index.
				if(TaltaZo.Singleton<EmojiMusic_InternetChecker>.instance.HasInternet || track.IsAvailableOffline()) {
					TaltaZo.Singleton<EmojiMusic_ContentManager>.instance.SetImage(
						track,
						FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.GetCover(),
						image_AlbumCover
					);

					// Natural track ends skip Stop, so the onStop handler does not log a track
					// that has already finished as userSkipped.
					if (!(refreshEvent as EmojiMusic_MusicPressed).fromEnding) {
						TaltaZo.Singleton<EmojiMusic_Player>.instance.Stop();
					}

					TaltaZo.Singleton<EmojiMusic_Player>.instance.PlayTrack(track);
				}
				else {
					TaltaZo.Singleton<EmojiMusic_MessageBox>.instance.ShowMessageAsync(
						ErrorMessages.GetMessage(ErrorMessages.TITLE_SONG_OFFLINE, ErrorMessages.CONTENT_SONG_OFFLINE)
					);
				}

				// Indexes the card list with the track index, so it always snaps to the card from
				// the first pass of the tracklist.
				musicGO[FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex].SnapToMe();
			}
			else
			if (refreshEvent is EmojiMusic_ErrorMusic) {
				TaltaZo.Singleton<EmojiMusic_MessageBox>.instance.ShowMessageAsync(
					ErrorMessages.GetMessage(ErrorMessages.TITLE_SONG_OTHER, ErrorMessages.CONTENT_SONG_OTHER),
					false,
					x => BackButtonPressed()
				);
			}
			else
			if (refreshEvent is EmojiMusic_TimesUp) {
				// Skips the time-up message once the user is already heading back to the menu.
				if (!isClosing) {
					Debug.Log("Player Renderer Time's Up");
					TaltaZo.Singleton<EmojiMusic_MessageBox>.instance.ShowMessageAsync(
						ErrorMessages.GetMessage(ErrorMessages.TITLE_TIMES_UP, ErrorMessages.CONTENT_TIMES_UP),
						false,
						x => BackButtonPressed()
					);
				}
			}
		}
		// INPUTS-------------------------------------------------------------
		public void BackButtonPressed()
		{
			Debug.Log("BackButtonPressed");
			// Setting isClosing before the dispatch stops a time-up event during the exit from
			// opening another message.
			isClosing = true;
			FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_BackToMenuPressed());
		}

		public void PlayPauseButtonPressed()
		{
			Debug.Log("PlayPauseButtonPressed");
			// The animator flag is set from the state before the toggle: while playing, Pause
			// becomes false and playback is paused.
			animator_PlayPause.SetBool("Pause", !player.IsPlaying());

			if (player.IsPlaying()) {
				player.Pause();
				backgroundBars.GetComponent<PlayerBackgroundController>().PauseBars();
			}
			else {
				player.Resume();
				backgroundBars.GetComponent<PlayerBackgroundController>().ResumeBars();
			}
		}

		public void PreviousButtonPressed()
		{
			Debug.Log("PreviousButtonPressed");
			CallForPreviousSong();
		}

		public void NextButtonPressed()
		{
			Debug.Log("NextButtonPressed");
			CallForNextSong();
		}

		public void RepeatButtonPressed()
		{
			Debug.Log("RepeatButtonPressed");

			// Flips repeat mode and makes the button's Selected flag match the new value.
			var playerState = player.IsRepeating();
			button_Repeat.GetComponent<Animator>().SetBool("Selected", !playerState);
			button_Repeat.GetComponent<Animator>().SetTrigger("Normal");
			player.SetRepeating(!playerState);
		}

		public void OnDownloadButton() {
			FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.DownloadPlaylist();
		}

		/// <summary>
		/// Wraps forward: with 5 tracks, index 4 becomes 0. fromEnd is passed on so that Refresh
		/// skips Stop.
		/// </summary>
		private void CallForNextSong(bool fromEnd = false) {
			int index = FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex;

			index++;
			if (index >= FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.tracks.Count) {
				index = 0;
			}

			FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_MusicPressed() { trackIndex = index, fromEnding = fromEnd });
		}

		/// <summary>
		/// Wraps backward: index 0 becomes the last track, 4 with 5 tracks.
		/// </summary>
		private void CallForPreviousSong(bool fromEnd = false) {
			int index = FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex;

			index--;
			if (index < 0) {
				index = FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.tracks.Count - 1;
			}

			FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_MusicPressed() { trackIndex = index, fromEnding = fromEnd });
		}

		private void EmojiMusicPlayerOnPlay(object sender, EmojiMusic_PlayerEvent e) {
			TaltaZo.Log.Info("sevenID[" + e.track.track.sevenDigitalTrackIdentifier + "] playlistID[" + e.track.playlistID + "] Playing[" + e.track.track.artistName + " - " + e.track.track.title + "]");
			animator_PlayPause.SetBool("Pause", player.IsPlaying());
			animator_PlayPause.SetTrigger("Normal");

			backgroundBars.GetComponent<PlayerBackgroundController>().ResumeBars();
		}

		/// <summary>
		/// Any failure while logging is swallowed, so the next track is always requested after a
		/// natural end.
		/// </summary>
		private void EmojiMusicPlayerOnEnd(object sender, EmojiMusic_PlayerEvent e) {
			try {
				// Missing playlist and track IDs are logged as empty strings.
				RequestManager.AddToLogUM(Macros.territoryCode, Macros.languageCode, e.track.playlistID ?? "", "naturalEnd", e.timePlayed, e.track.track.releaseId, e.track.track.sevenDigitalTrackIdentifier ?? "");
				RequestManager.AddToLogInternal(e.track.track.title, e.track.track.releaseTitle, e.track.track.artistName, e.track.track.sevenDigitalTrackIdentifier, Macros.territoryCode + "_" + Macros.languageCode, "naturalEnd", e.timePlayed);
				AddSongToAnalytics(e.timePlayed, e.track.track);
			}
			catch (Exception) {
			}
			CallForNextSong(true);
		}

		private void EmojiMusicPlayerOnStop(object sender, EmojiMusic_PlayerEvent e) {
			// A stop with zero play time logs nothing.
			if (e.timePlayed == 0) {
				return;
			}

			try {
				RequestManager.AddToLogUM(Macros.territoryCode, Macros.languageCode, e.track.playlistID ?? "", "userSkipped", e.timePlayed, e.track.track.releaseId, e.track.track.sevenDigitalTrackIdentifier ?? "");
				RequestManager.AddToLogInternal(e.track.track.title, e.track.track.releaseTitle, e.track.track.artistName, e.track.track.sevenDigitalTrackIdentifier, Macros.territoryCode + "_" + Macros.languageCode, "userSkipped", e.timePlayed);
				AddSongToAnalytics(e.timePlayed, e.track.track);
			}
			catch (Exception) {
			}
		}

		private void EmojiMusicPlayerOnStopAbrupt(object sender, EmojiMusic_PlayerEvent e) {
			if (e.timePlayed == 0) {
				return;
			}

			try {
				RequestManager.AddToLogUM(Macros.territoryCode, Macros.languageCode, e.track.playlistID ?? "", "other", e.timePlayed, e.track.track.releaseId, e.track.track.sevenDigitalTrackIdentifier ?? "");
				RequestManager.AddToLogInternal(e.track.track.title, e.track.track.releaseTitle, e.track.track.artistName, e.track.track.sevenDigitalTrackIdentifier, Macros.territoryCode + "_" + Macros.languageCode, "other", e.timePlayed);
				AddSongToAnalytics(e.timePlayed, e.track.track);
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// More than 30 seconds counts as SongPlayed, and 30 seconds or less counts as SongSkipped.
		/// </summary>
		private void AddSongToAnalytics(float playedTime, COM.Tracklist.Track track) {
			if(playedTime > 30.0f) {
				MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "SongPlayed", track.ToLogString(), 0);
			}
			else {
				MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "SongSkipped", track.ToLogString(), 0);
			}
		}

		void Awake()
		{
			hasInitialized = true;
		}

		// Start is called before the first frame update
		void Start()
		{
			FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.RegisterObserver(this);
			InitializeUICallbacks();
		}

		// Update is called once per frame
		void Update()
		{
			// With no player assigned, the progress bar stays at 0.
			if (player != null) {
				slider_Progress.value = player.GetProgress();
			}
			else {
				slider_Progress.value = 0;
			}

			if (Input.GetKeyDown(KeyCode.A)) {
				Debug.Log("Snap");
				musicGO[FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentMusicIndex].SnapToMe();
			}
		}

		private void OnEnable() {
			if (!hasInitialized) {
				hasInitialized = true;
			}

			isClosing = false;

			startTime = Time.realtimeSinceStartup;
		}

		private void OnDisable () {
			hasInitialized = false;
			initHack = false;

			// Holds the end time, not a duration. The difference from startTime is floored, so a
			// start at 100.2 and an end at 163.9 report 63 seconds.
			var timeSpent = Time.realtimeSinceStartup;

			try {
				MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent.Invoke("EmojiMusic", "PlaylistPlayed", FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist.GetTrackingName(), Mathf.FloorToInt(timeSpent - startTime));
			}
			catch (Exception) {
			}

		}

		/// <summary>
		/// Unsubscribing matters because the player events are static and would otherwise keep
		/// calling a destroyed renderer.
		/// </summary>
		void OnDestroy() {
			EmojiMusic_Player.onPlay -= EmojiMusicPlayerOnPlay;
			EmojiMusic_Player.onEnd -= EmojiMusicPlayerOnEnd;
			EmojiMusic_Player.onStop -= EmojiMusicPlayerOnStop;
			EmojiMusic_Player.onStopAbrupt -= EmojiMusicPlayerOnStopAbrupt;
		}
	}
}
