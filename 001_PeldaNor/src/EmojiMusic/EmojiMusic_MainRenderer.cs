/*
 * Drives the album selection screen: it builds a horizontal row of playlist cards from the store,
 * polls the scroller to find the card at the center, and switches the play button and timer
 * between enabled and disabled. Store events arrive through Refresh. Pressing an unlocked album
 * dispatches a play request, and a locked one opens the unlock panel once the scroller animation
 * ends. A successful unlock shows the success panel and loads that tracklist, and a time-up event
 * refreshes the lock states. CheckScroll is started from OnEnable, but its first use of _store
 * comes after a 2.5 second wait, by which time Start has assigned it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ScrollSnaps;
using FluxUnity;
using EmojiMusic.UI;
using EmojiMusic.COM;
using MKExternal;

namespace EmojiMusic {
	public class EmojiMusic_MainRenderer : FluxBaseRenderer {
		public DirectionalScrollSnap scroller;
		public GameObject main_cameraContainer;
		public GameObject main_timer;
		public GameObject main_bottomLabels;
		public GameObject main_playlistList;
		public GameObject main_playButton;
		public GameObject main_background;

		public GameObject panel_unlock;
		public GameObject panel_unlockSuccess;

		[SerializeField]
		private GameObject prefab_album = null;

		/// <summary>
		/// Cards in the scroll row. A playlist can appear on more than one card, because
		/// Initialize_routine repeats the list to fill the row.
		/// </summary>
		List<PlaylistCardElem> playlistGO = new List<PlaylistCardElem>();

		private EmojiMusic_Store _store;

		/// <summary>
		/// While either flag is set, CheckScroll keeps the play button and timer disabled.
		/// OnDisable clears both.
		/// </summary>
		private bool usingQrCode = false, albumPressed = false;

		/// <summary>
		/// Kept so that OnEnable and OnDisable can stop the running CheckScroll before another one
		/// starts.
		/// </summary>
		private Coroutine scrollCoroutine;

		private void Initialize() {
			InitializeScene();
			StartCoroutine(Initialize_routine());
		}

		public void InitializeScene() {
			main_cameraContainer.SetActive(true);
			main_bottomLabels.SetActive(true);
			main_playlistList.SetActive(true);
			main_background.SetActive(true);

			main_playButton.SetActive(true);
			main_playButton.GetComponentInChildren<Animator>().SetTrigger("Disabled");

			main_timer.SetActive(true);
			main_timer.GetComponentInChildren<Animator>().SetBool("Hidden", true);

			panel_unlock.SetActive(false);
			panel_unlockSuccess.SetActive(false);
		}

		/// <summary>
		/// Lock state is read through each card's own index, so duplicate cards of one playlist
		/// always agree.
		/// </summary>
		public void SetupAlbums() {
			foreach (PlaylistCardElem mPlaylistCardElem in playlistGO) {
				mPlaylistCardElem.SetLockedState(_store.GetPlaylistByIndex(mPlaylistCardElem.index).IsUnlocked());
				mPlaylistCardElem.SetButtonState(true);
			}
		}

		private IEnumerator Initialize_routine() {

			// The layout group is on only while cards are created, so they get their positions. It
			// is turned off later so that the snap scroller can move them.
			scroller.transform.GetChild(0).gameObject.GetComponent<HorizontalLayoutGroup>().enabled = true;

			yield return new WaitForEndOfFrame();

			foreach (Transform child in scroller.transform.GetChild(0)) {
				UnityEngine.Object.Destroy(child.gameObject);
			}

			playlistGO.Clear();

			// Adds whole passes of every playlist until there are at least 10 cards. With 3
			// playlists the passes give 3, 6, 9 and 12 cards, so 12 cards are made. With no
			// playlists one empty pass runs and the loop stops.
			do {
				for (int i = 0; i < _store.GetPlaylistCount(); i++) {
					PlaylistCardElem obj = Instantiate(prefab_album, scroller.transform.GetChild(0), false).GetComponent<PlaylistCardElem>();

					obj.SetRenderer(this);
					obj.SetPlaylistIndex(i);

					var temp = _store.GetPlaylistByIndex(i);

					TaltaZo.Singleton<EmojiMusic_ContentManager>.instance.SetImage(temp, obj.thumbnail);
					obj.SetTextName(temp.GetName());
					obj.SetSymerexIndex(temp.symerexIndex);
					obj.SetLockedState(temp.IsUnlocked());
					obj.SetButtonState(true);
					playlistGO.Add(obj);
				}

			} while (playlistGO.Count < 10 && _store.GetPlaylistCount() > 0);

			yield return new WaitForEndOfFrame();

			// Waiting one frame lets the layout group place the new cards before it is turned off
			// and the scroller reads their positions.
			scroller.transform.GetChild(0).gameObject.GetComponent<HorizontalLayoutGroup>().enabled = false;
			scroller.UpdateLayout();

			yield return new WaitForSeconds(0.5f);
		}

		public override void Refresh(IFluxEvent transition) {
			if(transition is EmojiMusic_AlbumPressed) {
				int index = (transition as EmojiMusic_AlbumPressed).playlistIndex;

				// An unlocked album goes straight to playback. albumPressed then keeps CheckScroll
				// from changing the controls while that happens.
				if (_store.IsPlaylistUnlocked(index)) {
                    albumPressed = true;
					usingQrCode = (transition as EmojiMusic_AlbumPressed).isQrCode;
					FluxDispatcher<EmojiMusic_Dispatcher>.Instance.Dispatch(new EmojiMusic_PlayAlbum() { playlistIndex = index });
				}
				else {
					StartCoroutine(ShowUnlockScreen(index));
				}

				return;
			}
			if(transition is EmojiMusic_UnlockPlaylistSuccess) {
				ShowUnlockSuccess((transition as EmojiMusic_UnlockPlaylistSuccess).playlistIndex);

				// The unlocked playlist becomes current and its tracklist starts loading while the
				// success panel is showing.
				_store.currentPlaylist = _store.GetPlaylistByIndex((transition as EmojiMusic_UnlockPlaylistSuccess).playlistIndex);
				TaltaZo.Singleton<EmojiMusic_DataManager>.instance.LoadTracklist((transition as EmojiMusic_UnlockPlaylistSuccess).playlistIndex);
				return;
			}

			if (transition is EmojiMusic_TimesUp) {
				SetupAlbums();
				return;
			}
		}

		private IEnumerator ShowUnlockScreen(int index) {
			// Polls every 0.1 seconds until the scroller leaves the "Album_Sroller_transition"
			// state, then waits another 0.25 seconds before the panel appears.
			while (!IsScroolAnimationFinished()) {
				yield return new WaitForSeconds(0.1f);
			}
            yield return new WaitForSeconds(0.25f);

			FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist = _store.GetPlaylistByIndex(index);

			panel_unlock.SetActive(true);
			panel_unlock.GetComponent<UnlockScreenController>().Setup(FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist);
			panel_unlock.GetComponent<UnlockScreenController>().ShowPanel();
			// Card buttons stay disabled while the unlock panel is open.
			SetButtonsState(false);
		}

		public void OnPlayButtonPressed() {
			foreach (PlaylistCardElem card in playlistGO) {
				// Presses every card whose relative position is at or past the shared center
				// threshold, so more than one card can respond.
				if(card.GetRelativePosition() >= TaltaZo.Singleton<PlayListCardElemMacros>.instance.center_threashold) {
					card.OnButtonPressed();
				}
			}
		}

		public void OnCloseButtonPressed() {
			MKExternalInterface.Instance.CloseExternalApp.Invoke();
		}

		private void ShowUnlockSuccess(int index) {
			panel_unlock.GetComponent<UnlockScreenController>().HidePanel(true);
			panel_unlockSuccess.SetActive(true);
			panel_unlockSuccess.GetComponent<UnlockScreenSuccessController>().Setup(_store.GetPlaylistByIndex(index), index);
		}

		public void SetButtonsState(bool state) {
			foreach (PlaylistCardElem mPlaylistCardElem in playlistGO) {
				mPlaylistCardElem.SetButtonState(state);
			}
		}

		/// <summary>
		/// Polls five times a second until stopped. The controls are enabled only when the row has
		/// slowed below 25 on x, there is no touch or mouse press, both unlock panels are hidden,
		/// and no album or QR code press is pending.
		/// </summary>
		private IEnumerator CheckScroll() {
			yield return new WaitForSeconds(2.5f);

			while (true) {
				yield return new WaitForSeconds(0.2f);

				bool wasNotActive = !panel_unlock.activeSelf && !panel_unlockSuccess.activeSelf;
				bool wasNotPressed = !(Input.GetMouseButton(0) || Input.touchCount > 0);
				bool isStopped = scroller.velocity.x < 25f;
				bool isNotQrCode = !usingQrCode;

				if (isStopped && wasNotPressed && wasNotActive && isNotQrCode && !albumPressed) {
					bool pLaylistDetected = false;
					// Every card past the threshold is handled. If several qualify, the last one
					// in the list decides the current playlist and the control state.
					foreach (PlaylistCardElem card in playlistGO) {
						if(card.GetRelativePosition() >= TaltaZo.Singleton<PlayListCardElemMacros>.instance.center_threashold) {
							SetupAlbums();
							ControlPlaylistInteraction(_store.GetPlaylistByIndex(card.index).IsUnlocked());

							FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.currentPlaylist = _store.GetPlaylistByIndex(card.index);

							pLaylistDetected = true;
						} 
					}

					if (!pLaylistDetected) {
						ControlPlaylistInteraction(false);
					}
				}
				else {
					ControlPlaylistInteraction(false);
				}
			}
		}

		/// <summary>
		/// Both branches set alpha to 1. OnEnable sets it to 0, so the button becomes visible on
		/// the first CheckScroll poll after the initial wait.
		/// </summary>
		private void ControlPlaylistInteraction(bool enable) {
			if (enable) {
				main_playButton.GetComponent<CanvasGroup>().alpha = 1.0f;
				main_playButton.GetComponentInChildren<Animator>().SetTrigger("Normal");
				main_timer.GetComponentInChildren<Animator>().SetBool("Hidden", false);
				main_timer.GetComponentInChildren<TimerElem>().isActive = true;
			}
			else {
				main_playButton.GetComponent<CanvasGroup>().alpha = 1.0f;
				main_playButton.GetComponentInChildren<Animator>().SetTrigger("Disabled");
				main_timer.GetComponentInChildren<Animator>().SetBool("Hidden", true);
				main_timer.GetComponentInChildren<TimerElem>().isActive = false;
			}
		}

		/// <summary>
		/// Reads layer 0 of the Animator on the scroller's parent. The animation counts as finished
		/// whenever that layer is in any other state.
		/// </summary>
		private bool IsScroolAnimationFinished() {
			return !scroller.transform.parent.gameObject.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Album_Sroller_transition");
		}

		/// <summary>
		/// Everything except the background starts hidden. InitializeScene turns these objects back
		/// on from Start.
		/// </summary>
		void Awake() {
			main_cameraContainer.SetActive(false);
			main_timer.SetActive(false);
			main_bottomLabels.SetActive(false);
			main_playlistList.SetActive(false);
			main_playButton.SetActive(false);
			main_background.SetActive(true);
		}

		void Start() {
			_store = FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance;

			FluxBaseMonoBehaviourStore<EmojiMusic_Store>.Instance.RegisterObserver(this);
			Initialize();

		}

		private void OnDisable () {
			if(scrollCoroutine != null) {
				StopCoroutine(scrollCoroutine);
			}
			usingQrCode = false;
			albumPressed = false;
		}

		/// <summary>
		/// Resets the play button and timer to disabled and restarts the scroll polling each time
		/// the screen becomes active.
		/// </summary>
		private void OnEnable () {
			main_playButton.GetComponentInChildren<Animator>().SetTrigger("Disabled");
			main_timer.GetComponentInChildren<Animator>().SetBool("Hidden", true);
			main_playButton.GetComponent<CanvasGroup>().alpha = 0.0f;

			if(scrollCoroutine != null) {
				StopCoroutine(scrollCoroutine);
			}

			scrollCoroutine = StartCoroutine(CheckScroll());
		}
	}
}
