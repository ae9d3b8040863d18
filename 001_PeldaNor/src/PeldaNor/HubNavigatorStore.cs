/*
 * Holds the hub's navigation state: which hub panel is open, which island has focus, and a static
 * breadcrumb stack of the catalog containers the child has entered. OnDispatch takes dispatcher
 * actions, updates that state and passes events on through EmitChanges. Opening a catalog item
 * branches by its type into launching or downloading content, going down into a container, or
 * starting the external video player. _FocusedIslandItem, the breadcrumb and IntroAlreadySeen are
 * static, so they keep their values when this store object is recreated. After the islands are
 * rebuilt, the store focuses the last island again and restores the container depth. Deep-link
 * codes are checked after the camera intro and whenever a code arrives.
 */
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class HubNavigatorStore : FluxBaseMonoBehaviourStore<HubNavigatorStore>
	{
		/// <summary>
		/// Most changes to this field are followed by an MKHubPanelStateChanged event;
		/// CloseCurrentContainer and NavigateToPreviouslyOpenedIsland set it without one.
		/// </summary>
		public HubScreenState CurrentHubScreenState;

		/// <summary>
		/// Keeps the catalog item rather than the renderer, because the renderers in Islands are
		/// replaced on each MKHubFinishedCreatingIslands and matched back to this item by
		/// reference.
		/// </summary>
		private static ICatalogItem _FocusedIslandItem;



		[SerializeField]
		private ScrollRect _IslandsScroller;

		[SerializeField]
		private GameObject _WebViewContainer;

		public override int FluxStoreID { get { return (int)MKAppStoreID.HubNavigator; } }
		public override IFluxDispatcher Dispatcher { get { return FluxDispatcher<MKDispatcher>.Instance; } }
		public static bool IntroAlreadySeen { get; private set; }
		/// <summary>
		/// This is the scroller's horizontal normalized position, from 0 at the left end to 1 at
		/// the right end.
		/// </summary>
		public float CurrentScrollProgress { get { return _IslandsScroller.horizontalNormalizedPosition; } }

		public float IslandsNormalizedSpacing { get; private set; }


		//stack of containers used when navigating in the hub
		private static Stack<CatalogContainer> _ContainerBreadcrumb = new Stack<CatalogContainer>();
		/// <summary>
		/// This returns the live stack, not a copy, so callers that change it also change the
		/// navigation depth.
		/// </summary>
		public static Stack<CatalogContainer> CurrentBreadcrumb { get { return _ContainerBreadcrumb; } }

		/// <summary>
		/// The code treats this level's numeric value as the breadcrumb depth: OpenItem pushes and
		/// increments together, CloseCurrentContainer pops and decrements together, and
		/// NavigateToPreviouslyOpenedIsland casts the stack count back to a level.
		/// </summary>
		public HubNavigationLevel CurrentNavLevel { get; private set; }

		public List<HubIslandRenderer> Islands { get; private set; }
		public HubIslandRenderer FocusedIsland { get; private set; }

		bool InternetAvailable { get { return UnitySingleton<InternetChecker>.Instance.HasInternet; } }


		// Use this for initialization
		private void Start()
		{
			CurrentHubScreenState = HubScreenState.None;
			CurrentNavLevel = HubNavigationLevel.First;
		}

		public override void OnDispatch(IFluxAction action)
		{
			if(action is MKHubOpenPanel)
            {
				HubScreenState newState = (action as MKHubOpenPanel).NewState;
				// Asking again for the panel that is already open does nothing and emits no event.
				if(CurrentHubScreenState != newState)
                {
					// A guest asking for the avatar picker leaves the state unchanged and emits
					// nothing.
					if(newState == HubScreenState.AvatarPicker && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                    {
						//Guests cannot open the avatar picker
						return;
                    }
					//parental gate needs to appear over full hub content because it's on top of hud
					if (CurrentHubScreenState == HubScreenState.None && newState == HubScreenState.ParentalGate)
                    {
						// The gate coroutine is only started; the state below is still set to
						// ParentalGate in the same call.
						StartCoroutine(ShowParentalGate());
                    }

					//update the state
					CurrentHubScreenState = newState;
					EmitChanges(new MKHubPanelStateChanged());
				}
			}
			else if (action is MKOpenPlanet)
            {
				ContentManager.OpenContent(ContentType.Planet);
            }
			else if (action is MkOpenSupMachine)
			{
				ContentManager.OpenMachine();
			}
			else if (action is MKOpenSup)
            {
				ContentManager.OpenSurprisery();
            }
			else if(action is MKOpenUserSettings)
            {
				ContentManager.OpenUserSettings();
				// Emits the original action so observers get its own type and data.
				EmitChanges((MKOpenUserSettings)action);
			}
			else if(action is MKOpenPrivacyPolicy)
            {
				//create webview with privdacy policy URL
				var url = AppConfig.GetPrivacyPolicyURL(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.GetLanguageCode);
				OpenWebView(url);
            }
			else if(action is MKHubCameraIntroFinished)
            {
				EmitChanges((MKHubCameraIntroFinished)action);
				// HubMascotRenderer reads this static flag in Start to decide whether to show the
				// mascot at once.
				IntroAlreadySeen = true;
				// Deep links are checked only after the intro, or later on MKReceivedDeepLinkCode.
				CheckDeepLink();
			}
			else if(action is MK_USR_SET_ACTIVE_CHILD)
            {
				// Switching the active child closes any open panel.
				if(CurrentHubScreenState != HubScreenState.None)
                {
					CurrentHubScreenState = HubScreenState.None;
					EmitChanges(new MKHubPanelStateChanged());
				}
            }
			else if(action is MKHubFocusInIsland)
            {
				FocusedIsland = (action as MKHubFocusInIsland).FocusedIsland;
				// Remembers the item so focus can be restored after the islands are rebuilt.
				_FocusedIslandItem = FocusedIsland.Item;
				EmitChanges((MKHubFocusInIsland)action);
			}
			else if(action is MKHubFinishedCreatingIslands)
            {
				var finishedAction = action as MKHubFinishedCreatingIslands;
				Islands = finishedAction.Islands;
				IslandsNormalizedSpacing = finishedAction.IslandSpacing;

				//when creating the islands, the first island is not known because the focused island takes into account only the available islands
				if (_FocusedIslandItem != null)
				{
					// On an interface type, == compares references, so only the same catalog item
					// object counts as a match; without one, focus falls back to the first island.
					FocusedIsland = Islands.FirstOrDefault(x => x.Item == _FocusedIslandItem);
					if (FocusedIsland != null)
					{
						// The focused island matched, so the earlier position and container depth
						// are restored over the next frames.
						StartCoroutine(NavigateToPreviouslyOpenedIsland());
					}
					else
					{
						FocusedIsland = Islands?[0];
					}
				}
				else
				{
					Islands = finishedAction.Islands;
					FocusedIsland = Islands?[0];
				}
			}
			else if (action is MkHubPassiveRefreshIslands)
			{
				EmitChanges((MkHubPassiveRefreshIslands)action);
			}
			else if (action is MKHubNavigateToIsland)
            {
				EmitChanges((MKHubNavigateToIsland)action);
			}
			else if(action is MKHubOpenContent)
            {
				var item = (action as MKHubOpenContent).Item;
				// Observers get the event before OpenItem changes any state or launches anything.
				EmitChanges((MKHubOpenContent)action);
				OpenItem(item);
            }
            else if (action is MkHubCloseIslandContainer)
            {
                // At the first level there is no container to close, so the action is ignored.
                if (CurrentNavLevel != HubNavigationLevel.First)
                {
                    CloseCurrentContainer();
                }
            }
            else if (action is MKCancelReasonToRegister || action is MKReasonDoRegister || action is MKReasonRegisterFailed)
            {
                // Every outcome of the reason-to-register panel (cancel, register, failure) closes
                // it, but only if that panel is the one open.
                if (CurrentHubScreenState == HubScreenState.ReasonToRegister)
                {
                    CurrentHubScreenState = HubScreenState.None;
                    EmitChanges(new MKHubPanelStateChanged());
                }
            }
			else if (action is MKAppRaterAccepted || action is MKAppRaterRejected || action is MKAppRaterLater)
            {
				if(CurrentHubScreenState == HubScreenState.AppRater)
                {
					CurrentHubScreenState = HubScreenState.None;
					EmitChanges(new MKHubPanelStateChanged());
                }
            }
			else if(action is MKParentGateCancel || action is MKParentGateVerified)
            {
				if(CurrentHubScreenState == HubScreenState.ParentalGate)
                {
					CurrentHubScreenState = HubScreenState.None;
					EmitChanges(new MKHubPanelStateChanged());
				}
            }
			else if(action is MKReceivedDeepLinkCode)
			{
				CheckDeepLink();
			}
		}

		private void CheckDeepLink()
        {
			// The scene is searched for the receiver on each check; with none present, nothing
			// happens.
			AppDeepLinkReceiver receiver = FindObjectOfType<AppDeepLinkReceiver>();
			if (receiver != null)
			{
				var deepLink = receiver.RetrieveCode();
				if (!string.IsNullOrEmpty(deepLink))
				{
					var contentType = ContentManager.Instance.GetTypeForQR(deepLink);

					// A code that maps to no content type is ignored without logging or tracking.
					if (contentType.HasValue)
					{
						Dispatcher.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
						{
							AnalyticsTrackEvent = new AnalyticsTrackEvent()
							{
								Category = "QR Code scan completed",
								Action = "Code -> " + deepLink,
								Label = ""
							}
						});

						var contentState = ContentManager.Instance.GetState(contentType.Value);
						// Only content in the Ready state is opened, with the code passed along;
						// any other state is only logged.
						if (contentState == ContentState.Ready)
						{
							Debug.Log($"QRCode {deepLink} is valid and will now open content {contentType.Value}");
							ContentManager.OpenContent(contentType.Value, null, null, deepLink, null);
							return;
						}

						Debug.Log($"Failed to open {contentType} because content state was {contentState}");
					}
				}
			}
		}


		private void CloseCurrentContainer()
        {
			// The level drops and the top container is removed together, keeping the level equal
			// to the stack depth.
			CurrentNavLevel--;
            _ContainerBreadcrumb.Pop();
            EmitChanges(new MkHubCloseIslandContainer());

			// When a parent container is still open, for example going from third level to second,
			// it is shown again after 0.5 seconds; at the first level the catalog panel state is
			// cleared instead.
			if (CurrentNavLevel == HubNavigationLevel.Second)
            {
				StartCoroutine(OpenCurrentStackContainer(0.5f));
			}
			else if (CurrentNavLevel == HubNavigationLevel.First)
			{
				CurrentHubScreenState = HubScreenState.None;
			}
		}
		
		private IEnumerator NavigateToPreviouslyOpenedIsland()
		{
			yield return null;
			// The first island navigation is emitted a frame after the islands were created, with
			// Time set to 0.
			EmitChanges(new MKHubNavigateToIsland() { TargetIsland = FocusedIsland, Time = 0 });
			
			yield return null;

			//should we continue where we stopped navigating?
			CurrentNavLevel = (HubNavigationLevel)_ContainerBreadcrumb.Count;
			if (CurrentNavLevel != HubNavigationLevel.First)
			{
				CurrentHubScreenState = HubScreenState.Catalog;

				var currentContainer = _ContainerBreadcrumb.Peek();
				EmitChanges(new MkHubNavigateToIslandContainer() { Container = currentContainer });
			}
			else
			{
				CurrentHubScreenState = HubScreenState.None;
			}
		}

		/// <summary>
		/// After the delay, it emits an open event and then a navigation event for the container
		/// now on top of the stack.
		/// </summary>
		private IEnumerator OpenCurrentStackContainer(float delay = 0.5f)
        {		
			yield return new WaitForSeconds(delay);

			var currentContainer = _ContainerBreadcrumb.Peek();
			EmitChanges((MKHubOpenContent)new MKHubOpenContent() { Item = currentContainer });
			EmitChanges(new MkHubNavigateToIslandContainer() { Container = currentContainer });
        }


		private void OpenItem(ICatalogItem item)
        {
			// Records the focused island's item, not the opened item, so a rebuild brings focus
			// back to the island the child came from.
			_FocusedIslandItem = FocusedIsland.Item;

			switch (item.ItemType)
            {
				case CatalogItemType.Content:
				{
					var contentID = (item as CatalogContent).ContentID;

					//Open surprisery or split content tree into its own navigation tree
					var cType = ContentManager.Instance.GetContentType(contentID);
					// An id with no content type is logged as an error and nothing opens.
					if (!cType.HasValue)
                    {
						Debug.LogError("Tried to open content with invalid id: " + contentID);
						return;
					}

					else if(cType == ContentType.Surprisery)
                    {
						//if user hasnt opened all daily yet, go to machine, otherwise, to surprisery
						bool dailyDone = SurpriseryStore.Instance.DailyUnlocked;
						bool dailyAvailable = SurpriseryStore.Instance.IsDailySurpriseAvailable();
						// With the daily surprise not yet unlocked but available, it opens the
						// machine; in every other case it opens the surprisery.
						if(!dailyDone && dailyAvailable)
                        {
							ContentManager.OpenMachine();
						}
						else
                        {
							ContentManager.OpenSurprisery();
						}
						break;
					}
					else if(cType == ContentType.StoryPlayer)
                    {
						// Without a link, nothing is dispatched or opened for a story.
						bool canOpen = !string.IsNullOrEmpty(item.Link);
						if (canOpen)
						{
							FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(item.ID.ToString(), CatalogItemProgress.State.Opened));

							var storyPlayerParams = new StoryPlayerParams
							{
								StoryURL = item.Link,
								StoryID = item.ID.ToString(),
								EnglishTitle = item.EnglishTitle,
								SceneIndex = 0
							};

							ContentManager.OpenStoryPlayer(storyPlayerParams);
							break;
						}
					}
					else
                    {
						// This flag limits progress events only on the download path; the Ready
						// path below always dispatches Opened.
						var sendNotifierEvent = !(cType == ContentType.Bubblezor || cType == ContentType.Hub || cType == ContentType.Minigames || cType == ContentType.Planet);
						var contentState = UnitySingleton<ContentManager>.Instance.GetState(cType.Value);
                        switch (contentState)
                        {
                            case ContentState.Ready:
                                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(item.ID.ToString(), CatalogItemProgress.State.Opened));
                                ContentManager.OpenContent(cType.Value, null);
                                break;
                            case ContentState.LocalContentMissing:
                            case ContentState.OutdatedAssetVersion:
                            // The download goes through only with internet. The state becomes
                            // Download while it runs, and OnFinished clears it and opens the
                            // content; content states other than the three listed here do nothing.
                            if (InternetAvailable)
                            {
                                EmitChanges(new MKItemStartDownload()
                                {
                                    Item = item,
					OnCanceled = null,
					OnFinished = () => {
						CurrentHubScreenState = HubScreenState.None;
						if (sendNotifierEvent)
						{
							FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(item.ID.ToString(), CatalogItemProgress.State.Opened));
						}
						ContentManager.OpenContent(cType.Value, null);
					},
					OnFailed = () => UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_GENERIC_NETWORK")),
					OnProgress = null
				});
                                if (sendNotifierEvent)
                                {
                                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(item.ID.ToString(), CatalogItemProgress.State.StartedDownloading));
                                }
                                CurrentHubScreenState = HubScreenState.Download;
                                break;
                            }
                            //cannot download; tell the child
                            UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"));
                            break;
                        }
                    }
                }
				break;
				case CatalogItemType.Container:
                {
					var container = item as CatalogContainer;

					//containers should never be empty, but, just in case...
					if (container.CatalogItems.Count == 0)
					{
						// For an empty container, a missing connection gets the no-network text
						// and otherwise the generic error.
						var containerEmptyMessage = InternetAvailable ? "ERROR_MESSAGE_GENERIC" : "ERROR_MESSAGE_NETWORK_NOT_AVAILABLE";

						UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue(containerEmptyMessage));
						break;
					}


					// A video container that isn't a thematic channel opens in the external video
					// service and returns to the hub through MKOpenHub; thematic channels are
					// entered like other containers.
					if (container.ContainerType == CatalogContainerType.Video){
						if(!container.IsThematiChannel){
							AppServiceManager.OpenVideoService(CatalogStore.VideoCatalog,(container as CatalogContainer),() => {FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());});
							break;
						}
					}
					CurrentNavLevel++;
					CurrentHubScreenState = HubScreenState.Catalog;

					// The push and the level increment happen together, keeping the level equal to
					// the stack depth.
					_ContainerBreadcrumb.Push(container);
					EmitChanges(new MkHubNavigateToIslandContainer() { Container = container });
				}
				
				break;
				case CatalogItemType.Video:

				// The playlist is the container on top of the breadcrumb; at the top hub level it
				// stays null and only the chosen video plays.
				CatalogContainer containerPlaylist = null;

				if (_ContainerBreadcrumb.Count > 0){
					containerPlaylist = _ContainerBreadcrumb.Peek();
				}

				var video = item as CatalogVideo;
				var externalVideoItem = new MKExternal.ExternalVideoItem(video.ID.ToString(),video.EnglishTitle,video.Link,video.Is360,false,video.IsDRMProtectedVideo);

				var externalVideoItemList = new List<MKExternal.ExternalVideoItem>();
				externalVideoItemList.Add(externalVideoItem);

				// The chosen video comes first, followed by the container's other videos in their
				// order, skipping the one with the same ID: for a container of A, B, C with B
				// chosen, the list is B, A, C.
				if(containerPlaylist != null){
					foreach(var catalogItem in containerPlaylist.CatalogItems){
						if (catalogItem.ItemType == CatalogItemType.Video && item.ID != catalogItem.ID){
				        	var catalogVideoItem = catalogItem as CatalogVideo;
				        	var externalVideoItemTmp = new MKExternal.ExternalVideoItem(catalogVideoItem.ID.ToString(),catalogVideoItem.EnglishTitle,catalogVideoItem.Link,catalogVideoItem.Is360,false,catalogVideoItem.IsDRMProtectedVideo);
				        	externalVideoItemList.Add(externalVideoItemTmp);	
						}
						
					}
				}

				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(item.ID.ToString(), CatalogItemProgress.State.Opened));
				// The container's title names the playlist, or null without a container, and
				// closing the player dispatches MKOpenHub.
				AppServiceManager.OpenVideoServiceWithName(externalVideoItemList, containerPlaylist?.EnglishTitle,false, () => {FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());});

				break;
            }
        }

		private void OpenWebView(string url)
        {
			// Removes any UniWebView already on _WebViewContainer; the new one is added to this
			// store's own GameObject.
			UniWebView webView = _WebViewContainer.GetComponent<UniWebView>();
			if(webView != null)
            {
				Destroy(webView);
            }

			webView = gameObject.AddComponent<UniWebView>();
			// The view is shown sliding up from the bottom edge over 0.4 seconds, with a spinner,
			// before loading starts.
			webView.autoShowWhenLoadComplete = false;
			webView.toolBarShow = true;
			webView.SetShowSpinnerWhenLoading(true);
			webView.Show(false, UniWebViewTransitionEdge.Bottom, 0.4f, null);
			webView.ShowToolBar(true);
			webView.Load(url);
			webView.SetSpinnerLabelText("");
		}


		private IEnumerator ShowParentalGate()
        {
			//if parent gate already exists, do not show
			if(AssetSingleton<ParentGate>.IsInstanciated)
            {
				yield break;
            }

			//wait for children of hud to be instanciated
			var coroutine1 = this.StartCoroutine<ParentGate>(AssetSingleton<ParentGate>.WaitForInstance());
			yield return coroutine1.coroutine;

			//Show parent gate
			var coroutine2 = AssetSingleton<ParentGate>.Instance.StartCoroutine<bool>(AssetSingleton<ParentGate>.Instance.ShowGate());
			yield return coroutine2.coroutine;

			//if verified, open parent settings
			if(coroutine2.Value)
            {
				// Goes back through the dispatcher, so OnDispatch opens the user settings and
				// emits the action.
				Dispatcher.Dispatch(new MKOpenUserSettings());
            }
        }
	}
}
