/*
 * Runs the Waka bubble game from the hub: entering the Waka state blocks input and starts the
 * game, and the game end event tears it down and requests state None. WakaBubbleStore is observed
 * only from the end of StartGame until OnGameEnded, while HubNavigatorStore is observed for the
 * component's life; OnDestroy removes both. Game start, end and star events are exposed as
 * UnityEvents.
 */
using FluxUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

using Object = UnityEngine.Object;

namespace PeldaNor
{
	public class HubWakaBubbleRenderer: FluxBaseRenderer
	{
		public UnityEvent OnGameStartedEvent;
		public UnityEvent OnGameEndedEvent;
		public UnityEvent OnStarEarnedEvent;
		
		[SerializeField] private GameObject _BlockPanel;
		private bool _Unregistered;

		private void Start()
		{
			FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if(!_Unregistered)
			{
				_Unregistered = true;
				if(FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);
				}
				if(FluxBaseMonoBehaviourStore<WakaBubbleStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.UnregisterObserver(this);
				}
			}
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is MKHubPanelStateChanged)
			{
				if(FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState == HubScreenState.Waka)
				{
					_BlockPanel.gameObject.SetActive(true);
					StartCoroutine(StartGame());
				}
			}
			else if(refreshEvent is MKWakaBubbleGameEndEvent)
			{
				_BlockPanel.gameObject.SetActive(false);
				OnGameEnded();
			}

			// A separate if, not an else-if, so star events are forwarded whichever branch above
			// ran.
			if(refreshEvent is MKWakaBubbleStarEarned)
			{
				OnStarEarnedEvent.Invoke();
			}
		}

		private void OnGameEnded()
		{
			// Every BaseWakaBubble in the scene is destroyed before the None request is
			// dispatched.
			Object.FindObjectsOfType<BaseWakaBubble>().ForEach((bubble) =>
			{
				bubble.Destroy();
			});

			FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel
			{
				NewState = HubScreenState.None
			});

			if(FluxBaseMonoBehaviourStore<WakaBubbleStore>.InstanceExists)
			{
				FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.UnregisterObserver(this);
			}

			OnGameEndedEvent.Invoke();
		}

		/// <summary>
		/// The loader is shown before MKWakaBubbleStart is dispatched; OnGameStartedEvent fires a
		/// frame later, and only then is this registered with WakaBubbleStore, whose end and star
		/// events Refresh handles.
		/// </summary>
		private IEnumerator StartGame()
		{
			
			yield return this.StartCoroutine<WakaLoader>(AssetSingleton<WakaLoader>.WaitForInstance()).coroutine;

			AssetSingleton<WakaLoader>.Instance.Show(delegate
			{
			}, false);

			FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKWakaBubbleStart());
			yield return null;

			OnGameStartedEvent.Invoke();
			
			FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.RegisterObserver(this);
		}
	}
}
