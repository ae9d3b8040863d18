using UnityEngine;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	public abstract class FluxBaseMonoBehaviourWorker : MonoBehaviour, IFluxStoreObserver, IFluxRenderer
	{
		public abstract void Refresh (IFluxEvent transition);

		public abstract StoreType StoreType { get; }

		bool quittingApp = false;

		/// <summary>
		/// To override it, make sure to add base.OnEnable() at the end
		/// </summary>
		public virtual void OnEnable ()
		{

			IFluxStore s = FluxDispatcher.Instance[StoreType];
			if (s == null) {
				FluxDispatcher.Instance.OnStoreRegistered += OnStoreRegistered;
			} else {
				s.RegisterObserver (this);
			}
		}

		void OnStoreRegistered (StoreType type)
		{
			if (type != StoreType) {
				return;
			}

			FluxDispatcher.Instance[StoreType].RegisterObserver (this);
			FluxDispatcher.Instance.OnStoreRegistered -= OnStoreRegistered;
		}

		void OnDisable ()
		{
			if(!quittingApp){
				FluxDispatcher.Instance.OnStoreRegistered -= OnStoreRegistered;

				IFluxStore s = FluxDispatcher.Instance[StoreType];
				if (s != null) {
					s.UnregisterObserver (this);
				}
			}
		}

		void OnApplicationQuit ()
		{
			quittingApp = true;
		}
	}
}
#endif
