/*
 * Serializable font choice by type, with the loaded Font kept only at run time. It is valid for
 * any type other than None, and the Arial and Londrina getters return a new instance on each call.
 */
using Flux;
using System;
using UnityEngine;
using StoryPlayer;

namespace PeldaNor.StoryPlayer {
	[System.Serializable]
	public class StoryFontResource
	{	
        [NonSerialized]
        public Font FontAsset;

		[SerializeField]	
		public StoryFontType Type;

		public bool IsValid {
			get {
				return Type != StoryFontType.None;
			}
		}

		public static StoryFontResource Arial {
			get {
				return new StoryFontResource {
					Type = StoryFontType.Arial
				};
			}
		}

		public static StoryFontResource Londrina {
			get {
				return new StoryFontResource {
					Type = StoryFontType.Londrina
				};
			}
		}

		public override string ToString () {
			return string.Format ("[StoryFontResource: Type={0}]", Type);
		}
	}
}
