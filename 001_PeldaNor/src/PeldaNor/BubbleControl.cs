/*
 * Drives one pooled UI bubble that rises through its container, sways sideways, and sometimes
 * shows a random unlocked surprise image. BubbleSpawner calls Reset to place and activate it. The
 * bubble then moves itself each frame and hands itself back to the spawner's Recycle once it
 * passes the height limit, or after it is clicked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class BubbleControl : MonoBehaviour
	{
		public Animator					BubbleAnimator;
		public Image					SurpriseImage;
		public Sprite					DefaultImage;
		public List<Image>				BubbleList;
	    public float					Speed = 100f;
	    public float					Radius = 1f;

		private float					m_HeightLimit;
		private Vector2					m_Position;
	    private float					m_Angle;
		private BubbleSpawner			m_Owner;
		private bool					m_Clicked;

	    public RectTransform			RTransform { get; private set; }

	    /// <summary>
	    /// Resets this object for reuse by the pool
	    /// </summary>
	    /// <param name="owner"></param>
	    /// <param name="pos"></param>
	    public void Reset(BubbleSpawner owner, Vector2 pos, float heightLimit)
	    {
	        // Initialize references
	        m_Owner = owner;

	        // The RectTransform is fetched once, on the first reuse, and cached.
	        if (RTransform == null)
	            RTransform = GetComponent<RectTransform>();

	        // m_Position is the working copy that Update advances and writes back each frame.
	        m_Position							= RTransform.anchoredPosition	= pos;
			m_HeightLimit						= heightLimit;
	        gameObject.SetActive(true);

	        m_Angle								= 0f;
			m_Clicked							= false;

			SurpriseImage.sprite				= DefaultImage;

			if (m_Owner.Surprises.Count > 0)
			{
				// The chance numerator starts at the count of unlocked surprises and is clamped to
				// the spawner's bounds. With 20 items and 1 unlocked, the minimum of 2 applies, so
				// 2 of the 20 possible rolls (0 and 1) show a surprise.
				float percentage				= m_Owner.Surprises.Count;

				// Minimo 10% de cahnce
				if (percentage < m_Owner.MinPercentage)
					percentage					= m_Owner.MinPercentage;

				// Maximo 70% de cahnce
				else if (percentage > m_Owner.MaxPercentage)
					percentage					= m_Owner.MaxPercentage;

				if (Random.Range(0, FluxUnity.FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.Count) < percentage)
				{
					var index					= Random.Range(0, owner.Surprises.Count);

					SurpriseImage.LoadSpriteIntoImage(owner.Surprises[index].image);
				}
			}

			for (int i = 0; i < BubbleList.Count; ++i)
				BubbleList[i].color				= GetRandomColor(BubbleList[i].color.a);
	    }

	    /// <summary>
	    /// Move bubble and check if need recycle
	    /// </summary>
	    private void Update()
	    {
	        if (RTransform.anchoredPosition.y < m_HeightLimit)
	        {
	            // Increase height
	            m_Position.y							+= Time.deltaTime * Speed;
	            // The sway advances by a fixed angle step per frame rather than per second, so the
	            // wobble speed follows the frame rate while the rise uses deltaTime.
	            m_Position.x							+= Mathf.Cos(m_Angle) * Radius;

	            RTransform.anchoredPosition				=  m_Position;

	            m_Angle									+= 0.017f;
	        }
	        else
	        {
				m_Owner.Recycle(this);
	            gameObject.SetActive(false);
	        }
	    }

		public void Click()
		{
			// m_Clicked stops repeat clicks from re-triggering the pop. Reset clears it.
			if (m_Clicked == false)
			{
				m_Clicked								= true;

				if (BubbleAnimator != null)
				{
					// Trigger Animation
					BubbleAnimator.SetTrigger("Pop");
					// With an animator, recycling waits one second so the Pop animation can play.
					// Without one, the bubble is recycled immediately.
					StartCoroutine(OnClick());
				}
				else
					m_Owner.Recycle(this);
			}
		}

		private Color GetRandomColor(float a)
		{
			return new Color
			{
				r = Random.Range(0.3f, 1f),
				g = Random.Range(0.3f, 1f),
				b = Random.Range(0.3f, 1f),
				a = a
			};
		}

		/// <summary>
		/// Disable bubble for recycling
		/// </summary>
		IEnumerator OnClick()
		{
			yield return new WaitForSeconds(1f);
			m_Owner.Recycle(this);
		}
	}
}
