/*
 * Spawns rising bubbles into a UI container, at most one per second and at most MaxBubbles live at
 * once, reusing queued instances before instantiating new ones. It also keeps the list of unlocked
 * surprise items and the minimum and maximum chance bounds that each BubbleControl reads during
 * Reset. Bubbles return through Recycle, which moves them under RecycleBin and queues them for
 * reuse.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PeldaNor
{
	public class BubbleSpawner : MonoBehaviour
	{
		public RectTransform				RTContainer;
		public GameObject					RecycleBin;
		public int							MaxBubbles = 10;
		public BubbleControl				BubblePrefab;

		private List<BubbleControl>			m_BubbleList = new List<BubbleControl>();
		private Queue<BubbleControl>		m_RecycledBubbles = new Queue<BubbleControl>();
		private System.DateTime				m_LastBubbleTime;
		private float						m_PanelLeft;
		private float						m_PanelRight;

		public List<SurpriseItem>			Surprises	{ get; private set; }
		public float						MinPercentage { get; private set; }
		public float						MaxPercentage { get; private set; }

		private void Start()
		{
			m_LastBubbleTime = System.DateTime.Now;
			// Keeps a 230-unit band around the container's center free of spawns. For a width of
			// 1000, bubbles start in 50–385 or in 615–950.
			m_PanelLeft = RTContainer.rect.width * 0.5f - 115f;
			m_PanelRight = RTContainer.rect.width * 0.5f + 115f;
		}

		private void OnEnable()
		{
			if (Surprises == null)
				Surprises = new List<SurpriseItem>();

			// The list holds only unlocked items but is compared with the count of all items, so
			// it is rebuilt on every enable while any item is still locked. The bounds are 10% and
			// 70% of all items; for example, 30 items give 3 and 21.
			if (FluxUnity.FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo != null && Surprises.Count != FluxUnity.FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.Count)
			{
				MinPercentage = FluxUnity.FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.Count * 0.1f;
				MaxPercentage = FluxUnity.FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.Count * 0.7f;

				Surprises.Clear();
				foreach (var pair in FluxUnity.FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList)
				{
					if (pair.Value.unlocked)
						Surprises.Add(pair.Value);
				}
			}
		}

		private void OnDisable()
		{
			// Disabling the spawner pops every live bubble through its normal click path.
			for (int i = 0; i < m_BubbleList.Count; ++i)
				m_BubbleList[i].Click();
		}

		private void Update()
		{
			// Wait for time to create another one
			if (m_BubbleList.Count < MaxBubbles && (System.DateTime.Now - m_LastBubbleTime > System.TimeSpan.FromSeconds(1)))
			{
				m_LastBubbleTime = System.DateTime.Now;

				BubbleControl	newBubble;

				// Reuse bubble
				if (m_RecycledBubbles.Count > 0)
					newBubble = m_RecycledBubbles.Dequeue();
				else
					newBubble = Instantiate(BubblePrefab);

				ResetBubble(newBubble);

				m_BubbleList.Add(newBubble);
			}
		}

		void ResetBubble(BubbleControl bc)
		{
			bc.gameObject.transform.SetParent(RTContainer.transform, false);

			// Setup position
			Vector2 newPosition = new Vector2();

			// Set the height for the bubble
			newPosition.y= -55f;
			//	Set the width
			if (Random.Range(0, 2) == 0)
			{
				newPosition.x	= Random.Range(50, m_PanelLeft);
			}
			else
			{
				newPosition.x	= Random.Range(m_PanelRight, (RTContainer.rect.width - 50f));
			}

			bc.Reset(this, newPosition,RTContainer.rect.height+55);
		}

		/// <summary>
		/// Recycles the bubble into the appropriate owner
		/// </summary>
		/// <param name="bc"></param>
		public void Recycle(BubbleControl bc)
		{ 
			// A null bubble or a missing bin is reported to Crashlytics, and the bubble is left
			// where it is.
			if(bc == null)
			{
				BubbleSpawnerRecycleFailedBecauseBubbleControlWasNull();
				return;
			}
			if(RecycleBin == null)
			{
				BubbleSpawnerRecycleFailedBecauseRecycleBinWasNull();
				return;
			}

			// Removing the bubble from the live list frees a slot for Update to spawn another.
			m_BubbleList.Remove(bc);
			bc.transform.SetParent(RecycleBin.transform, false);
			m_RecycledBubbles.Enqueue(bc);
		}


		void BubbleSpawnerRecycleFailedBecauseBubbleControlWasNull()
		{
			CrashlyticsThreadSafe.RecordCustomException("BubbleSpawner Recycle Failed", "BubbleControl param was null", new System.Diagnostics.StackTrace());
		}

		void BubbleSpawnerRecycleFailedBecauseRecycleBinWasNull()
		{
			CrashlyticsThreadSafe.RecordCustomException("BubbleSpawner Recycle Failed", "Recycle bin was null", new System.Diagnostics.StackTrace());
		}
	}
}
