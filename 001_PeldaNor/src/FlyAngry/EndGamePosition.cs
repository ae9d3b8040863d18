/*
 * Holds an EndPosition transform assigned in the inspector.
 */
using UnityEngine;

namespace FlyAngry
{
	public class EndGamePosition : MonoBehaviour
	{
		public Transform EndPosition;
	}
}
