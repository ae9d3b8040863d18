using UnityEngine;
using System.Collections.Generic;

namespace PeldaNor.StoryPlayer
{
	public class StoryImageResourceSpriteCreator 
	{
		/// <summary>
		/// Frames are cut left to right, row by row. With 512 width, 128 frame width and 100 frame
		/// height there are 4 columns, so frame 5 sits at column 1, row 1: x 128, y 100.
		/// </summary>
		public static Sprite[] CreateSpritesForResource(StoryImageResource resource, Texture2D texture)
		{
			if (!resource.IsSpritesheet)
				return new Sprite[] { Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) };

			StorySpritesheetAttributes spritesheetAttributes = resource.SpritesheetAttributes;
			List<Sprite> result = new List<Sprite>();

			for (int i = 0; i < spritesheetAttributes.NumberOfImages; i++)
			{
				//We first need to find the X and Y coordinates for our image

				int number_of_columns = texture.width / spritesheetAttributes.SingleImageWidth;

				//Find our y offset from the row
				int image_number_per_columns = i / number_of_columns;
				int column_skip_size = spritesheetAttributes.SingleImageHeight * image_number_per_columns;

				//Find our x offset within the row
				int image_number_within_row = i % number_of_columns;
				int offset_x = image_number_within_row * spritesheetAttributes.SingleImageWidth;
				int offset_y = column_skip_size;

				result.Add(Sprite.Create(texture, 
										new Rect(offset_x, offset_y,spritesheetAttributes.SingleImageWidth,spritesheetAttributes.SingleImageHeight), 
										new Vector2(0.5f, 0.5f)));
			}

			return result.ToArray();
		}
	}
}
