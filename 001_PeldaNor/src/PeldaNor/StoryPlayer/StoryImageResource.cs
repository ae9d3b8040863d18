using UnityEngine;
using System;
using AdvancedInspector;

namespace PeldaNor.StoryPlayer
{
    [System.Serializable]
    public class StoryImageResource: StoryResource
    {
		public bool IsSpritesheet;

		[Inspect("ShowSpritesheetAttrs")]
		public StorySpritesheetAttributes SpritesheetAttributes;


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

        public bool IsLoaded {
            get {
                return Sprites != null && Sprites.Length > 0;
            }
        }

        public Sprite MainSprite {
            get {
                // Throws when nothing is loaded; check IsLoaded first.
                return Sprites[0];
            }
        }
        
    }
}
