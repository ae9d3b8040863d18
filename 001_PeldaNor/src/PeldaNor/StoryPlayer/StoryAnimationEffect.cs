/*
 * Serializable animation settings for story elements; durations and delays are stored in
 * milliseconds and exposed in seconds. The default touch animations scale to 0.7 on touch down and
 * back to 1.0 on touch up over 200 ms, each with an empty sound.
 */
using System;
using DG.Tweening;
using StoryPlayer;

namespace PeldaNor.StoryPlayer {
	[System.Serializable]
	public class StoryAnimationEffect
	{	
		/// <summary>
		/// Expression-bodied getter: each access returns a new object, so elements do not share one
		/// instance.
		/// </summary>
		public static StoryAnimationEffect OnTouchDownDefaultAnimation => new StoryAnimationEffect{
			Type = StoryAnimationEffectType.Scale,
			Value = 0.7f,
			Delay = 0,
			Duration = 200,
			Sound = new StoryAudioResource()
		};

        public static StoryAnimationEffect OnTouchUpDefaultAnimation => new StoryAnimationEffect{
			Type = StoryAnimationEffectType.Scale,
			Value = 1.0f,
			Delay = 0,
			Duration = 200,
			Sound = new StoryAudioResource()
		};

        public StoryAnimationEffectType Type;
		public int Duration = 300;
		public int Delay;
		public StoryAudioResource Sound;
		/// <summary>
		/// For Scale effects this is the target scale factor, as the defaults above use it.
		/// </summary>
		public float Value;
		public bool Loop;
		public LoopType LoopType;
		public bool CanCustomizeEase;
		public Ease Ease;
		/// <summary>
		/// Char-by-char text runs at Speed letters per second instead of over Duration.
		/// </summary>
		public bool UseSpeedInsteadOfDuration;
		public float Speed;
		public StoryGameElementVector Move;

		public bool IsValid {
			get {
				return this.Type != StoryAnimationEffectType.None;
			}
		}

		public float DelayInSeconds {
			get {
				// Millisecond-to-second conversion: the default Duration of 300 gives 0.3.
				return Delay / 1000f;
			}
		}

		public float DurationInSeconds {
			get {
				return Duration / 1000f;
			}
		}
	}
}
