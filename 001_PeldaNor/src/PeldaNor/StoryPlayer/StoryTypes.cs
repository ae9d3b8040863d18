/*
 * Enumerations that describe story content: log levels, navigation actions, animation effects,
 * embedded game kinds, page kinds, resource kinds and triggers. Where an enum has a None member it
 * is listed first, so a default value reads as None.
 */
using System;

namespace PeldaNor.StoryPlayer {

	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error,
		Exception
	}

	public enum StoryActionType
	{
		None,
		GoToPage,
		GoToNextPage,
		GoToPreviousPage,
		ExitStory
	}

	public enum StoryAnimationEffectType
	{
		None,
		Pop,
		Fade,
		MoveFromLeft,
		MoveFromTop,
		MoveFromRight,
		MoveFromBottom,
		Scale,
		CharByChar
	}

	public enum StoryGameKind
	{
		None,
		Bucket,
		Memory,
		Painting,
		Quizz,
		Whack
	}

	public enum StoryPageKind
	{
		Linear,
		Game
	}

	public enum StoryResourceKind
	{
		Image,
		Sound
	}

	public enum StoryTriggerType
	{
		None,
		OnEnterPage,
		OnClick,
		OnTouchDown,
		OnTouchUp
	}
}
