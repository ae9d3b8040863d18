using UnityEngine;
using StoryPlayer;
using System.Collections.Generic;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	public abstract class FluxBaseMonoBehaviourStore<T> : MonoBehaviour, IFluxStore where T : MonoBehaviour
	{
		List<IFluxStoreObserver> m_ObserverList;
		List<RefreshCallback> m_OnRefreh = new List<RefreshCallback>();

		public abstract StoreType StoreType { get; }

		public abstract void OnDispatch(FluxAction action);

		public FluxBaseMonoBehaviourStore()
		{
			m_ObserverList = new List<IFluxStoreObserver>();
		}

		protected static object _instance = null;
		protected static bool _instantiated = false;

		virtual protected bool ShouldDestroyOnLoad() { return true; }

		virtual public void Awake()
		{
			if (!_instantiated) {
				_instance = this;
				_instantiated = true;

				if (!ShouldDestroyOnLoad ()) {
					DontDestroyOnLoad (gameObject);
				}
			}

			// Only one instance allowed per object type so destroy any dupes.
			else {
				Destroy (gameObject);
				return;
			}

			Initialize ();
		}

		/// <summary>
		/// Initialize this instance. Called by Awake. Good idea to use even if
		/// Unity's native Awake method isn't overwritten.
		/// </summary>
		virtual protected void Initialize ()
		{
			EmitRefresh ();
		}

		void OnDestroy ()
		{
			if ((FluxBaseMonoBehaviourStore<T>)_instance == this) {
				_instance = null;
				_instantiated = false;
			}
		}

		/// <summary>
		/// Return true if an instance of the MonoSingleton currently exists.
		/// This method can be used without worrying about whether the object's
		/// death has been signaled yet by C#'s garbage collector.
		/// </summary>
		public static bool InstanceExists { get { return _instantiated; } }

		/// <summary>
		/// Static accessor for the singleton instance.
		/// </summary>
		public static T Instance {
			get {
				if (quittingApp) {
					return null;
				}

				if (!_instantiated) {
                    new GameObject(typeof(T).Name).AddComponent<T>();
				}

				return (T)_instance;
			}
		}

		static bool quittingApp = false;

		void OnEnable ()
		{
			if (!object.ReferenceEquals (_instance, this)) {
				return;
			}
			FluxDispatcher.Instance.RegisterStore (this);
			registered = true;
		}

		bool registered = false;

		void OnDisable ()
		{
			if (ShouldDestroyOnLoad () && !quittingApp && registered) {
				FluxDispatcher.Instance.UnregisterStore (this);
			}
		}

		void OnApplicationQuit ()
		{
			quittingApp = true;
		}

		public void RegisterObserver (IFluxStoreObserver renderer)
		{
			if (renderer != null && !m_ObserverList.Contains (renderer)) {
				m_ObserverList.Add (renderer);

				m_OnRefreh.Add (renderer.Refresh);

				renderer.Refresh (null);
			}
		}

		public void UnregisterObserver (IFluxStoreObserver renderer)
		{
			if (renderer != null && m_ObserverList.Contains (renderer)) {
				m_OnRefreh.Remove (m_ObserverList [m_ObserverList.IndexOf (renderer)].Refresh);
				m_ObserverList.Remove (renderer);
			}
		}

		protected void EmitRefresh ()
		{
			m_OnRefreh.ForEachRemovalSafe (obj => obj (null));
		}

		protected void EmitRefresh (IFluxEvent refreshEvent)
		{	
			m_OnRefreh.ForEachRemovalSafe (obj => obj (refreshEvent));
		}

		public void DebugCount ()
		{

			Debug.LogError("Store number of renderers: " + m_OnRefreh.Count);
		}

		delegate void RefreshCallback (IFluxEvent transition);

	}
}
#endif
