/*
 * List entry for one playlist track. SetMusicInfo fills the title and artist and picks a disabled
 * or normal look from internet status and offline availability; a coroutine refreshes that look
 * every two seconds while the entry is enabled. Each physics step it scales its child by vertical
 * distance to the renderer's scroller. Pressing it dispatches the track index and snaps the
 * scroller onto it. GetRelativePosition and OnButtonPressed read the renderer, so SetRenderer is
 * needed before they run.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EmojiMusic.UI {

    public class MusicCardElem : MonoBehaviour {

		public TextMeshProUGUI text_Track;
        public TextMeshProUGUI text_Artist;
        private EmojiMusic_PlayerRenderer playerRenderer;
        private GameObject element;
		private string path;
        private int index;

		private EmojiMusic_Track track;

		private Coroutine internetCheck_routine;

		

		public void SetRenderer(EmojiMusic_PlayerRenderer renderer) {
			playerRenderer = renderer;
		}

		public void SetMusicInfo(EmojiMusic_Playlist playlist, int index) {
			this.index = index;
			track = playlist.GetTrack(index);

			text_Track.text = track.track.title;
            text_Artist.text = track.track.artistName;

			SetAvailabiltyStatus();
        }

		void SetAvailabiltyStatus()
        {
			// A track is shown disabled only when there is no internet and it is not available
			// offline.
			if (!TaltaZo.Singleton<EmojiMusic.COM.EmojiMusic_InternetChecker>.instance.HasInternet && !track.IsAvailableOffline())
			{
				GetComponentInChildren<Animator>().SetTrigger("Disabled");
				GetComponentInChildren<Animator>().SetBool("DisabledFlag", true);
			}
			else
			{
				GetComponentInChildren<Animator>().SetTrigger("Normal");
				GetComponentInChildren<Animator>().SetBool("DisabledFlag", false);
			}
				
		}

        public float GetRelativePosition() {
			// One at equal height, falling by ten per world unit of vertical distance: a gap of
			// 0.05 gives 0.5, and a gap above 0.1 goes negative.
			return Mathf.Min(1.0f, 1.0f - Mathf.Abs(element.transform.parent.transform.position.y - playerRenderer.scroller.transform.position.y) * 10);
        }

        public void OnButtonPressed() {
			// The clickable child's parent is the item the scroller measures and snaps to.
			RectTransform child = element.transform.parent.GetComponent<RectTransform>();
			Vector2 ScrollerPosition = playerRenderer.scroller.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
			Vector2 ChildPosition;
			playerRenderer.scroller.GetPositionOfChild(child, out ChildPosition);
            

			EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_MusicPressed {
                trackIndex = index
			});
			SnapToMe(child);
        }

		public void SnapToMe() {
			RectTransform child = element.transform.parent.GetComponent<RectTransform>();
			if (playerRenderer != null)
			{
				playerRenderer.scroller.ScrollToSnappableChild(child, 1f,
					new UnityEngine.UI.ScrollSnaps.Scroller.OvershootInterpolator(1f));
			}
		}

		void SnapToMe(RectTransform self) {
			if (playerRenderer != null)
			{
				playerRenderer.scroller.ScrollToSnappableChild(self, 1f,
					new UnityEngine.UI.ScrollSnaps.Scroller.OvershootInterpolator(1f));
			}
		}

		IEnumerator InternetCheck()
		{
			while (this.gameObject.activeSelf)
			{
				yield return new WaitForSeconds(2f);
				SetAvailabiltyStatus();
			}
			internetCheck_routine = null;
		}

		private void Awake() {
			// Cached in Awake so Start, FixedUpdate and the snap methods can use it.
			element = transform.GetChild(0).gameObject;
		}

		void Start () {
            element.GetComponent<Button>().onClick.AddListener(OnButtonPressed);
		}		
		
		void FixedUpdate () {
			float size = GetRelativePosition();
            element.GetComponent<Animator>().SetFloat("Size", size);
		}
     
		void OnEnable()
        {
			// Stops a previous check loop so each enable leaves one loop running.
			if (internetCheck_routine != null)
            {
				StopCoroutine(internetCheck_routine);
            }
			internetCheck_routine = StartCoroutine(InternetCheck());                        
		}
    }
}
