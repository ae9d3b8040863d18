using System;
using System.Collections.Generic;
using System.Threading;


namespace FluxUnity
{
    /// <summary>
    /// A Flux store that listens to a central and it reacts to updates (if it is registered) and
    /// propagates it to renderers that are registered as listeners
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class FluxBaseStore<T> : IFluxStore where T : new()
    {
        /// <summary>
        /// Event that calls a subscribe when changes has taken place
        /// </summary>
        private delegate void RefreshCallback(IFluxEvent refreshEvent);

        /// <summary>
        /// Created on the first RegisterObserver; until then unregistering and emitting do nothing.
        /// </summary>
        private List<IFluxStoreObserver> _RendererList;
        private event RefreshCallback _OnRefresh;


        public abstract int FluxStoreID { get; }
        public abstract IFluxDispatcher Dispatcher { get; }


        /// <summary>
        /// Register a flux renderer to keep track of changes
        /// </summary>
        /// <param name="renderer"></param>
        public void RegisterObserver(IFluxStoreObserver renderer)
        {
            if(_RendererList == null)
            {
                _RendererList = new List<IFluxStoreObserver>();
            }
            if(renderer != null && !_RendererList.Contains(renderer))
            {
                _RendererList.Add(renderer);
                // The delegate is combined once per observer, since the Contains check above
                // blocks duplicates.
                _OnRefresh += renderer.Refresh;
                // The same immediate first refresh as the MonoBehaviour store, with a null event.
                renderer.Refresh(null);
            }
        }

        /// <summary>
        /// Don't notice if observer does not want it
        /// </summary>
        /// <param name="renderer"></param>
        public void UnregisterObserver(IFluxStoreObserver renderer)
        {
            if(renderer != null && _RendererList != null && _RendererList.Contains(renderer))
            {
                // Subtracts the delegate from the stored instance so the same method is removed
                // from the event.
                _OnRefresh -= _RendererList[_RendererList.IndexOf(renderer)].Refresh;
                _RendererList.Remove(renderer);
            }
        }


        protected void EmitChanges()
        {
            if (_OnRefresh != null) 
            { _OnRefresh(null); }
        }

        protected void EmitChanges(IFluxEvent refreshEvent)
        {
            if (_OnRefresh != null)
            { _OnRefresh(refreshEvent); }
        }

        /// <summary>
        /// Singleton thing beyound here
        /// </summary>
        private static readonly T _Instance;
        public static T Instance { get { return _Instance; } }
        protected System.Threading.Thread _MainThread;


        /// <summary>
        /// Dispath the Action to all the stores
        /// </summary>
        /// <param name="action"></param>
        public virtual void OnDispatch(IFluxAction action)
        {
            // Subclasses must override this; the dispatcher calls it for every action.
            throw new Exception("Not implemented");
        }


        /// <summary>
        /// Register with the dispatcher
        /// </summary>
        protected FluxBaseStore()
        {
            // The static constructor builds the only instance; any later construction, where
            // _Instance is already set, throws.
            if (_Instance != null)
            {
                throw new Exception(string.Format("An instance of {0} already exists at {0}.instance. That's what \"Singleton\" means. You can't create another.", typeof(T)));
            }
            _MainThread = Thread.CurrentThread;
            // Dispatcher is abstract, so a subclass property is read before its constructor body
            // runs; it cannot depend on fields set there.
            Dispatcher.RegisterStore(this);
            this.Initialize();
        }


        /// <summary>
        /// Override this in your implementation (with no calls to EmitChanges() or EmitChanges(IFluxEvent) because this is called before anyone listens
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Runs on first use of FluxBaseStore&lt;T&gt;, which makes the instance and registers it
        /// with the dispatcher.
        /// </summary>
        static FluxBaseStore()
        {
            _Instance = new T();
        }

    }
}
