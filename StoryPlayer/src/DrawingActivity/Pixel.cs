/*
 * Holds an integer X/Y pixel coordinate built from ints, floats or a Vector2, with component-wise
 * addition and subtraction.
 */
using UnityEngine;

namespace StoryPlayer.DrawingActivity {
	public struct Pixel {
		public int X;
		public int Y;

		public Pixel (int x, int y) {
			this.X = x;
			this.Y = y;
		}
		/// <summary>
		/// The int cast truncates toward zero rather than flooring, so (2.9, -1.7) becomes (2, -1).
		/// </summary>
		public Pixel (float x, float y) {
			this.X = (int)x;
			this.Y = (int)y;
		}
		public Pixel (Vector2 v) {
			this.X = (int)v.x;
			this.Y = (int)v.y;
		}
		public static Pixel operator + (Pixel a, Pixel b) {
			return new Pixel (b.X + a.X, b.Y + a.Y);
		}
		public static Pixel operator - (Pixel a, Pixel b) {
			return new Pixel (a.X - b.X, a.Y - b.Y);
		} 
	}
}
