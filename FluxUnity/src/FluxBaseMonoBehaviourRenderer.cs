using UnityEngine;

namespace FluxUnity
{
    /// <summary>
    /// Base for a view that observes one store, or several when Stores is overridden to return a
    /// non-null array.
    /// </summary>
    public abstract class FluxBaseMonoBehaviourRenderer : MonoBehaviour, IFluxRenderer
    {
        private bool _QuittingApp = false;
        /// <summary>
        /// Gets called when the store triggers a refresh notice
        /// </summary>
        public abstract void Refresh(IFluxEvent transition);

        /// <summary>
        /// Which store is this renderer paying attention to
        /// </summary>
        public abstract IFluxStore Store { get; }

        /// <summary>
        /// Returning null here makes OnEnable and OnDisable use the single Store instead.
        /// </summary>
        public virtual IFluxStore[] Stores
        {
            get { return null; }
        }

        /// <summary>
        /// this is called on the enabling and disabling of the monobehaviour so that stores with monobehaviour can work with the dispatcher
        /// </summary>
        public virtual void OnEnable()
        {
            if(Stores != null)
            {
                foreach(IFluxStore s in Stores)
                {
                    RegisterInStore(s);
                }
            }else
            {
                // Unlike unregistering, this does not check for null, so a null Store throws here.
                RegisterInStore(Store);
            }
        }

        void OnDisable()
        {
            // Objects torn down at quit skip unregistering, since the store may already be gone.
            if (_QuittingApp)
            { return; }
            if(Stores != null)
            {
                foreach(IFluxStore s in Stores)
                {
                    UnregisterFromStore(s);
                }
            }else
            {
                UnregisterFromStore(Store);
            }
            
        }

        private void UnregisterFromStore(IFluxStore store)
        {
            // The store may be destroyed before this renderer is disabled, so a null store is
            // skipped.
            if (store != null)
            {
                store.UnregisterObserver(this);
            }
        }

        private void RegisterInStore(IFluxStore store)
        {
            store.RegisterObserver(this);
        }

        void OnApplicationQuit()
        {
            _QuittingApp = true;
        }
    }
}
