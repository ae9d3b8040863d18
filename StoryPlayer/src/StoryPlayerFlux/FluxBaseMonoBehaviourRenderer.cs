/*
 * Base for MonoBehaviours that observe one store, chosen by the StoreType each subclass supplies.
 * OnEnable registers with the store if the dispatcher already has it; otherwise it waits for
 * OnStoreRegistered with a matching type, registers then and unsubscribes. OnDisable undoes both.
 */
using UnityEngine;

namespace StoryPlayerFlux{
	abstract public class FluxBaseMonoBehaviourRenderer : MonoBehaviour, IFluxStoreObserver, IFluxRenderer
	{
		private bool quittingApp;
		protected FluxBaseMonoBehaviourRenderer(){
			
		}
	
		public abstract StoreType StoreType{
			get;
		}

		public virtual void OnEnable(){
			IFluxStore store = FluxDispatcher.Instance [StoreType];
			if(store != null){
				store.RegisterObserver (this);
			}else{
				FluxDispatcher.Instance.OnStoreRegistered += OnStoreRegistered;
			}
		}

		private void OnStoreRegistered(StoreType type){
			if(type == StoreType){
				FluxDispatcher.Instance [StoreType].RegisterObserver (this);
				FluxDispatcher.Instance.OnStoreRegistered -= OnStoreRegistered;
			}

		}

		private void OnDisable(){
			// Skipped during quit, which OnApplicationQuit flags.
			if(!quittingApp){
				FluxDispatcher.Instance.OnStoreRegistered -= OnStoreRegistered;

				IFluxStore store = FluxDispatcher.Instance [StoreType];
				if(store != null){
					store.UnregisterObserver (this);
				} 
			}
		}

		private void OnApplicationQuit(){
			quittingApp = true;
		}

		abstract public void Refresh(IFluxEvent transition);

	}
}
