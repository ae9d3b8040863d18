/*
 * Holds a list of font assets keyed by font type, creatable as an asset from the editor menu, and
 * looks fonts up by type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer
{
	[System.Serializable]
	public class StorySharedFontCacheEntry
	{
		public StoryFontType FontType;
		public Font FontAsset;
	}

	[CreateAssetMenu()]
	public class StorySharedFontCache : ScriptableObject
	{
		public List<StorySharedFontCacheEntry> Entries = new List<StorySharedFontCacheEntry>();

		public Font GetFontAsset(StoryFontType FontType)
		{
			// Returns the first entry with a matching type, so any duplicates after it are
			// ignored; returns null when none match.
			var entry = Entries.Find(candidate => candidate.FontType == FontType);

			if(entry == null)
				return null;

			return entry.FontAsset; 
		}
	}
}
