/*
 * Turns the first touch into drag and swipe callbacks. Each frame checks touch 0: a touch that
 * begins fires OnBeginDrag with its screen position. A touch that ends is measured from the press
 * point, and a release at least MinSwipeLength pixels away is classed by direction before OnSwipe
 * and then OnEndDrag fire.
 */
using System;
using UnityEngine;

namespace StoryPlayer.SlidePuzzle
{
	public enum Swipe
	{ 
		None,
		Up, 
		Down, 
		Left, 
		Right 
	}

	///<summary>
	/// manager for input. Can detect swipes and drags on touch screens
	/// </summary>
	public class SlidePuzzleInputManager : MonoBehaviour 
	{
		#region Vars

		public static System.Action<Swipe> OnSwipe;
		public static System.Action<Vector3> OnBeginDrag;
		public static System.Action<Vector3> OnEndDrag;

		/// <summary>
		/// In screen pixels. A release closer than this to the press returns before OnSwipe or
		/// OnEndDrag fires, so listeners see no end of drag.
		/// </summary>
		public float MinSwipeLength = 200;

		Vector2 m_FirstPressPos;
		Vector2 m_SecondPressPos;
		Vector2 m_CurrentSwipe;
		Swipe m_SwipeDirection;

		#endregion

		private void Update () 
		{
			DetectSwipe ();
		}

		/// <summary>
		/// Detects the swipe.
		/// </summary>
		public void DetectSwipe () 
		{
			if (Input.touches.Length > 0) 
			{
				Touch t = Input.GetTouch (0);

				if (t.phase == TouchPhase.Began)
				{
					m_FirstPressPos = new Vector2 (t.position.x, t.position.y);
					
					OnBeginDrag?.Invoke (t.position);
				}

				if (t.phase == TouchPhase.Ended) 
				{
					m_SecondPressPos = new Vector2 (t.position.x, t.position.y);
					m_CurrentSwipe = new Vector3 (m_SecondPressPos.x - m_FirstPressPos.x, m_SecondPressPos.y - m_FirstPressPos.y);

					if (m_CurrentSwipe.magnitude < MinSwipeLength) 
					{
						m_SwipeDirection = Swipe.None;
						return;
					}

					// Worked example: a drag of (300, 100) pixels has length about 316 and
					// normalizes to about (0.95, 0.32), which passes only the Right test.
					m_CurrentSwipe.Normalize();

					// Test Swipe Up
					if (m_CurrentSwipe.y > 0 && m_CurrentSwipe.x > -0.5f && m_CurrentSwipe.x < 0.5f) 
					{
						m_SwipeDirection = Swipe.Up;
					}
						
					// Test Swipe Down
					else if (m_CurrentSwipe.y < 0 && m_CurrentSwipe.x > -0.5f && m_CurrentSwipe.x < 0.5f) 
					{
						m_SwipeDirection = Swipe.Down;
					}
						
					// Test Swipe Left
					else if (m_CurrentSwipe.x < 0 && m_CurrentSwipe.y > -0.5f && m_CurrentSwipe.y < 0.5f) 
					{
						m_SwipeDirection = Swipe.Left;
					}
					// Test Swipe Right
					else if (m_CurrentSwipe.x > 0 && m_CurrentSwipe.y > -0.5f && m_CurrentSwipe.y < 0.5f) 
					{
						m_SwipeDirection = Swipe.Right;
					}
					
					OnSwipe?.Invoke(m_SwipeDirection);
					
					OnEndDrag?.Invoke (t.position);
				}
			}
			else 
			{
				// With no touch at all the direction resets to None.
				m_SwipeDirection = Swipe.None;
			}
		}
	}
}
