/*
 * A first-in, first-out pool for one kind of object. Its size limit is enforced only by Cleanup,
 * never by Enqueue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public sealed class RecycleQueue
    {
        public int Count
        {
            get
            {
                return m_Queue.Count;
            }
        }

        private Queue<MonoBehaviour> m_Queue;
		private int m_MaxObjects = 10;

        public RecycleQueue(int maxObjects = 10)
        {
            m_Queue = new Queue<MonoBehaviour>();
			m_MaxObjects = maxObjects;
        }

        public MonoBehaviour Dequeue()
        {
            return m_Queue.Dequeue();
        }

        public void Enqueue(MonoBehaviour item)
        {
            m_Queue.Enqueue(item);
        }
		
		public void Cleanup()
		{
			// A limit of zero or less means the queue is never trimmed.
			if (m_MaxObjects <= 0 || m_Queue.Count == 0)
			{
				return;
			}
			
			int i = 0;
			// Destroys at most 10 objects per call, so a queue of 35 with a limit of 10 needs
			// three calls to get down to 10.
			while (m_Queue.Count > m_MaxObjects && i < 10)
			{
				i++;
				
				Object.Destroy(m_Queue.Dequeue().gameObject);
			}
		}
    }
}
