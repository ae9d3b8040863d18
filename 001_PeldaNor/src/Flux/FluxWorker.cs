/*
 * Abstract MonoBehaviour observer that does no store registration of its own.
 */
using UnityEngine;

namespace Flux
{
	public abstract class FluxWorker : MonoBehaviour, IFluxStoreObserver, FluxBaseWorker
	{
		#region IFluxStoreObserver implementation

		public abstract void Refresh (IFluxEvent refreshEvent);

		#endregion
	}
}
