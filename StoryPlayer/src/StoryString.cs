/*
 * A localised text. ValueForCurrentContext returns the first translation in the current display
 * language that has a value, else the default String, else an empty string. IsEmpty is true only
 * when neither the default nor any translation holds text.
 */
using System;

namespace StoryPlayer
{
	/// <summary>
	/// A text with its translations; reads in the current display language, else the default String.
	/// </summary>
	[Serializable]
	public class StoryString
	{
		public string String;
		public StoryStringTranslation[] Translations = new StoryStringTranslation[0];

		public string ValueForCurrentContext
		{
			get
			{
				if (StoryPlayContext.Current != null && Translations != null)
				{
					var language = StoryPlayContext.Current.CurrentDisplayLanguage;
					// A blank translation is skipped, so a language with only empty entries falls
					// back to String.
					var translation = Array.Find(Translations, t => t.Language == language && !string.IsNullOrEmpty(t.Value));
					if (translation != null) return translation.Value;
				}
				return String ?? "";
			}
		}

		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(String) && (Translations == null || Array.TrueForAll(Translations, t => string.IsNullOrEmpty(t.Value))); }
		}

		public static explicit operator string(StoryString s)
		{
			return s.ValueForCurrentContext;
		}

		public override string ToString()
		{
			return ValueForCurrentContext;
		}
	}
}
