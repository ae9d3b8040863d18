/*
 * Describes a story mini-game: its type, its parameters, the image, audio and text resources it
 * uses, and the action taken when it is lost; it can also be validated.
 */
using System.Collections.Generic;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public interface IStoryGame : IStoryValidatable
	{
		StoryGameType GameType { get; }
		IGameParams GameParams { get; }

		IEnumerable<StoryImageResource> ImageResources { get; }
		IEnumerable<StoryAudioResource> AudioResources { get; }
		IEnumerable<StoryTextAttributes> TextsAttributes { get; }

		StoryAction OnGameLost { get; }
	}
}
