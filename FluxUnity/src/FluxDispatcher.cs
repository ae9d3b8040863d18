using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;

namespace FluxUnity
{
    /// <summary>
    /// Dispatcher : An implementation of the flux dispatcher that this implementation
    /// comes with. It is based on Singleton pattern
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FluxDispatcher<T> : IFluxDispatcher where T : new ()
    {
        /// <summary>
        /// The instance of the Singleton object
        /// </summary>
        private static readonly T _instance;

        /// <summary>
        /// Static Constructor
        /// </summary>
        static FluxDispatcher()
        {
            // The constructor sees _instance as null only during this call, which is what allows
            // it to run.
            _instance = new T();
        }

        protected System.Threading.Thread _MainThread;

        /// <summary>
        /// Dictionary of stores mapped to unique keys
        /// </summary>
        private SortedDictionary<int, IFluxStore> _StoreList = new SortedDictionary<int, IFluxStore>();

        /// <summary>
        /// Constructor
        /// </summary>
        protected FluxDispatcher()
        {
            if (_instance != null)
            {
                throw new Exception(string.Format("An instance of {0} already exists at {0}.instance. That's what \"Singleton\" means. You can't create another.", typeof(T)));
            }
            // Dispatch later accepts calls only from this thread, normally Unity's main thread.
            _MainThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        public static T Instance { get { return _instance; } }

        /// <summary>
        /// Checks whether a particular StoreID is in the list or not
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsStoreRegistered(int id)
        {
            return _StoreList.ContainsKey(id);
        }

        /// <summary>
        /// Gets the store for a given storeid
        /// </summary>

        /// <param name="id"></param>
        /// <returns></returns>
        public IFluxStore this[int id]
        {
            get
            {
                if(_StoreList.ContainsKey(id))
                {
                    return _StoreList[id];
                }
                return null;
            }
        }

        /// <summary>
        /// Registers any store with the storeId
        /// </summary>
        /// <param name="store"></param>
        /// <exception cref="System.Exception">
        /// Throws Exception if the storeId is already registered
        /// </exception>
        public void RegisterStore(IFluxStore store)
        {
            if(store == null) { return; }
            if (!_StoreList.ContainsKey(store.FluxStoreID))
            {
                _StoreList.Add(store.FluxStoreID, store);
            }
            else
            {
                // A second store with the same id is rejected rather than replacing the first one.
                throw new Exception("Tried to register a store with an ID that is already registered");
            }
        }

        /// <summary>
        /// Unregisters the store from the Dispatcher
        /// </summary>
        /// <param name="store"></param>
        public void UnregisterStore(IFluxStore store)
        {
            if (store == null) { return; }
            int key = store.FluxStoreID;
            if (_StoreList.ContainsKey(key))
            {
                // Removes by id, so a different store that shares the id would be removed too.
                _StoreList.Remove(key);
            }
        }

        /// <summary>
        /// Clears stores from dictionary
        /// </summary>
        public void Clear()
        {
            if (_StoreList != null)
            {
                _StoreList.Clear();
            }
        }

        /// <summary>
        /// The store propagates the action
        /// </summary>
        /// <param name="action"></param>
        public void Dispatch(IFluxAction action)
        {
            // Off-thread dispatches are logged and dropped, not queued.
            if(!Thread.CurrentThread.Equals(this._MainThread))
            {
                UnityEngine.Debug.LogException(new Exception("Trying to dispatch a flux action on a background thread"));
                return;
            }

            // A copy is iterated, so stores may register or unregister during OnDispatch without
            // breaking the loop.
            foreach (IFluxStore store in _StoreList.Values.ToList())
            {
                // A Unity store destroyed without unregistering compares equal to null and gets a
                // warning.
                if (store != null)
                {
                    store.OnDispatch(action);
                }
                else
                {
                    UnityEngine.Debug.LogWarning(this.GetType() + ": Tried to access store that is no longer available.");
                }
            }
        }


        public IFluxStore GetStore(int type)
        {
            if(_StoreList.ContainsKey(type))
            {
                return _StoreList[type];
            }
            return null;
        }


    }
}
