/*
 * Watches the hub navigator store and, each time an island gains focus and that island's catalog
 * item is content, dispatches a progress action that marks the item as viewed. It registers on
 * Start and unregisters once, on destroy.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
	public class HubIslandsViewNotifier : FluxBaseRenderer
	{
		private bool _Unregistered = false;

		void Start()
		{
			HubNavigatorStore.Instance.RegisterObserver(this);
		}

		void OnDestroy()
		{
			if (!_Unregistered && HubNavigatorStore.InstanceExists)
			{
				_Unregistered = true;
				HubNavigatorStore.Instance.UnregisterObserver(this);
			}
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is MKHubFocusInIsland)
			{
				var islandRenderer = HubNavigatorStore.Instance.FocusedIsland;

				if(islandRenderer.Item.ItemType == CatalogItemType.Content)
                {
					FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(islandRenderer.Item.ID.ToString(), CatalogItemProgress.State.Viewed));

				}
			}
		}
	}
}
