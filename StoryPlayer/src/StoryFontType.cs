/*
 * Font choices for story text, with None as the zero value.
 */
namespace StoryPlayer
{
	public enum StoryFontType
	{
		None,
		Arial,
		Londrina,
		CoolCrayon,
		LobsterRegular,
		SourceSansPro,
	}
}
