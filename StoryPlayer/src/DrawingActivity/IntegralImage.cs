using UnityEngine;




namespace StoryPlayer.DrawingActivity {
	public class IntegralImage {


		public int Width { get; private set; }

		public int Height { get; private set; }


		readonly float[,] m_Image;



		public IntegralImage(DrawableTextureContainer container) {
			Width = container.Width;
			Height = container.Height;

			// The extra row and column of zeros let sums at index 0 read without a bounds check.
			m_Image = new float[Width + 1, Height + 1];



			//Initialize values
			for (int y = 1; y < Height + 1; y++) {
				var sum = 0f;
				for (int x = 1; x < Width + 1; x++) {
					sum += container.GetGrayFloat(x - 1, y - 1);
					// Each cell holds the sum of all gray values above and to the left, inclusive.
					m_Image[x, y] = sum + m_Image[x, y - 1];
				}
			}
		}


		/// <summary>
		/// Returns the result of the function within the located points on the texture.
		/// </summary>
		public float GetRectangle(int x1, int y1, int x2, int y2) {
			// The inclusive corners are converted to exclusive ones, and the result is divided by
			// the pixel count to give the mean. For example, corners 0,0 and 1,1 give the sum of 4
			// pixels divided by 4.
			x2++;
			y2++;
			return (m_Image[x2, y2] + m_Image[x1, y1] - m_Image[x1, y2] - m_Image[x2, y1]) / ((x2 - x1) * (y2 - y1));
		}
	}
}
