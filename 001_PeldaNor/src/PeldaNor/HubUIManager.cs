/*
 * Switches the hub between level 1, a set of objects, and level 2, one container, as island
 * containers open and close. It relays each panel state change as MKHubPanelProcessNewState
 * carrying the navigator's current state. Start activates level 1 and leaves the level-2 container
 * as it is.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
	public class HubUIManager : FluxBaseRenderer
	{
		[SerializeField] private GameObject[]   _HubLevel1Container;
		[SerializeField] private GameObject     _HubLevel2Container;

		private bool _Unregistered;

		private void Start()
		{
			FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);
			ShowLevel1(true);
		}

		private void OnDestroy()
		{
			if(!_Unregistered && FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
			{
				_Unregistered = true;
				FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);
			}
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is MkHubNavigateToIslandContainer)
			{
				// On open, level 1 is hidden before level 2 appears; on close, level 2 is hidden
				// before level 1 returns.
				ShowLevel1(false);
				_HubLevel2Container.gameObject.SetActive(true);
			}
			else if(refreshEvent is MkHubCloseIslandContainer)
			{
				_HubLevel2Container.gameObject.SetActive(false);
				ShowLevel1(true);
			}
			else if(refreshEvent is MKHubPanelStateChanged)
			{
				// continue the chain of states.. when needed..
				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubPanelProcessNewState
				{
					NewState = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState
				});
			}
		}

		private void ShowLevel1(bool show)
		{
			// Every object in the level-1 array is set alike, so an empty array changes nothing.
			foreach(GameObject go in _HubLevel1Container)
			{
				go.SetActive(show);
			}
		}
	}
}
