/*
 * Enumerates story languages, adding alternate names that reuse existing entries' values.
 */
namespace StoryPlayer
{
	/// <summary>
	/// Languages a story can be in.
	/// </summary>
	public enum StoryLanguage
	{
		/// <summary>
		/// English comes first, so it is the default of an unset StoryLanguage.
		/// </summary>
		English,
		Arabic,
		ChineseSimplified,
		French,
		German,
		Hebrew,
		Indonesian,
		Italian,
		Korean,
		Polish,
		BrazilianPortuguese,
		Russian,
		Spanish,
		Turkish,
		Ukrainian,
		Czech,
		Slovak,
		Romanian,
		/// <summary>
		/// Each alias equals an earlier member's value, so both names compare equal.
		/// </summary>
		Portugues = BrazilianPortuguese,
		ChineseMandarin = ChineseSimplified,
		Deutsch = German,
		Slovakian = Slovak,
	}
}
