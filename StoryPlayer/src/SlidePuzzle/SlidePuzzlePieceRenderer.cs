/*
 * Draws one puzzle piece and tells whether it sits at its home position. The board renderer calls
 * SetData once after spawning the piece, then polls CheckPosition when it tests for a win.
 */
using FluxUnity;
using UnityEngine;

namespace StoryPlayer.SlidePuzzle
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class SlidePuzzlePieceRenderer : MonoBehaviour
	{
		#region Vars

		SpriteRenderer m_SpriteRenderer;

		private Vector3 m_TargetPosition;
		private bool m_IsBeingDragged;
		private Vector2 m_PressPosition;
		private Vector3 m_TargetPos;

		#endregion

		#region API

		void Awake () 
		{
			m_SpriteRenderer = GetComponent<SpriteRenderer> ();
		}
		
		/// <summary>
		/// Sets the data to render
		/// </summary>
		public void SetData (Sprite sprite, Vector3 targetPos, Rect normRect, Color color)
		{
			m_SpriteRenderer.sprite = sprite;
			// Order 2 draws pieces above the background sprite at order 1.
			m_SpriteRenderer.sortingOrder = 2;
			m_TargetPos = targetPos;

			MaterialPropertyBlock block = new MaterialPropertyBlock();

			// Reads the current block first, so properties already set on the renderer survive the
			// write back.
			m_SpriteRenderer.GetPropertyBlock (block);

			// These names must match the piece material's shader; _Rect carries the piece's origin
			// and size in texture coordinates.
			block.SetVector ("_Rect", new Vector4 (normRect.x, normRect.y, normRect.width, normRect.height));
			block.SetColor ("_OutlineColor", color);
			
			m_SpriteRenderer.SetPropertyBlock (block);
		}
		
		/// <summary>
		/// Check if the pieces is placed or not...
		/// </summary>
		public bool CheckPosition ()
		{
			float dist = Vector3.Distance (transform.position, m_TargetPos);

			// Tolerance of 0.1 world units from home.
			return dist <= 0.1f;
		}

		#endregion
	}
}
