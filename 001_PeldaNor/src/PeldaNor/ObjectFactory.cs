/*
 * A scene-wide factory that maps each BubbleItemType to its prefab and gets instances from the
 * Recycler on the same object, so bubbles are reused rather than always instantiated. Instance is
 * set in Start and cleared on destroy, so callers can use it only after Start has run. Recycle
 * returns an item either at once or after a delay, using a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PeldaNor
{
	public class ObjectFactory : MonoBehaviour 
	{
		public static ObjectFactory Instance {get; private set;}
		
		public ColoredBubble CBPrefab;
		public ColoredStarBubble CBStarPrefab;
		public ColoredBombBubble CBBombPrefab;
		public BarrierBubble BarrierPrefab;
		public MulticolorBubble MBPrefab;
		public MorphBubble MHPrefab;
		public GoalBubble GLPrefab;
		public GoalHolderBubble GLHPrefab;

		public StarTrailHandler StarTrailPrefab;

		private Recycler m_Recycler;
		
	    void Start()
	    {
	        Instance = this;

			m_Recycler = GetComponent<Recycler>();

			// Uses the same type-hash key as Recycler, so colored bubbles get a pool limit of 20
			// instead of the default.
			m_Recycler.InitializeQueue(CBPrefab.GetType().GetHashCode(), 20);
	    }
	
		void OnDestroy()
		{
			Instance = null;
		}
		
		public MonoBehaviour Create(BubbleItemType type)
		{
			switch(type)
			{
			case BubbleItemType.COLORED:
				return m_Recycler.Create(CBPrefab);
			case BubbleItemType.COLORED_STAR:
				return m_Recycler.Create(CBStarPrefab);
			case BubbleItemType.COLORED_BOMB:
				return m_Recycler.Create(CBBombPrefab);
			case BubbleItemType.BARRIER:
				return m_Recycler.Create(BarrierPrefab);
			case BubbleItemType.MULTICOLOR:
				return m_Recycler.Create(MBPrefab);
			case BubbleItemType.MORPH:
				return m_Recycler.Create(MHPrefab);
			case BubbleItemType.GOAL:
				return m_Recycler.Create(GLPrefab);
			case BubbleItemType.GOAL_HOLDER:
				return m_Recycler.Create(GLHPrefab);
			}
			
			// Any type not listed gives null.
			return null;
		}

		public StarTrailHandler CreateStarTrail()
		{
			return m_Recycler.Create(StarTrailPrefab) as StarTrailHandler;
		}

		/// <summary>
		/// A delay of zero or less recycles the item at once.
		/// </summary>
		public void Recycle(MonoBehaviour item, float delay = 0)
		{
			if (delay <= 0)
			{
				m_Recycler.Recycle(item); 
			}
			else
			{
				StartCoroutine(DelayedRecyle(item, delay));
			}
		}

		IEnumerator DelayedRecyle(MonoBehaviour item, float delay)
		{
			yield return new WaitForSeconds(delay);

			m_Recycler.Recycle(item);
		}
	}
}
