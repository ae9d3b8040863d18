/*
 * Picks which onboarding hint to show, runs it through the OnBoardingControl overlay and announces
 * it with ONBOARDING_TYPE_ACTIVATED. Start registers with OnBoardingStore, and ProcessState reruns
 * at start, on every OnBordingStateChanged event and on every level load. In the home section, a
 * hint that is already running stays until its done flag is set. Otherwise the hints go in order
 * of priority: daily tap, then island swipe, then avatar picker, then hide. Outside the home
 * section, a content swipe hint shows until HasSwipedContent is set. OnSwipeEnd reports that swipe
 * once the catalog scroller has moved far enough.
 */
using UnityEngine;
using System.Collections;
using PeldaNor;
using UnityEngine.UI;

using Flux;
using PeldaNor.Flux;

public class HomeOnBoarding : FluxBaseRenderer
{

    /// <summary>
    /// Its CameraScroller is where the island swipe hint is placed.
    /// </summary>
    public NewHomeCameraRenderer CamRenderer;

    /// <summary>
    /// Holds the ScrollRect that OnSwipeEnd reads, and is where the content swipe hint is placed
    /// outside the home section.
    /// </summary>
    public GameObject CatalogScroller;

    public GameObject CloseButton;

	/// <summary>
	/// Set only in Start when onboarding can run, so it stays null on an instance that deactivated
	/// itself; OnLevelWasLoaded relies on that null.
	/// </summary>
	private OnBoardingStore _Store;

	private OnBoardingControl _Control;

    /// <summary>
    /// The home hint now on screen, or null for none. Later ProcessState runs use it to leave a
    /// running hint alone instead of starting it again.
    /// </summary>
    private OnBoardingType? _CurrentType;

    /// <summary>
    /// Target of the daily tap hint; ProcessState waits until this object is active before placing
    /// the hand on it.
    /// </summary>
    public GameObject DailyButton;

    public GameObject ChildPickerButton;

	// New Catalog /////
	public NewHomeCatalogRenderer NewHomeCatalogRenderer;
	// Use this for initialization
	void Start ()
	{
      // When onboarding is unavailable the object turns itself off and never registers, so no hint
      // is ever run from it.
      if (OnBoardingStore.Instance.CanDoOnboarding)
		{
			_Store = OnBoardingStore.Instance;
			_Store.RegisterObserver(this);
			
            StartCoroutine(ProcessState());
		}
        else
        {
            gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Every matching event starts a new ProcessState coroutine; the _CurrentType checks inside it
	/// stop a repeat run from starting the same home hint twice.
	/// </summary>
	public override void Refresh(IFluxEvent refreshEvent)
	{
        if (refreshEvent is OnBordingStateChanged)
        {
            StartCoroutine(ProcessState());
        }

	}

    /// <summary>
    /// Rechecks the hint after a scene load, but only on an instance that registered in Start.
    /// </summary>
    public void OnLevelWasLoaded (int level)
    {
        if (_Store != null)
        {
            StartCoroutine(ProcessState());
        }
    }




    IEnumerator ProcessState()
	{

        if(CatalogStore.Instance.currentSection.isHomeSection)
        {
            // While a Waka game or the avatar editor is open, the overlay is hidden and
            // _CurrentType is cleared, so the hint is chosen again once the user returns.
            if ((AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.WakaGame) || (AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.ChildAvatarEdit))
            {
                if (AssetSingleton<OnBoardingControl>.Instance != null)
                {
                    AssetSingleton<OnBoardingControl>.Instance.Hide();
                }
                _CurrentType = null;
                yield break;
            }

            // A running hint is dropped once its own done flag is set, which lets the chain below
            // move on to the next hint.
            if (_CurrentType != null)
            {
                if (_CurrentType == OnBoardingType.TapSurprise && _Store.HasDoneDaily)
                    _CurrentType = null;
                else if (_CurrentType == OnBoardingType.SwipeIslands && _Store.HasSwipedIslands)
                    _CurrentType = null;
            }

            // A hint that is still unfinished keeps running; stopping here avoids replaying its
            // delays and dispatch.
            if (_CurrentType != null)
                yield break;


			// Daily
			if (!_Store.HasDoneDaily && SurpriseryStore.Instance.DailyInfo != null)
            {
                // TapSurprise is stored here, matching what gets dispatched and what the done
                // check above compares against.
                _CurrentType = OnBoardingType.TapSurprise;
                // The overlay is a prefab singleton that may not be loaded yet, so each branch
                // waits for its instance before using it.
                Coroutine<OnBoardingControl> result = this.StartCoroutine<OnBoardingControl>(AssetSingleton<OnBoardingControl>.WaitForInstance());
				yield return result.coroutine;



                // Polls every frame until the daily button is active, so the hand is not placed on
                // a hidden target.
                yield return new WaitUntil(() =>
                    {
                        bool a = true;

                        return (DailyButton.activeSelf == a);
                    })
                ;

                // The negative x in (-0.4, 0.4) mirrors the hand horizontally and shrinks it to
                // 40%.
                AssetSingleton<OnBoardingControl>.Instance.ShowClicker(DailyButton, new Vector2(-0.4f, 0.4f));
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_TYPE_ACTIVATED, OnBoardingType.TapSurprise));
            }
            else
                // show swiper
            if (!_Store.HasSwipedIslands)
            {
                _CurrentType = OnBoardingType.SwipeIslands;
                Coroutine<OnBoardingControl> result = this.StartCoroutine<OnBoardingControl>(AssetSingleton<OnBoardingControl>.WaitForInstance());
				yield return result.coroutine;
				// Waits three seconds before the island swipe hint, except when the user has just
				// come back from the Surprisery.
				if (AppNavigationStore.Instance.PreviousNavigationState != AppNavigationStore.AppNavigationState.Surprisery)
					yield return new WaitForSeconds(3);

                // If the islands are not built yet, the coroutine ends with _CurrentType still set
                // to SwipeIslands. Later runs then return early until HasSwipedIslands is set.
                if (NewHomeCatalogRenderer.IslandRenderers == null)
                {
                    yield break;
                }
					
                CatalogIslandRenderer dailySupriseIsland = NewHomeCatalogRenderer.IslandRenderers
                    .Find(island => island.Item.isReferenceToSurpriserySection);

                AssetSingleton<OnBoardingControl>.Instance.ShowSwiper(CamRenderer.CameraScroller.gameObject);
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_TYPE_ACTIVATED, OnBoardingType.SwipeIslands));
            }
                else
                    // avatar
                if (UserManagerStore.Instance.CurrentUser.IsGuest && string.IsNullOrEmpty(UserManagerStore.Instance.CurrentChild.Gender))
                {
                    _CurrentType = OnBoardingType.TapAvatarPicker;
                Coroutine<OnBoardingControl> result = this.StartCoroutine<OnBoardingControl>(AssetSingleton<OnBoardingControl>.WaitForInstance());
                    yield return result.coroutine;
                    yield return new WaitForSeconds (4f);
                AssetSingleton<OnBoardingControl>.Instance.ShowClicker(ChildPickerButton, new Vector2(-0.4f, 0.4f));
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_TYPE_ACTIVATED, OnBoardingType.TapAvatarPicker));

                }
                else if (AssetSingleton<OnBoardingControl>.Instance != null)
                    AssetSingleton<OnBoardingControl>.Instance.Hide();
        }
        else
        {
            if (!_Store.HasSwipedContent)
            {
                // Clears the home hint so it is chosen again on return to the home section.
                _CurrentType = null;
                Coroutine<OnBoardingControl> result = this.StartCoroutine<OnBoardingControl>(AssetSingleton<OnBoardingControl>.WaitForInstance());
                yield return result.coroutine;
                // Hide runs first, so any home hint is stopped before the content swiper takes its
                // place.
                AssetSingleton<OnBoardingControl>.Instance.Hide();
                AssetSingleton<OnBoardingControl>.Instance.ShowSwiper(CatalogScroller);
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_TYPE_ACTIVATED, OnBoardingType.SwipeContent));
            }
            else if (AssetSingleton<OnBoardingControl>.Instance != null)
                AssetSingleton<OnBoardingControl>.Instance.Hide();
        }
	}

	public void OnSwipeEnd()
	{
        var scroller = CatalogScroller.GetComponent<ScrollRect>();

        Debug.LogError("OnSwipeEnd " + scroller.horizontalNormalizedPosition);

		// The scroll position runs from 0 to 1, so, for example, 0.3 ends the hint and reports the
		// swipe, while 0.2 does nothing.
		if (scroller.horizontalNormalizedPosition >= .25f)
		{
			AssetSingleton<OnBoardingControl>.Instance.Hide();
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_SWIPED_CONTENT, null));
        }
	}

	/// <summary>
	/// Makes sure OnDestroy unregisters from the store no more than once.
	/// </summary>
	bool m_Uregistered = false;
	void OnDestroy()
	{
        if (!m_Uregistered)
        {
			m_Uregistered = true;
			OnBoardingStore.Instance.UnregisterObserver(this);
		}
	}
}
