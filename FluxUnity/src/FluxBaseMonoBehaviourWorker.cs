using UnityEngine;

namespace FluxUnity
{
    /// <summary>
    /// Observes exactly one Store; unlike the renderer there is no multi-store option and no null
    /// check.
    /// </summary>
    public abstract class FluxBaseMonoBehaviourWorker : MonoBehaviour, IFluxRenderer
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
        /// this is called on the enabling and disabling of the monobehaviour so that stores with monobehaviour can work with the dispatcher
        /// </summary>
        public virtual void OnEnable()
        {
            Store.RegisterObserver(this);
        }

        void OnDisable()
        {
            // At application quit the store may already be destroyed, so unregistering is skipped.
            if (_QuittingApp)
            { return; }
            Store.UnregisterObserver(this);
        }

        void OnApplicationQuit()
        {
            _QuittingApp = true;
        }
    }
}
