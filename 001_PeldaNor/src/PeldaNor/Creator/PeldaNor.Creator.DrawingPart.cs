/*
 * Holds one paintable part's index and its colour, which starts as white.
 */
using UnityEngine;

namespace PeldaNor.Creator {

	public class DrawingPart {

		public int Index;

		public Color Color = Color.white;

	}
}
