/*
 * An object pool keyed by the hash code of each component's runtime type. Create returns a queued
 * instance of that type if there is one, and otherwise instantiates the prefab. Recycle queues an
 * item and parents it under the inactive RecycleBin, which hides it. A coroutine periodically
 * trims every queue down to its limit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public class Recycler : MonoBehaviour
    {
        public static Recycler Instance { get; private set; }

		public float CleanupDelay = 10;
		public int DefaultMaxObjects = 10;

        public Transform RecycleBin;
		
        private Dictionary<int, RecycleQueue> m_Bin = new Dictionary<int, RecycleQueue>();

        void Start()
        {
            Instance = this;
			
            RecycleBin.gameObject.SetActive(false);
			
			// A delay of zero or less turns off periodic trimming.
			if (CleanupDelay > 0)
			{
				StartCoroutine(Cleanup());
			}
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public MonoBehaviour Create(MonoBehaviour prefab)
        {
            int id = prefab.GetType().GetHashCode();

            if (m_Bin.ContainsKey(id) && m_Bin[id].Count > 0)
            {
                // Pooled objects come back still parented under RecycleBin, so callers reparent
                // them, as LaserPoint.Init does.
                return m_Bin[id].Dequeue();
            }
            else
            {
                return Instantiate(prefab);
            }
        }

        public void Recycle(MonoBehaviour item)
        {
            int id = item.GetType().GetHashCode();

            if (!m_Bin.ContainsKey(id))
            {
                // A queue created here gets DefaultMaxObjects unless InitializeQueue already
                // created one for this key.
                m_Bin.Add(id, new RecycleQueue(DefaultMaxObjects) );
            }

            if (item != null)
            {
                m_Bin[id].Enqueue(item);

                item.gameObject.transform.SetParent(RecycleBin, false);
            }
        }
		
		public void InitializeQueue(int pID, int maxObjects)
		{
			if (!m_Bin.ContainsKey(pID))
			{
				m_Bin.Add(pID, new RecycleQueue(maxObjects) );
            }
		}
		
		IEnumerator Cleanup()
		{
			while (true)
			{
				yield return new WaitForSeconds(CleanupDelay);

				foreach (KeyValuePair<int, RecycleQueue> kp in m_Bin)
				{
					kp.Value.Cleanup();
				}
			}
		}

    }
}
