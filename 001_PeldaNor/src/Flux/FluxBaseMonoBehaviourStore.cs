/*
 * Base for MonoBehaviour stores that act as one-per-type singletons. The first instance to Awake
 * claims the static slot and later copies destroy themselves. While it is enabled, the singleton
 * is registered with FluxDispatcher, which calls OnDispatch for every action. Observers register
 * here and are refreshed whenever a subclass calls EmitRefresh.
 */
using System.Collections.Generic;

using UnityEngine;
using FluxUnity;

namespace Flux
{
	public abstract class FluxBaseMonoBehaviourStore<T> : MonoBehaviour, IFluxStore where T : MonoBehaviour
	{
		public abstract StoreType StoreType { get; }

		private List<IFluxStoreObserver> m_ObserverList;
		private List<RefreshCallback> m_OnRefreh = new List<RefreshCallback>();
		private bool registered = false;

		public FluxBaseMonoBehaviourStore ()
		{
			m_ObserverList = new List<IFluxStoreObserver> ();
		}

		/// <summary>
		/// Static fields of a generic class are separate for each T, so every store type keeps its
		/// own singleton.
		/// </summary>
		protected static object _instance;
		protected static bool _instantiated = false;
		private static bool quittingApp = false;

		protected virtual bool ShouldDestroyOnLoad ()
		{
			return true;
		}

		public virtual void Awake ()
		{
			if (!_instantiated) {
				_instance = this;
				_instantiated = true;
				if (!ShouldDestroyOnLoad ()) {
					DontDestroyOnLoad (gameObject);
				}
			} else {
				// A duplicate destroys itself and skips Initialize, and the check in OnEnable
				// keeps it out of the dispatcher.
				Destroy (gameObject);
				return;
			}

			this.Initialize ();
		}

		protected virtual void Initialize ()
		{
			this.EmitRefresh ();
		}

		private void OnDestroy ()
		{
			// Only the singleton clears the slot, so destroying a duplicate leaves the live
			// instance in place; after that, Instance creates a fresh one.
			if (_instance == this) {
				_instance = null;
				_instantiated = false;
			}
		}

		public static bool InstanceExists {
			get {
				return _instantiated;
			}
		}

		public static T Instance {
			get {
				if (!_instantiated) {
					// AddComponent runs Awake on the new component, which fills _instance before
					// the cast below.
					new GameObject (typeof(T).Name).AddComponent<T>();
				}
				return _instance as T;
			}
		}

		private void OnEnable ()
		{
			if (!object.ReferenceEquals (_instance, this)) {
				return;
			}
			FluxDispatcher.Instance.RegisterStore (this);
			registered = true;
		}

		private void OnDisable ()
		{
			// Persistent stores stay registered with the dispatcher while disabled; scene stores
			// leave it, except during quit.
			if (ShouldDestroyOnLoad () && !quittingApp && registered) {
				FluxDispatcher.Instance.UnregisterStore (this);
			}
		}

		private void OnApplicationQuit ()
		{
			quittingApp = true;
		}

		#region IFluxStore implementation

		public void RegisterObserver (IFluxStoreObserver renderer)
		{
			if (renderer != null) {
				if (!m_ObserverList.Contains (renderer)) {
					m_ObserverList.Add (renderer);
					m_OnRefreh.Add (renderer.Refresh);
					// The new observer renders the current state right away instead of waiting for
					// the next emit.
					renderer.Refresh (null);
				}
			}
		}

		public void UnregisterObserver (IFluxStoreObserver renderer)
		{
			if (renderer != null) {
				if (m_ObserverList.Contains (renderer)) {
					// Delegates compare equal by target and method, so this removes the entry
					// added at registration.
					m_OnRefreh.Remove (m_ObserverList [m_ObserverList.IndexOf (renderer)].Refresh);
					m_ObserverList.Remove (renderer);
				}
			}
		}

		public abstract void OnDispatch (FluxAction action);

		#endregion

		#region Emitter Methods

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
			Debug.LogError ("Store number of renderers: " + m_OnRefreh.Count);
		}

		#endregion
		#region Type definitions

		delegate void RefreshCallback (IFluxEvent transition);

		#endregion
	}
}
