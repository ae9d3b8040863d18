using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace FluxUnity
{
    /// <summary>
    /// Scene-bound store that is a single shared instance per T; a second copy destroys its own
    /// GameObject in Awake.
    /// </summary>
    public abstract class FluxBaseMonoBehaviourStore<T> : MonoBehaviour, IFluxStore where T : MonoBehaviour
    {
        public abstract int FluxStoreID { get; }

        public abstract IFluxDispatcher Dispatcher { get; }

        private List<IFluxStoreObserver> _ObserverList;
        /// <summary>
        /// Kept beside _ObserverList with the same order; entries are added and removed together.
        /// </summary>
        private List<RefreshCallback> _OnRefresh = new List<RefreshCallback>();
        private delegate void RefreshCallback(IFluxEvent transition);

        /// <summary>
        /// Static, so once any store of this T sees OnApplicationQuit, every instance of it skips
        /// unregistering.
        /// </summary>
        private static bool _QuittingApp = false;
        private bool _Registered = false;

        public FluxBaseMonoBehaviourStore() : base() {_ObserverList = new List<IFluxStoreObserver>(); }

        /// <summary>
        /// Make SIngleton -- code must be called by inheriting classes
        /// </summary>
        public virtual void Awake()
        {
            if (!_Instantiated)
            {
                _Instance = this;
                _Instantiated = true;
                if (!ShouldDestroyOnLoad())
                {
                    // The instance goes into DontDestroyOnLoad only when the subclass opts out of
                    // destruction.
                    DontDestroyOnLoad(gameObject);
                }
            }
            else
            {
                Destroy(gameObject);
                // Return before Initialize, so a duplicate never emits changes or runs subclass
                // setup.
                return;
            }
            this.Initialize();
        }

        /// <summary>
        /// This is called in the Awake() method -- the reason we added it is because in unity we can't have 
        /// inheriting classes with constructors, so they now implement Initialize() instead
        /// </summary>
        protected virtual void Initialize()
        {
            EmitChanges();
        }

        /// <summary>
        /// Destroy singleton reference on destroy if it is this copy and make sure loaded is set to false
        /// </summary>
        private void OnDestroy()
        {
            // A duplicate being destroyed must not clear the reference held by the surviving
            // instance.
            if (_Instance == this)
            {
                _Instance = null;
                _Instantiated = false;
            }
        }

        protected static object _Instance;
        protected static bool _Instantiated;

        public static bool InstanceExists { get { return _Instantiated; } }

        public static T Instance
        {
            get
            {
                if (!_Instantiated)
                {
                    // AddComponent runs Awake at once, which sets _Instance before the cast below.
                    GameObject storeObject = new GameObject(typeof(T).Name);
                    storeObject.AddComponent<T>();
                }
                return (T)_Instance;
            }
        }

        /// <summary>
        /// Register in the dispatcher on enable
        /// </summary>
        protected virtual void OnEnable()
        {
            Dispatcher.RegisterStore(this);
            this._Registered = true;
        }

        /// <summary>
        /// Unregister from the dispatcher and stop listening to the refresh events on disable
        /// </summary>
        protected virtual void OnDisable()
        {
            // Persistent stores stay registered across scene changes, so they are only removed
            // here when they are destroyed per scene.
            if(ShouldDestroyOnLoad() && !_QuittingApp && _Registered)
            {
               Dispatcher.UnregisterStore(this);
            }
        }

        private void OnApplicationQuit()
        {
            _QuittingApp = true;
        }

        /// <summary>
        /// Set the renderer here... you dont have to do that on the unity version since observer pattern is handled in the mono behaviour renderer
        /// </summary>
        /// <param name="renderer"></param>
        public void RegisterObserver(IFluxStoreObserver renderer)
        {
            if (renderer != null && !_ObserverList.Contains(renderer))
            {
                _ObserverList.Add(renderer);
                _OnRefresh.Add(renderer.Refresh);
                // New observers get an immediate Refresh(null) so they can draw the current state
                // without waiting for a change.
                renderer.Refresh(null);
            }
        }

        /// <summary>
        /// Don't notice if renderer does not want it. THIS WORKS FOR UNITY WHERE THE MONOBEHAVIOUR IS DESTROYED, BUT SHOULD NOT USUALLY BE USED
        /// </summary>
        /// <param name="renderer"></param>
        public void UnregisterObserver(IFluxStoreObserver renderer)
        {
            if (renderer != null && _ObserverList.Contains(renderer))
            {
                // Removes the delegate bound to the stored observer instance, which keeps both
                // lists aligned.
                _OnRefresh.Remove(_ObserverList[_ObserverList.IndexOf(renderer)].Refresh);
                _ObserverList.Remove(renderer);
            }
        }

        /// <summary>
        /// Emit Changes
        /// </summary>
        protected void EmitChanges()
        {
            // Observers may unregister themselves inside Refresh, so a removal-safe loop is used.
            _OnRefresh.ForEachRemovalSafe(obj => obj.Invoke(null));
        }

        protected void EmitChanges(IFluxEvent refreshEvent)
        {
            _OnRefresh.ForEachRemovalSafe(obj => obj.Invoke(refreshEvent));
        }

        /// <summary>
        /// Handle the Dispatch -- in inheriting classes fill in "actionType" and the "IFluxAction action"
        /// </summary>
        /// <param name="action"></param>
        public abstract void OnDispatch(IFluxAction action);

        public void DebugCount()
        {
            UnityEngine.Debug.LogError("Store number of renderers: " + _OnRefresh.Count);
        }

        /// <summary>
        /// Clean up the singleton code
        /// </summary>
        public virtual void Dispose()
        {
            // Clears the shared instance even if this is not it; the next Instance access makes a
            // new GameObject.
            this.Dispatcher.UnregisterStore(this);
            _Instance = null;
            _Instantiated = false;
        }

        protected virtual bool ShouldDestroyOnLoad() { return true; }
    }
}
