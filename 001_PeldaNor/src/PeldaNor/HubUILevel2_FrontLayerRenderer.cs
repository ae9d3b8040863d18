/*
 * Controls the level-2 foreground: opening a container shows the block panel and close button at
 * once and the items scroller after a delay, and closing hides all three. The close button
 * dispatches MkHubCloseIslandContainer, the event type Refresh reacts to for closing.
 */
using FluxUnity;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class HubUILevel2_FrontLayerRenderer : FluxBaseRenderer
	{
		[SerializeField] private GameObject             _BlockPanel;

		[SerializeField] private HubUIIslandItemsScroller _ItemsScroller;

		[SerializeField] private Button _CloseContainerButton;

		private bool                    _Unregistered;

		/// <summary>
		/// Handle of the pending ShowItemsWithDelay run, kept so CloseItems can stop it; otherwise
		/// closing within the delay would still let the scroller activate and fill afterwards.
		/// </summary>
		private Coroutine               _ShowItemsRoutine;

		#region Unity Methods

		private void Start()
		{
			FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);
			_CloseContainerButton.onClick.AddListener(() => FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MkHubCloseIslandContainer()));
		}

		private void OnDestroy()
		{
			if(!_Unregistered && FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
			{
				_Unregistered = true;
				FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);
			}
		}

		#endregion Unity Methods

		#region IRenderer

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is MkHubNavigateToIslandContainer)
			{
				CatalogContainer container = ((MkHubNavigateToIslandContainer) refreshEvent).Container;
				ShowItems(container);
			}
			else if(refreshEvent is MkHubCloseIslandContainer)
			{
				CloseItems();
			}
		}

		private void ShowItems(CatalogContainer container)
		{
			_ShowItemsRoutine = StartCoroutine(ShowItemsWithDelay(container));
			_CloseContainerButton.gameObject.SetActive(true);
			_BlockPanel.SetActive(true);
		}

		private void CloseItems()
		{
			if(_ShowItemsRoutine != null)
			{
				StopCoroutine(_ShowItemsRoutine);
				_ShowItemsRoutine = null;
			}
			// The scroller is closed and deactivated even if the delayed run never activated it.
			_ItemsScroller.CloseItems();
			_ItemsScroller.gameObject.SetActive(false);
			_CloseContainerButton.gameObject.SetActive(false);
			_BlockPanel.SetActive(false);
		}

		private IEnumerator ShowItemsWithDelay(CatalogContainer container, float delay = .5f)
		{
			// Timing: the scroller object is activated 0.5 s after the open event and ShowItems is
			// called 0.05 s later, about 0.55 s in all.
			yield return new WaitForSeconds(delay);
			
			_ItemsScroller.gameObject.SetActive(true);
			yield return new WaitForSeconds(.05f);
			
			_ItemsScroller.ShowItems(container);
		}

		#endregion IRenderer
	}
}
