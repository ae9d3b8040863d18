/*
 * Shows a hand-hint overlay. The hand either loops a click animation over a UI element or world
 * point, or drags from one world point to another. Each Show method converts its target into the
 * canvas's anchored space, activates the root, and hands a new coroutine to SetCurrentHintLoop.
 * That method stops the previous coroutine and kills the hand's tweens. Hide stops both and
 * deactivates the root. Showing holds the last Show state, which the game-specific onboarding
 * renderers check before calling Hide. The Show methods and Hide depend on the RectTransforms that
 * Start caches.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.OnBoarding
{

	public class OnBoardingControl : MonoBehaviour
	{
		public Canvas OnBoardingCanvas;
		public Animator RootAnimator;
		public GameObject Root;
		public GameObject HandContainer;
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; if there are several instances, the last one to
		/// run Awake is the one exposed.
		/// </summary>
		public static OnBoardingControl Instance { get; private set; }
	 
		private IEnumerator m_CurrentHintLoop;

		public bool Showing { get; private set; }

		private Vector3 m_EndDragPos;
		private Vector3 m_StartDragPos;

		private RectTransform m_HandRect;
		private RectTransform m_CanvasRect;

		private const string ANIM_DRAG_PARAM = "Drag";
		private const string ANIM_CLICK_PARAM = "Click";
		private const string ANIM_HIDE_PARAM = "Hidden";

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			Instance = null;
		}

		private void Start()
		{
			m_HandRect = HandContainer.GetComponent<RectTransform>();
			m_CanvasRect = OnBoardingCanvas.GetComponent<RectTransform>();

			HandContainer.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);

			// The overlay starts hidden, and Showing starts false.
			Show(false);
		}



		public void Hide()
		{
			if(m_CurrentHintLoop != null) 
				StopCoroutine(m_CurrentHintLoop);
			m_HandRect.DOKill();
			Show(false);
		}
		
		public void ShowDragBetweenWorldPositions(Vector3 originalPos, Vector3 targetPos)
		{
			m_StartDragPos = originalPos;
			m_EndDragPos = targetPos;
			m_HandRect.anchoredPosition = ConvertWorldPointToCanvas(originalPos);
			Show(true);
			SetCurrentHintLoop(DragHintLoop());
		}
		
		public void ShowClickHoverUiElement(RectTransform uiRect)
		{
			m_HandRect.anchoredPosition = ConvertCanvasPosition(uiRect);
			Show(true);
			SetCurrentHintLoop(ClickHintLoop());
		}

		public void ShowClickHoverWorldPosition(Vector3 worldPoint)
		{
			m_HandRect.anchoredPosition = ConvertWorldPointToCanvas(worldPoint);
			Show(true);
			SetCurrentHintLoop(ClickHintLoop());
		}

		/// <summary>
		/// After a 1 s delay, each 3 s cycle raises Drag, waits, tweens the hand to the end point
		/// over 1 s, waits, snaps it back and lowers Drag. Both points are converted again on every
		/// cycle, so camera movement is followed.
		/// </summary>
		private IEnumerator DragHintLoop()
		{
			var wait = new WaitForSeconds(1f);
			yield return wait;
			while (true)
			{
				RootAnimator.SetBool(ANIM_DRAG_PARAM, true);
				yield return wait;
				
				m_HandRect.DOAnchorPos(ConvertWorldPointToCanvas(m_EndDragPos), 1f);
				yield return wait;

				m_HandRect.anchoredPosition = ConvertWorldPointToCanvas(m_StartDragPos);
				RootAnimator.SetBool(ANIM_DRAG_PARAM, false);
				yield return wait;
			}
		}

		private IEnumerator ClickHintLoop()
		{
			var wait = new WaitForSeconds(1f);
			while (true)
			{
				RootAnimator.SetTrigger(ANIM_CLICK_PARAM);
				yield return wait;
			}
		}

		/// <summary>
		/// Maps viewport 0..1 onto the canvas size, then offsets by the pivot. For example, with a
		/// 1920×1080 canvas, a pivot of 0.5 and a viewport point of (0.75, 0.5), the result is
		/// (1440 − 960, 540 − 540) = (480, 0).
		/// </summary>
		private Vector2 ConvertWorldPointToCanvas(Vector3 worldPosition)
		{
			var canvasRect = OnBoardingCanvas.GetComponent<RectTransform>();

			Vector2 viewportPosition = Camera.main.WorldToViewportPoint(worldPosition);
			viewportPosition.x *= canvasRect.sizeDelta.x;
			viewportPosition.y *= canvasRect.sizeDelta.y;

			viewportPosition.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
			viewportPosition.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

			return viewportPosition;
		}

		/// <summary>
		/// Uses the centre of the element's rect and a fixed 0.5 offset, so the canvas's own pivot
		/// is ignored.
		/// </summary>
		private Vector2 ConvertCanvasPosition(RectTransform uiRect)
		{
			Vector2 viewportPosition = Camera.main.WorldToViewportPoint(uiRect.TransformPoint(uiRect.rect.center));
			Vector2 canvasPosition = new Vector2(viewportPosition.x * m_CanvasRect.sizeDelta.x - m_CanvasRect.sizeDelta.x * 0.5f,
				viewportPosition.y * m_CanvasRect.sizeDelta.y - m_CanvasRect.sizeDelta.y * 0.5f);
			return canvasPosition;
		}
		
		private void Show(bool state)
		{
			if (state)
			{
                Root.SetActive(true);
				RootAnimator.SetBool(ANIM_HIDE_PARAM, false);
			}
			else
			{
				RootAnimator.SetBool(ANIM_HIDE_PARAM, true);
				Root.SetActive(false);
			}

			Showing = state;
		}

		private void SetCurrentHintLoop(IEnumerator loop)
		{
			if (m_CurrentHintLoop != null)
				StopCoroutine(m_CurrentHintLoop);

			// Killing the hand's tweens stops an earlier drag tween from moving the hand while the
			// new hint plays.
			m_HandRect.DOKill();
			m_CurrentHintLoop = loop;
			StartCoroutine(m_CurrentHintLoop);
		}
	}
}
