/*
 * Holds spare objects of one kind for reuse and trims the surplus. Cleanup destroys the oldest
 * extras beyond m_MaxObjects, at most 10 per call, and a limit of zero or less disables trimming.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer
{
	public sealed class RecycleQueue
	{
		public int Count { get { return m_Queue.Count; } }

		Queue<MonoBehaviour> m_Queue;
		int m_MaxObjects;
		
		public RecycleQueue(int maxObjects=10)
		{
			m_Queue = new Queue<MonoBehaviour>();
			m_MaxObjects = maxObjects;
		}
		
		public MonoBehaviour Dequeue() { return m_Queue.Dequeue(); }
		
		public void Enqueue(MonoBehaviour item) { m_Queue.Enqueue(item); }
		
		public void Cleanup()
		{
			if (m_MaxObjects <= 0 || m_Queue.Count == 0)
				return;
			
			int iterations = 0;	// safety val
			
			while (m_Queue.Count > m_MaxObjects && iterations < 10)
			{
				iterations++;
				GameObject.Destroy( m_Queue.Dequeue().gameObject );
			}
		}
	}
}
