using UnityEngine;

namespace FluxUnity
{
    /// <summary>
    /// Flux Stores: Persistent is a class that defines a store as a MonoBehaviour
    /// and makes sure that the store is not destroyed if a new scene is loaded.
    /// This is to be derived from for actual store implementations.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class FluxBaseMonoBehaviourPersistentStore<T> : FluxBaseMonoBehaviourStore<T> where T : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Overrides the shouldDestroy in the base class to make sure that the store survives
        /// across scenes.
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldDestroyOnLoad()
        {
            // False makes Awake call DontDestroyOnLoad and makes OnDisable keep the store
            // registered with the dispatcher.
            return false;
        }
    }
}
