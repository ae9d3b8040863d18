/*
 * Base for plain C# stores. Observers are kept in a list for duplicate checks and are notified
 * through a multicast event. Registration refreshes the observer at once with null. Subclasses
 * call EmitChanges from OnDispatch to push a null or typed event to all observers in registration
 * order.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Flux
{
	public abstract class FluxBaseStore : IFluxStore
    {
		public abstract StoreType StoreType { get; }

		private List<IFluxStoreObserver> m_RendererList;
		#region Constructor
		
		public FluxBaseStore()
		{
			m_RendererList = new List<IFluxStoreObserver>();
		}
		
		#endregion
		#region Type definitions

		delegate void RefreshCallback(IFluxEvent refreshEvent);

		#endregion
		#region Variables

		event RefreshCallback m_OnRefreh;

		#endregion
		#region IFluxStore implementation

		public void RegisterObserver(IFluxStoreObserver renderer)
        {
            // Will not allow a renderer to register more than once
            if (renderer != null && !m_RendererList.Contains(renderer))
            {
                m_RendererList.Add(renderer);
                m_OnRefreh += renderer.Refresh;
                renderer.Refresh(null);
            }
        }

        public void UnregisterObserver(IFluxStoreObserver renderer)
        {
            if (renderer != null && m_RendererList.Contains(renderer))
            {
                // Removal matches the delegate by target and method, the same pair added in
                // RegisterObserver.
                m_OnRefreh -= m_RendererList[m_RendererList.IndexOf(renderer)].Refresh;
                m_RendererList.Remove(renderer);
            }
        }

		public abstract void OnDispatch(FluxAction action);

		#endregion
		#region Emitter Methods

		protected void EmitChanges()
        {
            // The event field is null when no observer is subscribed.
            if (m_OnRefreh != null)
            {
                m_OnRefreh(null);
            }
        }

        protected void EmitChanges(IFluxEvent refreshEvent)
        {
            if (m_OnRefreh != null)
            {
                // If an observer throws, the observers subscribed after it are skipped.
                m_OnRefreh(refreshEvent);
            }
        }
		#endregion
	}
}
