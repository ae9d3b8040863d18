/*
 * Lazy extension enumerations over a story's resources: the persistent ones shared by all pages,
 * and combined sets with each page's own resources appended. Nothing is cached or deduplicated
 * here, so each enumeration walks the story again.
 */
using System.Collections;
using System.Collections.Generic;

namespace PeldaNor.StoryPlayer {
	public static class StoryUtilExtensions {

		public static IEnumerable<StoryResource> GetAllResources(this Story story) {
			foreach (var image in story.GetAllImageResources())
				yield return image;

			foreach (var sound in story.GetAllAudioResources())
				yield return sound;
		}

		public static IEnumerable<StoryImageResource> GetAllImageResources(this Story story) {
			foreach (var image in story.GetPersistentImageResources())
				yield return image;

			foreach (var page in story.Pages)
			foreach (var image in page.GetImageResources())
				yield return image;
		}

		public static IEnumerable<StoryAudioResource> GetAllAudioResources(this Story story) {
			foreach (var sound in story.GetPersistentAudioResources())
				yield return sound;

			foreach (var page in story.Pages)
			foreach (var sound in page.GetAudioResources())
				yield return sound;
		}

		public static IEnumerable<StoryImageResource> GetPersistentImageResources(this Story story) {
			// Fixed order: loading activity, loading background, next, previous, close, each
			// skipped when empty.
			if (!story.LoadingActivityImage.IsEmpty) yield return story.LoadingActivityImage;
			if (!story.LoadingBackgroundImage.IsEmpty) yield return story.LoadingBackgroundImage;
			if (!story.NextButton.IsEmpty) yield return story.NextButton;
			if (!story.PreviousButton.IsEmpty) yield return story.PreviousButton;
			if (!story.CloseButton.IsEmpty) yield return story.CloseButton;
		}

		public static IEnumerable<StoryAudioResource> GetPersistentAudioResources(this Story story) {
			if (!story.BackgroundMusic.IsEmpty) yield return story.BackgroundMusic;
		}

		public static IEnumerable<StoryFontResource> GetPersistentFontResources(this Story story) {
			// Unlike the other getters, this yields the font without an IsEmpty check.
			yield return story.TextAttributes.Font;
		}
	}
}
