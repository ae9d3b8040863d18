/*
 * A spinning sprite used as one dot of a laser. Start scales it so its rendered bounds become Size
 * world units on each side. Init reparents, recolors and moves it, with the object switched off
 * while the changes are made.
 */
using UnityEngine;

namespace PeldaNor
{
	public class LaserPoint : MonoBehaviour 
	{
		public static float Size = 0.35f;

		public float RotationSpeed = 5.0f;

		private SpriteRenderer m_SR;

		void Start()
		{
			m_SR = GetComponent<SpriteRenderer>();

			Bounds bounds  = m_SR.bounds;
			
			float width = bounds.size.x;
			float height = bounds.size.y;
			
			m_SR.transform.localScale = new Vector2(Size / width, Size / height);
		}

		public void Init(Transform parent, Color color, Vector3 position)
		{
			gameObject.SetActive(false);

			transform.SetParent(parent, false);

			if (m_SR == null)
			{
				m_SR = GetComponent<SpriteRenderer>();
			}

			m_SR.color = color;

			transform.position = position;

			gameObject.SetActive(true);
		}
		
	    void Update()
		{
			transform.Rotate(0, 0, RotationSpeed);
		}
	}
}
