/*
 * MonoBehaviour base for views that follow the one store chosen by StoreType. Enabling registers
 * with that store, which refreshes the view at once, and disabling unregisters except during
 * application quit.
 */
using UnityEngine;

namespace Flux
{
	public abstract class FluxBaseMonoBehaviourRenderer : MonoBehaviour, IFluxStoreObserver, IFluxRenderer
	{
		public abstract StoreType StoreType { get; }

		#region IFluxStoreObserver implementation
		public abstract void Refresh (IFluxEvent transition);
		#endregion

		public virtual void OnEnable ()
		{
			// Precondition: the store must already be registered, since the dispatcher indexer
			// returns null for unknown types.
			FluxDispatcher.Instance[this.StoreType].RegisterObserver (this);
		}

		private bool quittingApp;

		private void OnDisable ()
		{
			if (!quittingApp) {
				var store = FluxDispatcher.Instance [this.StoreType];
				if (store != null) {
					store.UnregisterObserver (this);
				}
			}
		}

		private void OnApplicationQuit ()
		{
			quittingApp = true;
		}

	}

}
