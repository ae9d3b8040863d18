/*
 * Runs the bucket-game onboarding panel. LoadItems spawns up to three good and three bad item
 * images from a shared pool, places them under their two groups and starts them at zero scale.
 * AnimateItems then reveals them on a timed sequence. From Start until OnDestroy the component
 * observes both the onboarding store and the bucket game store. When a bucket object moves, it
 * closes the panel and starts the bucket onboarding if that step is pending. When the step is
 * later marked complete while the hint overlay is up, it hides the overlay and the panel.
 */
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using PoolingSystem;
using StoryPlayer.BucketGame;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.OnBoarding
{
	/// <summary>
	/// A negative execution order makes this component's Unity callbacks run ahead of scripts left
	/// at the default order of 0.
	/// </summary>
	[DefaultExecutionOrder(-300)]
	public class BucketOnBoarding : FluxBaseRenderer
	{
		[SerializeField]
		private RectTransform m_ItemsPanel;
		[SerializeField]
		public RectTransform m_GoodGroup;
		[SerializeField]
		public RectTransform m_BadGroup;
		[SerializeField]
		public Image m_Correct;
		[SerializeField]
		public Image m_Wrong;
		[SerializeField]
		public Transform m_Recycler;
		[SerializeField]
		public Image m_ItemPrefab;

		private OnBoardingStore m_OnBoardingStore;
		private BucketGameStore m_BucketGameStore;

		private readonly List<Image> m_BadItems = new List<Image>();
		private readonly List<Image> m_GoodItems = new List<Image>();

		/// <summary>
		/// Makes OnDestroy unregister from the two stores at most once.
		/// </summary>
		private bool m_Unregistered;

		private void Start()
		{
			m_OnBoardingStore = OnBoardingStore.Instance;
			m_BucketGameStore = BucketGameStore.Instance;

			m_OnBoardingStore.RegisterObserver(this);
			m_BucketGameStore.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if (!m_Unregistered)
			{
				m_Unregistered = true;
				m_OnBoardingStore.UnregisterObserver(this);
				m_BucketGameStore.UnregisterObserver(this);
			}
		}


		/// <summary>
		/// Every call shares this pool key, so later loads reuse the pool created by the first one.
		/// </summary>
		private const string POOL_ONBOARDING = "Onboarding";
		public void LoadItems(List<AnimatedSprite> goodItems, List<AnimatedSprite> badItems)
		{
			// Each list is capped at three. For example, 5 good and 2 bad items give num = 3 and
			// num2 = 2, and a new pool is sized for 5.
			var num = goodItems.Count > 3 ? 3 : goodItems.Count;
			var num2 = badItems.Count > 3 ? 3 : badItems.Count;
			// The pool is created only when absent, so its initial size comes from whichever call
			// creates it first.
			if (!PoolManager.ContainsPool(POOL_ONBOARDING))
				PoolManager.CreatePool(POOL_ONBOARDING, m_ItemPrefab, num + num2, false, 0, m_Recycler);
			for (var i = 0; i < num; i++)
			{
				var image = PoolManager.Pools[POOL_ONBOARDING].Spawn(m_ItemPrefab);
				image.transform.SetParent(m_GoodGroup, false);
				image.transform.position = Vector3.zero;
				// Only the first frame of each AnimatedSprite is shown, so each SpriteList needs
				// at least one sprite.
				image.sprite = goodItems[i].SpriteList[0];
				image.rectTransform.sizeDelta = new Vector2(100f, 100f);
				// Items start invisible at zero scale; AnimateItems grows them to full size.
				image.transform.localScale = Vector3.zero;
				m_GoodItems.Add(image);
			}
			for (var j = 0; j < num2; j++)
			{
				var image2 = PoolManager.Pools[POOL_ONBOARDING].Spawn(m_ItemPrefab);
				image2.transform.SetParent(m_BadGroup, false);
				image2.transform.position = Vector3.zero;
				image2.sprite = badItems[j].SpriteList[0];
				image2.rectTransform.sizeDelta = new Vector2(100f, 100f);
				image2.transform.localScale = Vector3.zero;
				m_BadItems.Add(image2);
			}
			AnimateItems();
		}

		/// <summary>
		/// The callbacks fire at 0.5 s (fade in Correct), 0.8 s (scale the good items over 1 s),
		/// 1.8 s (fade in Wrong) and 2.1 s (scale the bad items). The tweens started inside the
		/// callbacks run on their own, outside the sequence.
		/// </summary>
		private void AnimateItems()
		{
			var sequence = DOTween.Sequence();
			sequence
				.AppendInterval(0.5f)
				.AppendCallback(delegate
				{
					m_Correct.DOFade(1f, 0.3f);
				}).AppendInterval(0.3f).AppendCallback(delegate
				{
					foreach (var image in m_GoodItems)
					{
						image.rectTransform.DOScale(1f, 1f);
					}
				}).AppendInterval(1f)
				.AppendCallback(delegate
				{
					m_Wrong.DOFade(1f, 0.3f);
				}).AppendInterval(0.3f)
				.AppendCallback(delegate
				{
					foreach (var image in m_BadItems)
					{
						image.rectTransform.DOScale(1f, 1f);
					}
				});
			sequence.Play();
		}


		/// <summary>
		/// This only deactivates the panel; the spawned images stay in their lists and remain
		/// parented to the groups.
		/// </summary>
		public void CloseItems()
		{
			m_ItemsPanel.gameObject.SetActive(false);
		}

        public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is BucketObjectMoved)
			{
				CloseItems();
				// The store answers ONBOARDING_BUCKET_START by setting BucketOnBoardCompleted, so
				// this dispatch happens only on the first qualifying move.
				if (!m_OnBoardingStore.BucketOnBoardCompleted && m_BucketGameStore.ShowOnBoarding)
				{
					FluxDispatcher<SPDispatcher>.Instance.Dispatch(new ONBOARDING_BUCKET_START());
					return;
				}
			}
			else if (refreshEvent is OnBordingStateChanged && m_OnBoardingStore.BucketOnBoardCompleted && OnBoardingControl.Instance.Showing && m_BucketGameStore.ShowOnBoarding)
			{
				// The Showing check above keeps Hide from running when no hint is up.
				OnBoardingControl.Instance.Hide();
				m_ItemsPanel.gameObject.SetActive(false);
			}
		}
	}
}
