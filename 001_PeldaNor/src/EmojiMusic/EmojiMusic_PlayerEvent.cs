/*
 * Carries a track and a float timePlayed value as event arguments.
 */
using System;
namespace EmojiMusic 
{
	public class EmojiMusic_PlayerEvent : EventArgs
	{
		public EmojiMusic_Track track;
		public float timePlayed;
	}	
}
