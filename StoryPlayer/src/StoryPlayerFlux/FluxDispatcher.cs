using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;

#if UNITY_5 || UNITY_4_6
namespace StoryPlayerFlux
{
	/// <summary>
	/// Main FluxDispatcher Singlton for dispatching Flux Actions
	/// </summary>
	public class FluxDispatcher : IFluxDispatcher
	{
		SortedDictionary<StoreType, IFluxStore> m_StoreList;
		public Action<StoreType> OnStoreRegistered = (a) => { };
		static FluxDispatcher m_Instance = null;

		Thread mainThread = null;

		IFluxStore storeWaitingToBeAdded = null;
		IFluxStore storeWaitingToBeRemoved = null;
		bool isCyclingThroughStoreList = false;

		private FluxDispatcher()
		{
			m_StoreList = new SortedDictionary<StoreType, IFluxStore>();
			mainThread = Thread.CurrentThread;
		}

		/// <summary>
		/// Singleton Acces
		/// </summary>
		public static FluxDispatcher Instance{
			
			get{
				if(m_Instance == null)
				{
					m_Instance = new FluxDispatcher();
				}
				return m_Instance;
			}
		}
		
		/// <summary>
		/// Glue to get Stores directly from the Diwpacher indexing by StoreType
		/// </summary>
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
		
		/// <summary>
		/// Registers an store adding it to the store list
		/// </summary>
		public void RegisterStore (IFluxStore store){
			if (store == null)
			{
				return;
			}
			if (!m_StoreList.ContainsKey(store.StoreType))
			{
				if (isCyclingThroughStoreList) {
					storeWaitingToBeAdded = store;
					return;
				}
				else {
					m_StoreList.Add(store.StoreType, store);
					OnStoreRegistered(store.StoreType);
				}
			}
			
		}
		/// <summary>
		/// Unregisters a store from the Dispatcher
		/// </summary>
		public void UnregisterStore (IFluxStore store){
			if (store == null)
			{
				return;
			}
			
			StoreType _storeType = store.StoreType;
			if (m_StoreList.ContainsKey(_storeType))
			{
				if (isCyclingThroughStoreList) {
					storeWaitingToBeRemoved = store;
					return;
				}
				else {
					m_StoreList.Remove(_storeType);
				}
			}
		}
		/// <summary>
		/// Pass the action to all the stores so they can proceed to their OnDispatch methods in order to find if they have to do something with the dispatch
		/// </summary>
		public void Dispatch(FluxAction action)
		{
			
			if (!Thread.CurrentThread.Equals(mainThread))
			{
				Debug.LogException(new Exception("Trying to dispatch a flux action on a background thread"));
				return;
			}
			
			isCyclingThroughStoreList = true;
			foreach (KeyValuePair<StoreType, IFluxStore> store in m_StoreList)
			{
				store.Value.OnDispatch(action);
			}
			isCyclingThroughStoreList = false;

			if (storeWaitingToBeAdded != null) {
				m_StoreList.Add (storeWaitingToBeAdded.StoreType, storeWaitingToBeAdded);
				OnStoreRegistered(storeWaitingToBeAdded.StoreType);
				storeWaitingToBeAdded = null;
			}
			if (storeWaitingToBeRemoved != null) {
				m_StoreList.Remove (storeWaitingToBeRemoved.StoreType);
				storeWaitingToBeRemoved = null;
			}
		}
		
		/// <summary>
		/// Gets the store direcly by type from the Manager.
		/// </summary>
		public IFluxStore GetStore(StoreType type)
		{
			if (m_StoreList.ContainsKey(type))
			{
				return m_StoreList[type];
			}
			return null;
		}
		
	}
}
#endif
