using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer.DrawingActivity
{

    public struct Point {
        public short x;
        public short y;

        public Point(short aX, short aY) {
            x = aX;
            y = aY;
        }

        //constructor overloading for cast int 
        public Point(int aX, int aY) : this((short)aX, (short)aY) {
        }
    }


    public static class DrawingUtilities {

        public const int BRUSH_WIDTH = 25;

        public const int BRUSH_SQR_RADIUS = 676;

        public static bool FloodFillBorder(DrawableTextureContainer aTex, int aX, int aY, Color32 aFillColor, float tolerance) {
            //exit if aX , aY are outside texture ranges
            if (!(aX >= 0 && aX < aTex.Width && aY >= 0 && aY < aTex.Height))
                return false;

            // -- Original Floodfill --

            var tol = tolerance / 100f;

            int w = aTex.Width;
            int h = aTex.Height;



            // Get pointer to the texture data
            var buffer = aTex.Pixels;


			// The start colour is sampled before any writes, and every neighbour is compared
			// against this value.
			var aStart = (Color)buffer[aX + (aY * w)];


			//Return the result early in case the color at the x/y under is a line and nothing else is going on.
			//Returns false as the fill operation wasn't successful.
			if (IsLine(aStart))
			{
				return false;
			}


            //queue of structs so we don't generate garbage allocations
            var stack = new Queue<Point>();

            stack.Enqueue(new Point(aX, aY));

            while (stack.Count > 0) {
                var a = stack.Dequeue();

                for (int x = a.x; x < w; x++) {
                    

					var c = (Color)buffer[x + (a.y * w)];
					// Stopping on pixels that already have the fill colour ends the loop. If the
					// fill colour matches the start colour, nothing changes.
					if ((IsLine(c) || !ColorTest(aStart, c,tol)) || c == aFillColor)   // p is not a border and p was not already processed and p color is similar to aStart color then stop and row in this direction and go up and down
						break;

                    buffer[x + (a.y * w)] = aFillColor;

                    // Evaluate down-pixels of processed pixel  Here be dragons!
					if (a.y + 1 < h)
					{
						c = (Color)buffer[x + (a.y * w) + w];
						if (ColorTest(aStart, c, tol) && c != aFillColor) stack.Enqueue(new Point(x, a.y + 1));
					}
					// Evaluate up-pixels of processed pixel  Here be dragons!
					if (a.y - 1 >= 0)
					{
						c = (Color)buffer[x + (a.y * w) - w];
						if (ColorTest(aStart, c, tol) && c != aFillColor) stack.Enqueue(new Point(x, a.y - 1));
					}

				}

                // The leftward pass starts one pixel left of the seed, because the rightward pass
                // already painted the seed itself.
                for (int x = a.x - 1; x >= 0; x--) {
              
                    
					var c = (Color)buffer[x + (a.y * w)];
					if ((IsLine(c) || !ColorTest(aStart, c, tol)) || c == aFillColor)   // p is not a border and p was not already processed and p color is similar to aStart color then stop and row in this direction and go up and down
						break;

                    buffer[x + (a.y * w)] = aFillColor;

                    // Evaluate down-pixels of processed pixel   Here be drangons!
					if (a.y + 1 < h)
					{
						c = (Color)buffer[x + (a.y * w) + w];
						if (ColorTest(aStart, c, tol) && c != aFillColor) stack.Enqueue(new Point(x, a.y + 1));
					}
					// Evaluate up-pixels of processed pixel  Here be dragons!
					if (a.y - 1 >= 0)
					{
						c = (Color)buffer[x + (a.y * w) - w];
						if (ColorTest(aStart, c, tol) && c != aFillColor) stack.Enqueue(new Point(x, a.y - 1));
					}

				}

            }

            // --

			//Commit the modified array back to the texture
			aTex.Pixels = buffer;

			aTex.MarkAsDirty();

			return true;
			
        }



		/// <summary>
		/// Tests whether the color is a line (black).
		/// </summary>
		public static bool IsLine(Color c1)
		{
			// A pixel counts as a line only when r is 0 or less and g and b are within 0.01 of it,
			// which means pure black.
			var ZeroTol = 0.01f;

			//If the RGB values are less or equal than 0 and they're all equal or roughly equal then return as a line.
			if (c1.r <= 0 && Mathf.Abs(c1.r - c1.g) < ZeroTol && Mathf.Abs(c1.r - c1.b) < ZeroTol)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The channels are 0 to 1 floats, but they are divided by 255. For example, a full
		/// difference on every channel gives about 0.39, compared against tol, which is 0.09 for
		/// the bucket.
		/// </summary>
		public static bool ColorTest(Color c1, Color c2, float tol)
        {
            var r = Mathf.Abs(c1.r - c2.r);
            var g = Mathf.Abs(c1.g - c2.g);
            var b = Mathf.Abs(c1.b - c2.b);

            float percentR = r / 255f;
            float percentG = g / 255f;
            float percentB = b / 255f;
            float percent = ((percentR + percentG + percentB) / 3f) * 100f;

            if (percent >= tol) return false;

            return true;
        }
    }
}
