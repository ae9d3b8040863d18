/*
 * Defines the serializable data for story customizations and the records of what the user chose.
 * StoryCustomization groups text, image, path and goal customizations along with two placeholder
 * images. GetAllCustomizationResources walks these and yields the image resources they refer to.
 * Two types adjust their own data after Unity deserializes them: StoryImageChoice builds
 * ChoiceOptions from its hidden Options array, and StoryPath writes each branch's position into
 * that branch. StoryChoicesResults keeps the user's image, path-branch and text choices in three
 * lists, and CombineWith appends to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
	[Serializable]
	public class StoryCustomization
	{
		/// <summary>
		/// Unity serialization neither stores nor restores this field, so code must assign it after
		/// loading.
		/// </summary>
		[NonSerialized]
		[HideInInspector]
		public Story Story;

		public StoryTextChoice[] TextChoices;
		public StoryImageChoice[] ImageChoices;
		public StoryPath StoryPath;
		public StoryExternalImage UserAvatarImage;
		public StoryExternalImage SurpriseImage;
		public StoryExternalStringCode AvatarName;
		public StoryExternalStringCode SurpriseName;


		public StoryGoal[] StoryGoals;
		public StoryGoalImage[] GoalImages;
		public StoryGoalText[] GoalTexts;

		public StoryImageResource LastVisitedBranchBackgroundImagePlaceholder;
		public StoryImageResource UnvisitedBranchBackgroundImagePlaceholder;

		/// <summary>
		/// An iterator, so the body runs only as the caller enumerates. The four single-slot images
		/// come first and are yielded only when not IsEmpty. After them come the image choices,
		/// then the branch backgrounds, then the goal images.
		/// </summary>
		public IEnumerable<StoryResource> GetAllCustomizationResources()
		{
			if (!UserAvatarImage.ImageToReplace.IsEmpty)
			{
				yield return UserAvatarImage.ImageToReplace;
			}

			if (!SurpriseImage.ImageToReplace.IsEmpty)
			{
				yield return SurpriseImage.ImageToReplace;
			}

			if (!LastVisitedBranchBackgroundImagePlaceholder.IsEmpty)
			{
				yield return LastVisitedBranchBackgroundImagePlaceholder;
			}

			if (!UnvisitedBranchBackgroundImagePlaceholder.IsEmpty)
			{
				yield return UnvisitedBranchBackgroundImagePlaceholder;
			}

			// Each choice yields its ImageToReplace without an IsEmpty check, then each option's
			// non-empty full and selection images. For example, a choice with two options that
			// each have only a FullImage yields three resources.
			foreach (var choice in ImageChoices)
			{
				yield return choice.ImageToReplace;
				foreach (var option in choice.ChoiceOptions)
				{
					if (!option.FullImage.IsEmpty)
					{
						yield return option.FullImage;
					}

					if (!option.SelectionImage.IsEmpty)
					{
						yield return option.SelectionImage;
					}
				}
			}

			// Branch backgrounds are yielded without an IsEmpty check, so callers can receive
			// empty resources here.
			foreach (var branch in StoryPath.BranchPages)
			{
				yield return branch.BackgroundImage;
			}

			// StoryGoalImage.GetAllImageResources already skips empty slots, so this loop passes
			// its results on unchanged.
			foreach (var goalImage in GoalImages)
			{
				foreach (var image in goalImage.GetAllImageResources())
				{
					yield return image;
				}
			}
		}
	}

	[Serializable]
	public class StoryExternalImage
	{
		public StoryImageResource ImageToReplace;

		public string UniqueIdentifier => ImageToReplace.UniqueIdentifier;
	}

	[Serializable]
	public class StoryExternalImageProvided
	{
		public string ExternalImageUniqueIdentifier;
		public Sprite Sprite;
	}

	[Serializable]
	public class StoryExternalStringCode
	{
		public string CodeToReplace;
	}

	[Serializable]
	public class StoryGoal
	{
		public int ReachPage;
	}

	[Serializable]
	public class StoryGoalImage
	{
		public StoryImageResource ImageToReplace;
		public StoryImageResource ImageBeforeGoalsReached;
		public StoryImageResource ImageAfterOneGoalReached;
		public StoryImageResource ImageAfterTwoGoalsReached;
		public StoryImageResource ImageAfterThreeGoalsReached;
		public StoryImageResource ImageAfterFourGoalsReached;
		/// <summary>
		/// Yields the replace target, then the before-goals and one- to four-goal images, in that
		/// order, skipping any that are IsEmpty. A goal image with only ImageToReplace and
		/// ImageAfterTwoGoalsReached set yields those two.
		/// </summary>
		public IEnumerable<StoryImageResource> GetAllImageResources()
		{
			if (!ImageToReplace.IsEmpty)
			{
				yield return ImageToReplace;
			}

			if (!ImageBeforeGoalsReached.IsEmpty)
			{
				yield return ImageBeforeGoalsReached;
			}

			if (!ImageAfterOneGoalReached.IsEmpty)
			{
				yield return ImageAfterOneGoalReached;
			}

			if (!ImageAfterTwoGoalsReached.IsEmpty)
			{
				yield return ImageAfterTwoGoalsReached;
			}

			if (!ImageAfterThreeGoalsReached.IsEmpty)
			{
				yield return ImageAfterThreeGoalsReached;
			}

			if (!ImageAfterFourGoalsReached.IsEmpty)
			{
				yield return ImageAfterFourGoalsReached;
			}
		}
	}

	[Serializable]
	public class StoryGoalText
	{
		public string TextCodeToReplace;
		public string TextWithoutAnyGoal;
		public string TextAfterOneGoal;
		public string TextAfterTwoGoals;
		public string TextAfterThreeGoals;
		public string TextAfterFourGoals;
	}

	[Serializable]
	public class StoryImageChoiceOption
	{
		public StoryImageResource FullImage;
		public StoryImageResource SelectionImage;
	}


	[Serializable]
	public class StoryImageChoice : ISerializationCallbackReceiver
	{
		public StoryImageResource ImageToReplace;
		public StoryString ChoiceTitle;
		public StoryImageChoiceOption[] ChoiceOptions;

		/// <summary>
		/// Private and hidden in the inspector, but still serialized. Within this class it is read
		/// only by OnAfterDeserialize.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		private StoryImageResource[] Options;


		public bool DirectChoiceByUser;
		public string UniqueIdentifier => ImageToReplace.UniqueIdentifier;


		public void OnBeforeSerialize(){}
		/// <summary>
		/// Runs after Unity loads the object. If ChoiceOptions is null or empty and Options has
		/// entries, each Options image becomes an option with that image as FullImage and a newly
		/// constructed SelectionImage. Three Options images therefore give three options. A
		/// non-empty ChoiceOptions is never replaced.
		/// </summary>
		public void OnAfterDeserialize() {
			if ((ChoiceOptions == null || ChoiceOptions.Length == 0) && (Options != null && Options.Length != 0))
			{
				ChoiceOptions = Options
					.Select(option=>new StoryImageChoiceOption{ FullImage = option, SelectionImage = new StoryImageResource()}).ToArray();
			}
		}
	}

	[Serializable]
	public class StoryImageChoiceResult
	{
		/// <summary>
		/// StoryImageChoiceRenderer fills this with the choice's UniqueIdentifier and the index of
		/// the option on screen.
		/// </summary>
		public string ChoiceUniqueIdentifier;
		public int SelectedOptionIndex;

		public StoryImageChoiceResult(string choiceUniqueIdentifier, int selectedOptionIndex)
		{
			ChoiceUniqueIdentifier = choiceUniqueIdentifier;
			SelectedOptionIndex = selectedOptionIndex;
		}
	}

	[Serializable]
	public class StoryPathBranchChoiceOption
	{
		public StoryString DisplayTitle;
		public StoryImageResource BackgroundImage;

		/// <summary>
		/// Serialized but hidden. StoryPath.OnAfterDeserialize overwrites it on every load, so any
		/// stored value is replaced. It is reported as OptionIndex when the branch is chosen.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		public int IndexInArray;
	}

	[Serializable]
	public class StoryPath : ISerializationCallbackReceiver
	{
		public int[] ChooseBranchWhenLeavingPages;
		public StoryPathBranchChoiceOption[] BranchPages;
		/// <summary>
		/// StoryPathBranchChoiceRenderer picks its random, not-yet-visited destination from these
		/// pages.
		/// </summary>
		public int[] CanGoToPages;
		public int EndStory;

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}

		/// <summary>
		/// Numbers the branches 0, 1, 2 and so on in array order on every load, so IndexInArray
		/// matches each branch's position even after the array is reordered. BranchPages must be
		/// non-null here.
		/// </summary>
		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			int index = 0;
			foreach (var branch in BranchPages)
			{
				branch.IndexInArray = index;
				index++;
			}
		}
	}

	[Serializable]
	public class StoryPathBranchChoiceResult
	{
		/// <summary>
		/// StoryPathBranchChoiceRenderer sets these to the page the choice was made on, the random
		/// destination, and the chosen branch's IndexInArray.
		/// </summary>
		public int FromPage;
		public int WentTo;
		public int OptionIndex;
	}


	[Serializable]
	public class StoryTextChoiceOption
	{
		public StoryString Text;
	}

	[Serializable]
	public class StoryTextChoice
	{
		public string Code;
		public StoryTextChoiceOption[] Options;
	}

	[Serializable]
	public class StoryTextChoiceResult
	{
		public string ChoiceCode;
		public string ChoiceResult;
	}

	[Serializable]
	public class MyOwnStorySettings
	{
		public MyOwnStoryAvatar MyAvatar;
		public MyOwnStorySurprise MySurprise;
		public StoryChoicesResults ChoicesMade;

		public MyOwnStoryPerspective Perspective;
	}

	[Serializable]
	public class MyOwnStorySurprise
	{
		public string Name;
		public StoryImageResource Image;
	}

	[Serializable]
	public class StoryChoicesResults {
		/// <summary>
		/// Each list starts empty, so a new object can be appended to at once.
		/// </summary>
		public List<StoryImageChoiceResult> ImageChoiceResults = new List<StoryImageChoiceResult>();
		public List<StoryPathBranchChoiceResult> PathBranchResults = new List<StoryPathBranchChoiceResult>();
		public List<StoryTextChoiceResult> TextChoiceResults = new List<StoryTextChoiceResult>();

		/// <summary>
		/// Appends other's entries after this object's own in each list, keeping their order.
		/// Duplicates are kept and other is not changed.
		/// </summary>
		public void CombineWith(StoryChoicesResults other)
		{
			ImageChoiceResults.AddRange(other.ImageChoiceResults);
			PathBranchResults.AddRange(other.PathBranchResults);
			TextChoiceResults.AddRange(other.TextChoiceResults);
		}
	}
}
