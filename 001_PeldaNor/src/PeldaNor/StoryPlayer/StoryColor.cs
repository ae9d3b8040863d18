/*
 * Serializable color stored as a hex RGB string: OnBeforeSerialize writes the hex from Color and
 * OnAfterDeserialize reads it back, because the Color field itself is not serialized.
 */
using AdvancedInspector;
using System;
using UnityEngine;
using FlyAngry;
using StoryPlayer;

namespace PeldaNor.StoryPlayer {
	[System.Serializable]
	public class StoryColor: ISerializationCallbackReceiver {

        [HideInInspector]
		public static Color NoColor = new Color(0,0,0,0);

		[SerializeField,HideInInspector]
		string RGB;

		[InspectAttribute,NonSerialized]
		public Color Color = NoColor;

		public bool IsValid {
			get {
				// Transparent black marks "no color", so an actual fully transparent black counts
				// as unset and its hex is never written.
				return Color != NoColor;
			}
		}

		public static StoryColor White {
            get
            {
                return new StoryColor
                {
                    Color = Color.white
                };
            }
		}

		public void OnAfterDeserialize() {
			if(!string.IsNullOrEmpty(RGB))
				Color = ColorHexConverter.HexToColor(RGB);
		}
		
		public void OnBeforeSerialize() {
			if(Color != NoColor)
				RGB = ColorHexConverter.ColorToHex(Color);
		}

		public static implicit operator Color(StoryColor c)
		{
			return c.Color;
		}
	}
}
