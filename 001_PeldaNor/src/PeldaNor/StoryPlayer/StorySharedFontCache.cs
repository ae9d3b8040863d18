/*
 * An asset that maps story font types to Unity fonts, filled in the editor through its Entries
 * list.
 */
using System.Collections.Generic;
using PeldaNor.StoryPlayer;
using UnityEngine;


namespace PeldaNor.StoryPlayer {

	[System.Serializable]
	public class StorySharedFontCacheEntry {
		public StoryFontType FontType;
		public Font FontAsset;
	}

	[CreateAssetMenu]
	public class StorySharedFontCache : ScriptableObject {
		
		public List<StorySharedFontCacheEntry> Entries = new List<StorySharedFontCacheEntry>();

		/// <summary>
		/// Linear search: with duplicate types the first entry wins, and a type with no entry gives
		/// null.
		/// </summary>
		public Font GetFontAsset(StoryFontType FontType) {
			StorySharedFontCacheEntry entry = Entries.Find((entry2) => entry2.FontType == FontType);
			return (entry == null) ? null : entry.FontAsset;
		}

	}
}
