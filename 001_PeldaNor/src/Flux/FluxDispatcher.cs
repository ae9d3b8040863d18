/*
 * Process-wide dispatcher that holds at most one store per StoreType and forwards every action to
 * each registered store. The static constructor builds the singleton, and the thread that runs it
 * becomes the only thread allowed to dispatch. Stores are visited in ascending StoreType order
 * because the map is a SortedDictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

namespace Flux
{
	public class FluxDispatcher : IFluxDispatcher
	{
		#region Variables

		SortedDictionary<StoreType, IFluxStore> m_StoreList;
		private static readonly FluxDispatcher m_Instance;
		private Thread mainThread;

		#endregion

		#region Constructor


		private FluxDispatcher ()
		{
			m_StoreList = new SortedDictionary<StoreType, IFluxStore>();
			// Captured inside the static constructor, so this is whichever thread first touches
			// FluxDispatcher.
			mainThread = Thread.CurrentThread;
		}

		static FluxDispatcher()
		{
			m_Instance = new FluxDispatcher();
		}
		#endregion
		#region Getters

		public static FluxDispatcher Instance
		{
			get
			{
				return m_Instance;
			}
		}
		#endregion
		#region Indexor

		public IFluxStore this[StoreType type]
		{
			get
			{
				if (m_StoreList.ContainsKey(type))
				{
					return m_StoreList[type];
				}
				
				return null;
			}
		}
		#endregion
		#region IFluxDispatcher implementation

		public void RegisterStore(IFluxStore store)
		{
			if (store == null)
			{
				return;
			}
			
			if (!m_StoreList.ContainsKey(store.StoreType))
			{
				// A second store with the same StoreType is ignored and the first one stays.
				m_StoreList.Add(store.StoreType, store);
			}
		}

		public void UnregisterStore(IFluxStore store)
		{
			if (store == null)
			{
				return;
			}
			
			var t = store.StoreType;
			if (m_StoreList.ContainsKey(t))
			{
				m_StoreList.Remove(t);
			}
		}
		#endregion
		#region IFluxDispatcher implementation

		public void Dispatch(FluxAction action)
		{
			// DISPATCH SAFETY MEASURE! 
			if (!Thread.CurrentThread.Equals(mainThread))
			{
				Debug.LogException( new Exception("Trying to dispatch a flux action on a background thread"));
				// Actions from other threads are logged and dropped, not queued.
				return;
			}
			foreach(var item in m_StoreList)
			{
				// A store that dispatches inside OnDispatch runs a nested pass over all stores
				// before this loop continues.
				item.Value.OnDispatch(action);
			}
		}
		#endregion

        public IFluxStore GetStore(StoreType type)
        {
            IFluxStore result = null;
            if (m_StoreList.TryGetValue(type, out result))
                return result;
            return null;
        }
    }
}
