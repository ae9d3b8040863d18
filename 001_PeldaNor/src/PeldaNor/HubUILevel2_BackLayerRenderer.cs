/*
 * Shows a downloaded background image behind the level-2 hub when a container flagged
 * IsThematiChannel is opened, and removes it when the container closes. Show and Hide are called
 * only from Refresh on the two container events, and the open delay comes from the navigation
 * event's OpenDelay rather than the parameter's default.
 */
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class HubUILevel2_BackLayerRenderer : FluxBaseRenderer
	{
		[SerializeField] private RawImage _BgImage;
		[SerializeField] private GameObject _BgImageContainer;

		private bool _Unregistered;

		private void Start()
		{
			_BgImageContainer.SetActive(false);
			FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if(!_Unregistered && FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
			{
				_Unregistered = true;
				FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);
			}
		}

		private void Show(CatalogContainer container, float delay = 0.5f)
		{
			// Containers without the flag, or with an empty BackgroundImageUrl, leave the
			// background as it is.
			if(container.IsThematiChannel)
			{
				string url = container.BackgroundImageUrl;
				Debug.LogError(url);
				if(!string.IsNullOrEmpty(url))
				{
					StartCoroutine(ActivateDelayed(url, delay));
				}
			}
		}

		private void Hide(float delay = 0.25f)
		{
			// The delayed deactivation starts only when the container is showing.
			if(_BgImageContainer.activeSelf)
			{
				StartCoroutine(DeactiveDelayed(delay));
			}
			else
			{
				if(_BgImageContainer.activeSelf)
				{
					_BgImageContainer.SetActive(false);
				}
			}
		}

		private IEnumerator ActivateDelayed(string url, float delay)
		{
			// Loading starts before the wait and sets the texture in its callback, so the
			// container can appear before or after the image arrives; the other callback does
			// nothing.
			ImageHelper.LoadImage(
			                      gameObject, 
			                      url, 
			                      null,
			                      texture => { _BgImage.texture = texture; }, 
			                      () => { },
			                      false
			                     );

			yield return new WaitForSeconds(delay);
			_BgImageContainer.SetActive(true);
		}

		private IEnumerator DeactiveDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);
			// Clearing the texture before hiding keeps a later container from showing this image
			// while its own is loading.
			_BgImage.texture = null;
			_BgImageContainer.SetActive(false);
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is MkHubNavigateToIslandContainer)
			{
				MkHubNavigateToIslandContainer navigate = (MkHubNavigateToIslandContainer) refreshEvent;
				Show(navigate.Container, navigate.OpenDelay);
			}
			else if(refreshEvent is MkHubCloseIslandContainer)
			{
				Hide();
			}
		}
	}
}
