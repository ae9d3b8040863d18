using UnityEngine;

namespace FluxUnity
{
    /// <summary>
    /// Plain MonoBehaviour observer; it does not register itself with any store.
    /// </summary>
    public abstract class FluxWorker : MonoBehaviour, FluxBaseWorker, IFluxStoreObserver
    {
        /// <summary>
        /// Gets called when the store triggers a refresh notice
        /// </summary>
        public abstract void Refresh(IFluxEvent refreshEvent);
    }
}
