/*
 * Does no registration itself; Refresh runs only after something registers it with a store.
 */
using UnityEngine;

namespace Flux
{
    /// <summary>
    /// Flux base renderer.
    /// </summary>
    public abstract class FluxBaseRenderer : MonoBehaviour, IFluxStoreObserver, IFluxRenderer
    {
        #region IFluxStoreObserver implementation

        public abstract void Refresh(IFluxEvent refreshEvent);

        #endregion
    }
}
