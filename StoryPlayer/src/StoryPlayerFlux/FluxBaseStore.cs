using UnityEngine;

#if UNITY_5 || UNITY_4_6
using System.Collections.Generic;
using System;

namespace StoryPlayerFlux
{
	public abstract class FluxBaseStore : IFluxStore
	{
		List<IFluxStoreObserver>	m_RendererList;

		public abstract StoreType	StoreType	{ get; }

		public abstract void OnDispatch(FluxAction action);

		public FluxBaseStore()
		{
			m_RendererList = new List<IFluxStoreObserver>();
		}

		public void RegisterObserver(IFluxStoreObserver renderer)
		{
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
				m_OnRefreh -= m_RendererList[m_RendererList.IndexOf(renderer)].Refresh;
				m_RendererList.Remove(renderer);
			}
		}

		delegate void RefreshCallback(IFluxEvent refreshEvent);

		event RefreshCallback m_OnRefreh;

		protected void EmitChanges()
		{
			if (m_OnRefreh != null)
			{
				m_OnRefreh(null);
			}
		}

		protected void EmitChanges(IFluxEvent refreshEvent)
		{
			if (m_OnRefreh != null)
			{
				m_OnRefreh(refreshEvent);
			}
		}

	}

}
#endif
