/*
 * Drives the hub's level-1 middle layer: the previous/next island buttons, the focused island's
 * name, the new-content stamp and the scrollbar. It observes HubNavigatorStore and refreshes
 * buttons, name and stamp together when the intro finishes, an island is focused, or Waka mode
 * ends. Entering the Waka state hides these and moves the island scroller far from its place, and
 * returning to None puts it back. A coroutine started in Start polls the scroller's velocity to
 * reveal and hide the scrollbar. A scroll speed above 200 is treated as fast scrolling, which
 * hides the name and the stamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class HubUILevel1_MiddleLayerRenderer :  FluxBaseRenderer
	{
		[SerializeField] private Button         _CycleLeftBtn;
		[SerializeField] private Button         _CycleRightBtn;
		[SerializeField] private Animator       _ScrollbarAnimator;
		[SerializeField] private ScrollRect     _IslandScroller;
		[SerializeField] private HubUIIslandNameRenderer _NameRenderer;

		/// <summary>
		/// Reveal and hide thresholds act as a pair on the horizontal scroll speed; see
		/// UpdateScrollbarStatus.
		/// </summary>
		[SerializeField] private float _RevealScrollbarVelocityThreshold = 1f;

		[SerializeField] private float _HideScrollbarVelocityThreshold = 1f;

		/// <summary>
		/// Cached so each cycle reuses one wait; it is the minimum time the scrollbar stays
		/// revealed.
		/// </summary>
		private readonly WaitForSeconds _ScrollbarHiddenToggleWaitTime = new WaitForSeconds(1.5f);

		[SerializeField] private Animator _NewStampAnimator;

		[SerializeField] private IslandsDatabase _IslandsDatabase;

		private bool _Unregistred;
		/// <summary>
		/// True while the scroller is parked for the Waka state; it keeps a repeated Waka event
		/// from overwriting _LastScrollPos with the parked position.
		/// </summary>
		private bool _WakaMode;
		/// <summary>
		/// Anchored position of the scroller saved on entering Waka mode and restored on leaving
		/// it.
		/// </summary>
		private Vector2 _LastScrollPos;

		#region Unity Methods

		private void Start()
		{
			FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);

			_WakaMode = false;

			_CycleLeftBtn.onClick.RemoveAllListeners();
			_CycleRightBtn.onClick.RemoveAllListeners();
			_CycleLeftBtn.onClick.AddListener(OnPreviousButtonClicked);
			_CycleRightBtn.onClick.AddListener(OnNextButtonClicked);

			// Buttons and the stamp start hidden; UpdateCycleButtons shows the buttons on the
			// first intro, focus or Waka exit event.
			_CycleLeftBtn.gameObject.SetActive(false);
			_CycleRightBtn.gameObject.SetActive(false);
			_ScrollbarAnimator.SetBool("Hidden", true);

			_NewStampAnimator.SetBool("Hidden", true);
			
			StartCoroutine(UpdateScrollbarStatus());
		}

		private void OnDestroy()
		{
			if(!_Unregistred)
			{
				_Unregistred = true;
				if(FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);
				}
			}
			
			StopCoroutine(UpdateScrollbarStatus());
		}

		private void Update()
		{
			// Fast scrolling hides the name each frame; it comes back only through
			// UpdateNameRenderer on a later intro, focus or Waka exit event.
			if(_IslandScroller.velocity.magnitude > 200)
			{
				_NameRenderer.Hide();
			}
		}
		#endregion Unity Methods

		#region IFluxStoreObserver

		public override void Refresh(IFluxEvent refreshEvent)
		{
			// Intro finished, island focus and Waka exit run the same three updates, so buttons,
			// name and stamp are refreshed together for the focused island.
			if(refreshEvent is MKHubCameraIntroFinished)
			{
				UpdateCycleButtons();
				UpdateNameRenderer();
				UpdateNewStampRenderer();
			}
			else if(refreshEvent is MKHubNavigateToIsland)
			{
				_NameRenderer.Hide();
			}
			else if(refreshEvent is MKHubFocusInIsland)
			{
				UpdateCycleButtons();
				UpdateNameRenderer();
				UpdateNewStampRenderer();
			}
			else if(refreshEvent is MKHubPanelStateChanged)
			{
				HubScreenState state = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState;

				if(!_WakaMode && state == HubScreenState.Waka)
				{
					_WakaMode = true;
					_CycleLeftBtn.gameObject.SetActive(false);
					_CycleRightBtn.gameObject.SetActive(false);
					_NameRenderer.Hide();
					_ScrollbarAnimator.SetBool("Hidden", true);
					_NewStampAnimator.SetBool("Hidden", true);

					var rt = _IslandScroller.GetComponent<RectTransform>();
					_LastScrollPos = rt.anchoredPosition;
					// Pushing the scroller to (-6000, -6000) moves it away without deactivating
					// it; the saved position is put back when the state returns to None.
					rt.anchoredPosition = new Vector2(-6000, -6000);
				}
				else if(_WakaMode && state == HubScreenState.None)
				{
					var rt = _IslandScroller.GetComponent<RectTransform>();
					rt.anchoredPosition = _LastScrollPos;

					_WakaMode = false;

					UpdateCycleButtons();
					UpdateNameRenderer();
					UpdateNewStampRenderer();
				}
			}
		}

		/// <summary>
		/// Two-threshold loop on horizontal velocity: the scrollbar shows once |x| reaches the
		/// reveal threshold, stays at least 1.5 s, then hides when |x| is at or below the hide
		/// threshold. With both at 1, a flick at 300 reveals it, and it hides once the scroll
		/// coasts to 1 or less after those 1.5 s.
		/// </summary>
		private IEnumerator UpdateScrollbarStatus()
		{
			while(true)
			{
				while(Mathf.Abs(_IslandScroller.velocity.x) < _RevealScrollbarVelocityThreshold)
				{
					yield return null;
				}
				
				_ScrollbarAnimator.SetBool("Hidden", false); 
				yield return _ScrollbarHiddenToggleWaitTime;		

				while(Mathf.Abs(_IslandScroller.velocity.x) > _HideScrollbarVelocityThreshold)
				{
					yield return null;	 
				}

				_ScrollbarAnimator.SetBool("Hidden", true);
			}
		}

		private void UpdateCycleButtons()
		{
			if(!FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
			{
				return;
			}

			// A missing island list counts as zero islands, and a missing focused island as index
			// 0.
			int islandCount     = (FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.Islands?.Count ?? 0);
			HubIslandRenderer islandRenderer =
				FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.FocusedIsland;

			int     renderIndex      = islandRenderer != null ? islandRenderer.RenderIndex : 0;
			bool    goToPrevEnabled  = renderIndex > 0;
			// Example: with 5 islands, index 0 disables left only, index 4 disables right only,
			// index 2 enables both; with 0 islands both are disabled since 0 < -1 fails.
			bool    goToNextEnabled  = renderIndex < islandCount - 1;

			if(!_CycleLeftBtn.gameObject.activeSelf)
			{
				_CycleLeftBtn.gameObject.SetActive(true);
			}
			if(!_CycleRightBtn.gameObject.activeSelf)
			{
				_CycleRightBtn.gameObject.SetActive(true);
			}

			_CycleLeftBtn.interactable  = goToPrevEnabled;
			_CycleRightBtn.interactable = goToNextEnabled;
		}

		/// <summary>
		/// Only an in-range neighbour is dispatched; button interactability is recomputed in
		/// Refresh on focus events, not here.
		/// </summary>
		private void OnNextButtonClicked()
		{
			int renderIndex = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.FocusedIsland.RenderIndex + 1;

			List<HubIslandRenderer> islands = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.Islands;
			if(renderIndex < islands.Count)
			{
				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubNavigateToIsland
				                                               {
				                                                   TargetIsland = islands[renderIndex]
				                                               });
			}
		}

		private void OnPreviousButtonClicked()
		{
			int renderIndex = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.FocusedIsland.RenderIndex - 1;

			List<HubIslandRenderer> islands = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.Islands;
			if(renderIndex >= 0)
			{
				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubNavigateToIsland
				                                               {
				                                                   TargetIsland = islands[renderIndex]
				                                               });
			}
		}

		private void UpdateNameRenderer()
		{
			// The name stays hidden until the hub intro has been seen, and while scrolling faster
			// than 200.
			if(!HubNavigatorStore.IntroAlreadySeen || _IslandScroller.velocity.magnitude > 200)
			{
				_NameRenderer.Hide();
				return;
			}

			ICatalogItem    islandItem    = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.FocusedIsland.Item;
			string          islandName    = string.Empty; 
			
			// Content with a listed content type takes the islands database's localized name,
			// Surprisery as below, other types the item Title; content with no known type uses
			// Title; containers use the database entry for their container type; any other item
			// uses Title.
			if(islandItem.ItemType == CatalogItemType.Content)
			{
				ContentType? contentType  = UnitySingleton<ContentManager>.Instance.GetContentType(((CatalogContent) islandItem).ContentID);

				if(contentType.HasValue)
				{
					switch (contentType.GetValueOrDefault())
					{
						case ContentType.Surprisery:
							// Surprisery shows its localized name only while the daily surprise is
							// available, and otherwise the localized text under the key
							// daily_surprise_come_back_tomorrow.
							if(FluxBaseStore<SurpriseryStore>.Instance.IsDailySurpriseAvailable())
							{
								IslandResources resourcesForSurprisery = _IslandsDatabase.GetResourcesForIsland(contentType);
								if(resourcesForSurprisery != null && !string.IsNullOrEmpty(resourcesForSurprisery.LocalizedName))
								{
									islandName = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(resourcesForSurprisery.LocalizedName);
								}
							}
							else
							{
								islandName = UnitySingleton<MKLanguageManager>.Instance.GetTextValue("daily_surprise_come_back_tomorrow");
							}
							break;
						case ContentType.Planet:
						case ContentType.StoryMaker:
						case ContentType.AngryBirds:
						case ContentType.Emoji:
						case ContentType.IxraDor:
						case ContentType.KidsRoom:
						case ContentType.DrawingsMagic:
							IslandResources resources = _IslandsDatabase.GetResourcesForIsland(contentType);
							if(resources != null && !string.IsNullOrEmpty(resources.LocalizedName))
							{
								islandName = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(resources.LocalizedName);
							}
							break;
						default:
							if(!String.IsNullOrEmpty(islandItem.Title))
							{
								islandName = islandItem.Title;
							}
							break;
					}
				}
				else
				{
					if(!String.IsNullOrEmpty(islandItem.Title))
					{
						islandName = islandItem.Title;
					}
				}
			}
			else if(islandItem.ItemType == CatalogItemType.Container)
			{
				CatalogContainerType containerType = ((CatalogContainer) islandItem).ContainerType;

				IslandResources resources = _IslandsDatabase.GetResourcesForIsland(containerType);
				if(resources != null && !string.IsNullOrEmpty(resources.LocalizedName))
				{
					islandName = UnitySingleton<MKLanguageManager>.Instance.GetTextValue(resources.LocalizedName);
				}
			}
			else
			{
				if(!String.IsNullOrEmpty(islandItem.Title))
				{
					islandName = islandItem.Title;
				}
			}

			// Any path that leaves the name empty, such as a missing database entry or a blank
			// Title, hides the renderer instead of showing an empty label.
			if(!string.IsNullOrEmpty(islandName))
			{
				_NameRenderer.Show(islandName);
			}
			else
			{
				_NameRenderer.Hide();
			}
		}

		private void UpdateNewStampRenderer()
		{
			if(!FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
			{
				return;
			}

			HubIslandRenderer   islandRenderer      = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.FocusedIsland;

			if(islandRenderer == null)
			{
				return;
			}

			ICatalogItem        item                = islandRenderer.Item;

			if(item == null)
			{
				return;
			}
			
			CatalogStore        catalogStore        = FluxBaseMonoBehaviourStore<CatalogStore>.Instance;

			// The stamp shows only for new content at scroll speed 200 or less after the intro; if
			// the item is new but the intro is unseen, the animator keeps its previous value.
			if(catalogStore.IsItemNewContent(item.ID) && _IslandScroller.velocity.magnitude <= 200)
			{
				if(HubNavigatorStore.IntroAlreadySeen)
				{
					_NewStampAnimator.SetBool("Hidden", false);
				}
			}
			else
			{
				_NewStampAnimator.SetBool("Hidden", true);
			}
		}

		#endregion IFluxStoreObserver
	}
}
