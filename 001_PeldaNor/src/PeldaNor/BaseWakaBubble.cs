/*
 * Moves pooled UI bubbles upward with a cosine sideways sway until they pass a height limit, then
 * returns them to a recycler. Popping plays an animation, may dispatch a score event, runs a
 * subclass action and recycles after one second, while Push tweens a bubble and pauses its rise. A
 * second renderer watches the bubble store to fill a star-power bar and switch three star
 * animators on or off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace PeldaNor
{
	/// <summary>
	/// Subclasses choose whether a pop dispatches a score event and what extra action follows it.
	/// </summary>
	public abstract class BaseWakaBubble : MonoBehaviour, IWakaBubble
	{
		public float BaseSpeed = 100;
		public float Radius = 1;
		public Animator BubbleAnimator;
		private float m_HeightLimit;
		private Vector2 m_Position;
		private float m_Angle;
		private float m_AngleIncrement;
		private Recycler m_Recycler;
		private bool m_Initialized;
		private float m_Speed;
		private bool m_Pushed;
		public RectTransform RTransform { get; protected set; }

		public abstract bool IncreasesScore();

		protected abstract void DoSpecial();
		
		void Start()
		{
		}

		/// <summary>
		/// Must run before Update moves anything; it re-enables the button that Pop disables, so a
		/// reused bubble is clickable again. Integer Range excludes its maximum, so BaseSpeed 100
		/// gives a speed of 100 to 199.
		/// </summary>
		public virtual void Initialize(Recycler recycler, Vector2 pos, float heightLimit)
		{
			GetComponent<Button>().enabled = true;
			if (RTransform == null)
			{
				RTransform = GetComponent<RectTransform>();
			}
			m_Position = RTransform.anchoredPosition = pos;
			m_HeightLimit = heightLimit;
			m_Recycler = recycler;
			m_Angle = 0;
			m_AngleIncrement = 0.017f;
			Radius = UnityEngine.Random.Range(0.2f, 3.5f);
			m_Speed = BaseSpeed + UnityEngine.Random.Range(0, 100);
			m_Initialized = true;
		}

		void Update()
		{
			if (m_Initialized && !m_Pushed)
			{
				if (RTransform.anchoredPosition.y < m_HeightLimit)
				{
					Radius = UnityEngine.Random.Range(1.2f, 3.5f);
					m_Position = RTransform.anchoredPosition;
					// Store speed is added at four times its value, so store speed 10 adds 40
					// units per second.
					m_Position.y += Time.deltaTime * (m_Speed + FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.Speed * 4);
					// The angle grows 0.017 radians per frame, so one full sway takes about 370
					// frames; the re-rolled radius varies its width.
					m_Position.x += Mathf.Cos(m_Angle) * Radius;
					RTransform.anchoredPosition = m_Position;
					m_Angle += m_AngleIncrement;
				}
				else
				{
					// Cleared before recycling so a later Pop or Destroy on this bubble does
					// nothing.
					m_Initialized = false;
					m_Recycler.Recycle(this);
				}
			}
		}

		public void Destroy()
		{
			// Unlike Pop, this leaves the button enabled and never dispatches a score event.
			if (m_Initialized)
			{
				m_Initialized = false;
				BubbleAnimator.SetTrigger("Pop");
				StartCoroutine(DelayedRecycle());
			}
		}

		public void Pop()
		{
			if (m_Initialized)
			{
				GetComponent<Button>().enabled = false;
				GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.8f, 2.0f);
				m_Initialized = false;
				BubbleAnimator.SetTrigger("Pop");
				if (IncreasesScore())
				{
					FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKWakaBubblePopped()
					{
						Bubble = this
					});
				}

				StartCoroutine(DelayedRecycle());

				DoSpecial();
			}
		}

		public void Push(Vector2 pushTo)
		{
			// While the half-second tween runs, Update stops moving the bubble.
			if (m_Pushed)
			{
				return;
			}

			m_Pushed = true;
			RTransform.DOAnchorPos(pushTo, 0.5f).OnComplete(() =>
			{
				m_Pushed = false;
			});
		}

		public IEnumerator DelayedRecycle()
		{
			yield return new WaitForSeconds(1f);
			m_Recycler.Recycle(this);
		}
	}
	
	public class Deprecated_WakaStarProgressRenderer : FluxBaseRenderer
	{
		public GameObject Root;
		public Image Bar;
		public List<Animator> AnimatorList;

		private WakaBubbleStore m_Store;
		
		private static int OnState = Animator.StringToHash("Tank_star_ON");
		private static int OffState = Animator.StringToHash("Tank_star_Off");
		
		private bool m_Uregistered;

		void Start()
		{
			m_Store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance;
			Root.SetActive(false);
			m_Store.RegisterObserver(this);
		}
		public override void Refresh(IFluxEvent refreshEvent)
		{
			var store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance;
			Root.SetActive(store.GameState == WakaGameState.Playing);
			// Only the numerator is cast, so integer fields still divide as floats; 5 / (10 * 3)
			// fills about 0.17.
			Bar.fillAmount = (float)m_Store.CurStarPower/(m_Store.MaxStarPower*m_Store.MaxStar);
			// Fixed at three, so AnimatorList needs at least three entries.
			for (int i = 0; i < 3; i++)
			{
				ToggleAnimator(AnimatorList[i], i < m_Store.UnlockedStarCount);
			}
		}

		public void ToggleAnimator(Animator animator, bool toggle)
		{
			// A trigger fires only from the opposite state, so repeated refreshes do not restart
			// animations.
			if (toggle)
			{
				if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == OffState)
				{
					animator.enabled = true;
					animator.SetTrigger("Plus_Star");
					StartCoroutine(DisableAnimator(animator,OnState));
				}
			}

			if (!toggle)
			{
				if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == OnState)
				{
					animator.enabled = true;
					animator.SetTrigger("Minus_Star");
					StartCoroutine(DisableAnimator(animator,OffState));
				}
			}
		}

		/// <summary>
		/// Polls once per frame until the target state is reached, then switches the animator off.
		/// </summary>
		IEnumerator DisableAnimator(Animator animator, int state)
		{
			AnimatorStateInfo stateInfo;
			do
			{
				yield return null;
				stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			} while (stateInfo.shortNameHash != state);
			animator.enabled = false;
		}

		void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				if (m_Store != null)
				{
					m_Store.UnregisterObserver(this);
				}
			}
		}
	}
}
