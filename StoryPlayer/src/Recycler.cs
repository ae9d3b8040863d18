/*
 * Reuses MonoBehaviour instances through per-type queues keyed by the hash of the runtime type.
 * Create takes a queued instance or instantiates the prefab. Recycle notifies an
 * IOnRecycleHandler, queues the item and parents it under RecycleBin, which Start deactivates so
 * parked objects stay hidden. A coroutine trims every queue every CleanupDelay seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace StoryPlayer
{
    public class Recycler : MonoBehaviour
    {
        #region data
        private Dictionary<int, RecycleQueue> m_Bin = new Dictionary<int, RecycleQueue>();
        #endregion

        #region properties
        public static Recycler Instance { get; private set; }

        public Transform RecycleBin;
        public float CleanupDelay = 10f;
        public int DefaultMaxObjects = 10;
        #endregion

        #region unity callbacks
        void Start()
        {
            Instance = this;

            RecycleBin.gameObject.SetActive(false);

            // A CleanupDelay of zero or less leaves the queues untrimmed.
            if (CleanupDelay > 0f)
                StartCoroutine(Cleanup());
        }

        void OnDestroy()
        {
            Instance = null;
        }
        #endregion

        #region public functions
        public MonoBehaviour Create(MonoBehaviour prefab)
        {
            // Objects of the same script type share one queue, whichever prefab they came from.
            var pID = prefab.GetType().GetHashCode();

            if (m_Bin.ContainsKey(pID) && m_Bin[pID].Count > 0)
                return m_Bin[pID].Dequeue();

            return Instantiate(prefab) as MonoBehaviour;
        }

        public void Recycle(MonoBehaviour item)
        {
            var handler = item.GetComponent<IOnRecycleHandler>();
            if (handler != null)
            {
                handler.OnRecycled();
            }

            var pID = item.GetType().GetHashCode();

            if (!m_Bin.ContainsKey(pID))
                m_Bin.Add(pID, new RecycleQueue(DefaultMaxObjects));

            m_Bin[pID].Enqueue(item);

            var go = item;

            if (go != null)
                go.gameObject.transform.SetParent(RecycleBin, false);
        }

        /// <summary>
        /// Lets a caller set a custom limit before the first Recycle; an existing queue keeps its
        /// limit.
        /// </summary>
        public void InitializeQueue(int pID, int maxObjects)
        {
            if (!m_Bin.ContainsKey(pID))
                m_Bin.Add(pID, new RecycleQueue(maxObjects));
        }
        #endregion

        #region private functions
        IEnumerator Cleanup()
        {
            while (true)
            {
                yield return new WaitForSeconds(CleanupDelay);

                foreach (var pair in m_Bin)
                    pair.Value.Cleanup();
            }
        }
        #endregion
    }
}
