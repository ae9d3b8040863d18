namespace StoryPlayer.Arkanoid
{
	public enum PowerUpType
	{
		None,			// 0
		Gun,			// 1
		MultiShot,		// 2
		/// <summary>
		/// Only counts the types, so it can size arrays or loops; it is never a real power-up.
		/// </summary>
		Count			// NOT FOR USE. This is a count of the total types of power ups
	}
}
