/*
 * MonoBehaviour base for workers that follow the store chosen by StoreType. Enabling registers the
 * worker and triggers an immediate Refresh(null), and disabling unregisters unless the application
 * is quitting.
 */
using UnityEngine;

namespace Flux
{
	public abstract class FluxBaseMonoBehaviourWorker : MonoBehaviour, IFluxStoreObserver, IFluxRenderer
	{
		public abstract StoreType StoreType { get; }

		#region IFluxStoreObserver implementation
		public abstract void Refresh(IFluxEvent transition);
		#endregion

		public virtual void OnEnable()
		{
			// Throws if no store of this StoreType is registered yet, because the indexer returns
			// null.
			FluxDispatcher.Instance[this.StoreType].RegisterObserver(this);
		}

		private bool quittingApp;
		
		private void OnDisable()
		{
			if (!quittingApp) {
				var store = FluxDispatcher.Instance[this.StoreType];
				if (store != null) {
					store.UnregisterObserver(this);
				}
			}
		}
		
		private void OnApplicationQuit()
		{
			quittingApp = true;
		}
	}
}
