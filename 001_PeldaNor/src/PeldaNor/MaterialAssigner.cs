using UnityEngine;
using DG.Tweening;

namespace PeldaNor
{
	public class MaterialAssigner : MonoBehaviour
	{
		public Material Mat;

		/// <summary>
		/// Objects without a Renderer are left unchanged; Mat is applied once.
		/// </summary>
		private void Start()
		{
			Renderer rend = gameObject.GetComponent<Renderer>();

			// Checking if there actually is a renderer component

			if (rend != null)
			{
				rend.material = Mat;
			}
		}
	}
}
