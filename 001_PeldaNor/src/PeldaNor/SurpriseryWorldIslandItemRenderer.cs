/*
 * Draws one surprise item on the island map and loads its image only while that image is on
 * screen. Render sets the material, colour and star sprite from the owner's progress. It then
 * leaves the component disabled, the animation paused and the lock effect hidden until the image
 * renderer reports that it is visible. When the image becomes visible, it is loaded and faded in.
 * When it becomes invisible, unloading is scheduled for two seconds later and cancelled if the
 * image is seen again. While enabled, Update switches the animation and lock effect by camera
 * zoom, and clicks on unlocked items dispatch a view-item action.
 */
using FluxUnity;
using UnityEngine;
using DG.Tweening;
using StoryPlayer;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;





namespace PeldaNor
{
	/// <summary>
	/// An order of -200 runs this component's Awake and Update before scripts with the default
	/// order of 0.
	/// </summary>
	[DefaultExecutionOrder(-200)]
	public class SurpriseryWorldIslandItemRenderer : MonoBehaviour, IPointerClickHandler
	{
		public SpriteRenderer SurpriseImageRenderer;
		public SpriteRenderer StarsImageRenderer;
		public ParticleSystem LockedEffectParticleSystem;
		public GameObject StarsContainer;
		public DOTweenAnimation ItemAnimation;

		public SurpriseryWorldCamera SurpriseryWorldCamera;

		public Material SurpriseImageRendererLockedMaterial;
		public Material SurpriseImageRendererUnlockedMaterial;

		public Color SurpriseImageRendererLockedColor;
		public Color SurpriseImageRendererUnlockedColor;

		public SurpriseItem Surprise { get; private set; }
		
		private RectangleRaycastTarget2D _raycastTarget;

		public RectangleRaycastTarget2D RaycastTarget
		{
			get
			{
				if (_raycastTarget == null)
				{
					_raycastTarget = GetComponent<RectangleRaycastTarget2D>();
				}
				
				return _raycastTarget;
			}
		}
		
		private float SurpriseImageRendererOriginalAlpha;
		
		private void Awake()
		{
			// Each item gets a random start delay between 0 and 5 seconds, so the tweens of many
			// items do not start in step.
			ItemAnimation.delay = Random.Range(0, 5.0f);
		}

		private void SetupVisibilityNotifier()
		{
			var onBecameVisibleNotifier = this.SurpriseImageRenderer.gameObject.EnsureComponent<OnBecameVisibleNotifier>();
			// Listeners are cleared before being added, so calling Render again on a reused item
			// does not register duplicate handlers.
			onBecameVisibleNotifier.OnBecameVisibleEvent.RemoveAllListeners();
			onBecameVisibleNotifier.OnBecameVisibleEvent.AddListener(this.OnSurpriseImageRendererBecameVisible);
			onBecameVisibleNotifier.OnBecameInvisibleEvent.RemoveAllListeners();
			onBecameVisibleNotifier.OnBecameInvisibleEvent.AddListener(this.OnSurpriseImageRendererBecameInvisible);
		}

		private void OnSurpriseImageRendererBecameVisible()
		{
			this.enabled = true;
			LockedEffectParticleSystem.gameObject.SetActive(!Surprise.unlocked);
			ItemAnimation.DOPlay();

			
			// If the image is seen again within two seconds of leaving view, the pending unload is
			// cancelled and the sprite is still set, so no reload happens.
			this.CancelInvoke(nameof(UnloadImage));
			if (this.SurpriseImageRenderer.sprite == null)
			{
				// Alpha is set to 0 before loading, so the fade after loading rises from
				// transparent to the alpha that Render stored.
				var color = this.SurpriseImageRenderer.color;
				color.a = 0;
				this.SurpriseImageRenderer.color = color;
				
				ImageHelper.LoadSprite(this.SurpriseImageRenderer, this.Surprise.image, () =>
				{
					this.SurpriseImageRenderer.DOFade(SurpriseImageRendererOriginalAlpha, 0.3f);
				});
			}
		}
		
		private void OnSurpriseImageRendererBecameInvisible()
		{
			this.enabled = false;
			LockedEffectParticleSystem.gameObject.SetActive(false);
			ItemAnimation.DOPause();
			// The delay keeps items that briefly leave the view from reloading their image.
			this.Invoke(nameof(UnloadImage), 2.0f);
		}

		private void UnloadImage()
		{
			ImageHelper.UnloadImage(this.Surprise.image);
			if (this.SurpriseImageRenderer.sprite != null)
			{
				Destroy(this.SurpriseImageRenderer.sprite.texture);
				this.SurpriseImageRenderer.sprite = null;
			}
		}

		public void Render(SurpriseItem surprise, Child surpriseOnwer)
		{
			Surprise = surprise;
			
			// Clearing the sprite makes the next visibility event load this item's image instead
			// of keeping the previous item's image.
			this.SurpriseImageRenderer.sprite = null;

			SetupVisibilityNotifier();

			SurpriseProgress surpriseProgress = surpriseOnwer.CurrentProgress.GetSurpriseProgress(surprise.id);
			var numStars = 0;
			if (surpriseProgress != null)
			{
				numStars = surpriseProgress.UnlockedStars;
			}

			LockedEffectParticleSystem.gameObject.SetActive(!surprise.unlocked);
			StarsContainer.gameObject.SetActive(surprise.unlocked);
			StarsImageRenderer.sprite = GetSpriteForNumberOfStars(numStars);

			SurpriseImageRenderer.sharedMaterial = surprise.unlocked ? SurpriseImageRendererUnlockedMaterial : SurpriseImageRendererLockedMaterial;
			SurpriseImageRenderer.color = surprise.unlocked ? SurpriseImageRendererUnlockedColor : SurpriseImageRendererLockedColor;
			
			
			// The fade target is the alpha of the chosen locked or unlocked colour; for example, a
			// locked colour with alpha 0.5 fades in to 0.5.
			this.SurpriseImageRendererOriginalAlpha = this.SurpriseImageRenderer.color.a;
			
			
			// Everything starts off and is turned on only by the visibility callback.
			ItemAnimation.DOPause();
			LockedEffectParticleSystem.gameObject.SetActive(false);
			this.enabled = false;
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
		}
		
		private Sprite GetSpriteForNumberOfStars(int numStars)
		{
			// The star count indexes the array directly, and missing progress gives 0, so
			// StarsSprites needs an entry for every count from 0 up to the highest star count.
			return StarsSprites[numStars];
		}

		public Sprite[] StarsSprites;

		public void OnPointerClick(PointerEventData eventData)
		{
			// Locked items ignore clicks.
			if (Surprise.unlocked == false)
			{
				return;
			}

			Open();
		}

		
		public void Open()
		{
			SupSelectedItem supSelectedItem = new SupSelectedItem();
			supSelectedItem.CellItem = null;
			supSelectedItem.Item = this.Surprise;
			// The world position of the image is converted through the main camera to screen
			// coordinates for the dispatched item.
			supSelectedItem.ScreenSpacePosition = Camera.main.WorldToScreenPoint(SurpriseImageRenderer.transform.position);
			FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_VIEW_ITEM {SupSelectedItem = supSelectedItem});
		}
		
		/// <summary>
		/// Update runs only while the component is enabled, which is between the becoming-visible
		/// and becoming-invisible callbacks. Above a zoom level of 0.3, the animation is paused and
		/// the lock effect hidden; at 0.3 or below they are resumed.
		/// </summary>
		private void Update()
		{
			// off
			if (this.SurpriseryWorldCamera.ZoomLevel > 0.3f)
			{
				// animation
				if (ItemAnimation.tween.IsPlaying())
				{
					ItemAnimation.tween.Pause();
				}

				// lock effect
				if (Surprise.unlocked == false && LockedEffectParticleSystem.gameObject.activeSelf)
				{
					LockedEffectParticleSystem.gameObject.SetActive(false);
				}
			}
			// on.
			else
			{
				// animation
				if (!ItemAnimation.tween.IsPlaying())
				{
					ItemAnimation.tween.Play();
				}

				// lock effect
				if (Surprise.unlocked == false && LockedEffectParticleSystem.gameObject.activeSelf == false)
				{
					LockedEffectParticleSystem.gameObject.SetActive(true);
				}
			}
		}
	}
}
