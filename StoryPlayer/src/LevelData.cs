/*
 * Holds an Inspector-editable block definition for an Arkanoid-style level and turns it into a
 * plain runtime block description. GetBlockInfo reads the main image unconditionally, but maps
 * empty front-layer or damaged resources to null sprites.
 */
using System;
using UnityEngine;

using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	[Serializable]
	public class ArkanoidBlockResource
	{
		public StoryImageResource BlockImageResource;
		public StoryImageResource BlockFrontLayerResource;
		public StoryImageResource DamagedImageResource;
		/// <summary>
		/// The Inspector slider limits health to one through five.
		/// </summary>
		[Range(1, 5)]
		public int HealthPoints;
		public bool IsIndestructible;
		public Color BlockColor = Color.white;

		public ArkanoidBlockInfo GetBlockInfo()
		{
			// Copies values into a new runtime description on each call.
			return new ArkanoidBlockInfo() {
				BlockImage = BlockImageResource.MainSprite,
				FrontLayer = BlockFrontLayerResource.IsEmpty ? null : BlockFrontLayerResource.MainSprite,

				DamagedImage = DamagedImageResource.IsEmpty ? null : DamagedImageResource.MainSprite,

				Health = HealthPoints,
				BlockColor = BlockColor,
				Indestructible = IsIndestructible
			};
		}
	}

	/// <summary>
	/// Sprites hold direct references. A null FrontLayer or DamagedImage means the definition had
	/// no such resource.
	/// </summary>
	[Serializable]
	public class ArkanoidBlockInfo
	{
		public Sprite BlockImage;
		public Sprite FrontLayer;
		public Sprite DamagedImage;
		public int Health;
		public bool Indestructible;

		/// <summary>
		/// Defaults to white, matching the resource class.
		/// </summary>
		public Color BlockColor = Color.white;
	}
}
