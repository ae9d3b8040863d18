/*
 * Serializable element on a story page: layout, text, background, animations, tap action and toy
 * actions, plus milestone visibility flags. On first access, the enter, touch-down and touch-up
 * animations and the tap action are turned into cached trigger lists, which are not serialized;
 * later additions go into those caches. The resource getters list the background image, the text
 * font and any animation sounds, and EffectiveSize fills unset dimensions from the background
 * image's size.
 */
using System.Collections.Generic;
using StoryPlayer;

namespace PeldaNor.StoryPlayer
{
    [System.Serializable]
    public class StoryElement
    {
		public string Id;
		public StoryElementTransform Transform;
		public StoryText Text;
		public StoryImageResource BackgroundImage;
		public StoryColor BackgroundColor;
		public StoryElementSize Size;
		public StoryElementPadding Padding;
		public StoryAnimationEffect OnEnterAnimation;
		public StoryAnimationEffect OnTouchDownAnimation;
		public StoryAnimationEffect OnTouchUpAnimation;

		public StoryAction OnTapAction;

		public List<StoryTriggeredAction> ToyActions = new List<StoryTriggeredAction>();

		/// <summary>
		/// Milestone filter: the element shows only once, or hides once, the page MilestonePageToReach is reached.
		/// </summary>
		public bool ShowOnlyIfMilestoneReached;
		public bool HideIfMilestoneReached;
		public StoryMilestonePageRef MilestonePageToReach;

		public List<StoryTriggeredAnimationEffect> Animations
		{
			get { return TriggeredAnimations; }
		}

		[System.NonSerialized]
		private List<StoryTriggeredAnimationEffect> _TriggeredAnimations;

		public List<StoryTriggeredAnimationEffect> TriggeredAnimations 
		{
			get
			{
				// Built once per instance, leaving out types set to None: an element with only a
				// touch-down scale yields one entry. Changing the source fields after the first
				// read does not change the cached list.
				if (_TriggeredAnimations == null)
				{
					_TriggeredAnimations = new List<StoryTriggeredAnimationEffect>();

					if (OnEnterAnimation.Type != StoryAnimationEffectType.None)
					{
						AddAnimationToList(OnEnterAnimation, StoryTriggerType.OnEnterPage, _TriggeredAnimations);
					}
					if (OnTouchDownAnimation.Type != StoryAnimationEffectType.None)
					{
						AddAnimationToList(OnTouchDownAnimation, StoryTriggerType.OnTouchDown, _TriggeredAnimations);
					}
					if (OnTouchUpAnimation.Type != StoryAnimationEffectType.None)
					{
						AddAnimationToList(OnTouchUpAnimation, StoryTriggerType.OnTouchUp, _TriggeredAnimations);
					}
				}
				return _TriggeredAnimations;
			}
		}

		/// <summary>
		/// Public way to add a trigger later; it goes through TriggeredAnimations so the built-in
		/// entries exist before the new one is appended.
		/// </summary>
		public void AddAnimationToList(StoryAnimationEffect effect, StoryTriggerType trigger)
		{
			AddAnimationToList(effect, trigger, TriggeredAnimations);
		}

		void AddAnimationToList(StoryAnimationEffect effect, StoryTriggerType trigger, List<StoryTriggeredAnimationEffect> list)
		{
			list.Add(new StoryTriggeredAnimationEffect
			{
				Trigger = new StoryTrigger
				{
					Type = trigger
				},
				Animation = effect
			});
		}

		[System.NonSerialized]
		private List<StoryTriggeredAction> _TriggeredActions;

		public List<StoryTriggeredAction> TriggeredActions
		{
			get
			{
				// OnTapAction becomes a single OnTap-triggered action when its type is not None;
				// ToyActions stay separate and are not merged here.
				if (_TriggeredActions == null)
				{
					_TriggeredActions = new List<StoryTriggeredAction>();
					if (OnTapAction.Type != StoryActionType.None)
					{
						_TriggeredActions.Add(new StoryTriggeredAction
						{
							Action = OnTapAction,
							Trigger = StoryTrigger.OnTap
						});
					}
				}
				return _TriggeredActions;
			}
		}

        public static StoryElement Empty {
			get {
				// Deserializing an empty JSON object gives a new element with field defaults on
				// every call, so callers can change it freely.
				return UnityEngine.JsonUtility.FromJson<StoryElement>("{}");
			}
		}

        public IEnumerable<StoryImageResource> GetImageResources()
        {
            // Yields the background image even when it is empty; callers check IsEmpty.
            yield return BackgroundImage;
        }

        public IEnumerable<StoryFontResource> GetFontResources()
        {
            // A font is listed only when there is text to render.
            if (!Text.IsEmpty)
            {
				yield return Text.Attributes.Font;
			}
        }

        public IEnumerable<StoryAudioResource> GetAudioResources()
        {
			foreach (var animation in TriggeredAnimations)
			{
				// Only animations with a non-empty sound contribute.
				if (animation.Animation.Sound.IsEmpty == false)
				{
					yield return animation.Animation.Sound;
				}
			}
        }

        // Takes into account element size effective values when not 
        // defined. For example, when the size is undefined we default
        // to the size of the image of the BackgroundImage property.
        public StoryElementSize EffectiveSize
        {
            get { return GetEffectiveSize(BackgroundImage); }
        }

        /// <summary>
        /// Works on a copy, so Size itself is not changed. Example: a Size of -1 by 120 with a 300
        /// by 200 image gives 300 by 120, because only the width is FitContent.
        /// </summary>
        public StoryElementSize GetEffectiveSize(StoryImageResource BackgroundImage)
        {
            {
                StoryElementSize size = Size;
                StoryElementSize EffectiveSize = StoryElementSize.CopyFrom(size);
                if (!BackgroundImage.IsEmpty)
                {
                    StoryElementSize imageSize = StorySizeUtils.GetSize(BackgroundImage);
					if(EffectiveSize.HeightType == StoryElementSizeType.FitContent)
                        EffectiveSize.Height = imageSize.Height;
					if(EffectiveSize.WidthType == StoryElementSizeType.FitContent)
                        EffectiveSize.Width = imageSize.Width;
                }
                return EffectiveSize;
            }
        }

    }
}
