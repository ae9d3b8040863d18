/*
 * Serializable image resource with spritesheet, slice and animation settings, a tint and an
 * optional unique identifier. Loaded sprites exist only at run time, and the resource counts as
 * loaded when at least one sprite is present. Equality compares identifiers when either side has
 * one, and otherwise compares URLs.
 */
using UnityEngine;
using System;
using AdvancedInspector;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [System.Serializable]
    public class StoryImageResource: StoryResource
    {
		public bool IsSpritesheet;

		/// <summary>
		/// The inspector shows SpritesheetAttributes only when IsSpritesheet is set, through
		/// ShowSpritesheetAttrs.
		/// </summary>
		[Inspect("ShowSpritesheetAttrs")]
		public StorySpritesheetAttributes SpritesheetAttributes;

		public StorySpriteSheetType SpriteSheetType;
		public StorySpriteSheetSliceAttributes Slice;
		public StorySpriteSheetAnimationAttributes Animation;
		public string[] InnerSpriteNames;
		public StoryColor Tint = StoryColor.White;
		public string UniqueIdentifier;


        [NonSerialized]
        public Sprite[] Sprites;

        public override StoryResourceKind Kind
        {
            get
            {
                return StoryResourceKind.Image;
            }
        }

		bool ShowSpritesheetAttrs {
			get {
				return IsSpritesheet;
			}
		}

        public override bool IsLoaded {
            get {
                return Sprites != null && Sprites.Length > 0;
            }
        }

        public override void Unload()
        {
            Sprites = null;
        }

        /// <summary>
        /// Resources with a unique identifier are the same image when the identifiers match;
        /// others when their URLs do.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as StoryImageResource;
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // If either side has an identifier, the identifiers must match exactly, so an
            // identified image never equals an unidentified one with the same URL.
            if (!string.IsNullOrEmpty(UniqueIdentifier) || !string.IsNullOrEmpty(other.UniqueIdentifier))
                return UniqueIdentifier == other.UniqueIdentifier;
            // Two distinct empty resources are never equal, even with equal URLs.
            return !IsEmpty && URL == other.URL;
        }

        public override int GetHashCode()
        {
            // Hashes UniqueIdentifier when it is not null, otherwise URL, otherwise an empty
            // string.
            return (UniqueIdentifier ?? URL ?? "").GetHashCode();
        }

        public Sprite MainSprite {
            get {
                // Before sprites are loaded, Sprites is null and this throws.
                return Sprites[0];
            }
        }
        
    }
}
