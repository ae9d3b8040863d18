/*
 * Keeps the player's create-your-own-story state as a Flux store: the chosen avatar and surprise,
 * the recorded image, text and path branch choices, and the goals reached. OnDispatch routes
 * dispatched actions to handlers that append to ChoicesResults or GoalsReached, while a story load
 * action copies the avatar, surprise and earlier choices from the current play context. The query
 * methods read that state together with the current story's customization, taken from the
 * navigation store, to decide which text placeholders and images get replaced and with what.
 * ChoicesResults is created in Awake, so the queries rely on Awake having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
	public class StoryCustomizationStore : FluxBaseMonoBehaviourStore<StoryCustomizationStore>
	{
		public MyOwnStoryAvatar CurrentAvatar;
		public MyOwnStorySurprise CurrentSurprise;

		/// <summary>
		/// Goals reached so far; its count picks which goal-dependent image and text variants are
		/// used.
		/// </summary>
		List<StoryGoal> GoalsReached = new List<StoryGoal>();


		// Interface
		public override int FluxStoreID => (int) SPStoreType.StoryCustomization;

		public override IFluxDispatcher Dispatcher => FluxDispatcher<SPDispatcher>.Instance;

		/// <summary>
		/// Every recorded choice; created in Awake, merged with earlier choices on story load, and
		/// appended to by the choose handlers.
		/// </summary>
		public StoryChoicesResults ChoicesResults { get; private set; }

		public int NumGoalsReached => GoalsReached.Count;

		/// <summary>
		/// base.Awake runs first, then the results container is created so the queries below find a
		/// non-null ChoicesResults.
		/// </summary>
		public override void Awake ()
		{
			base.Awake();
			ChoicesResults = new StoryChoicesResults();
		}


		#region Operations

		/// <summary>
		/// Looks for the literal text input placeholder and hands it back so the caller can replace
		/// it; the out value is null when the placeholder is absent.
		/// </summary>
		public bool DoesStringContainTextChoiceInput (string str, out string strCodeToReplace)
		{
			string textChoiceInput = "{text_input}";
			if (str.Contains(textChoiceInput))
			{
				strCodeToReplace = textChoiceInput;
				return true;
			}

			strCodeToReplace = null;
			return false;
		}

		/// <summary>
		/// True when any element with non-empty text holds a text choice placeholder that has no
		/// recorded result yet; because DoesStringContainTextChoice returns only the first match,
		/// only one choice per element is checked.
		/// </summary>
		public bool DoesPageContainAnyUnsansweredTextChoice (StoryPage page)
		{
			StoryTextChoice resultTextChoice;
			StoryTextChoiceResult textChoiceResult;
			return page.Elements.Any(element =>
				!element.Text.IsEmpty
				&& DoesStringContainTextChoice(element.Text, out resultTextChoice)
				&& !HasTextChoiceBeenMade(resultTextChoice, page.Index, out textChoiceResult));
		}

		/// <summary>
		/// Returns the first text choice of the current story whose code appears wrapped in braces
		/// in the string, so a choice coded name matches text containing {name}; the out value is
		/// null when none match.
		/// </summary>
		public bool DoesStringContainTextChoice (string str, out StoryTextChoice resultTextChoice)
		{
			StoryCustomization customization = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization;
			resultTextChoice = customization.TextChoices.Find(choice => str.Contains("{" + choice.Code + "}"));

			return resultTextChoice != null;
		}

		// give option to get result choice if found
		public bool HasTextChoiceBeenMade (StoryTextChoice choice, int pageIndex, out StoryTextChoiceResult textChoiceResult)
		{
			// Matches on the choice code alone and takes the first recorded text result with that
			// code.
			textChoiceResult = ChoicesResults.TextChoiceResults.Find(choiceResult => choiceResult.ChoiceCode == choice.Code);
			return textChoiceResult != null;
		}

		public bool HasImageChoiceBeenMade (StoryImageChoice imageChoice)
		{
			// Image results are matched by the choice's unique identifier.
			return ChoicesResults.ImageChoiceResults.Find(choiceResult => choiceResult.ChoiceUniqueIdentifier == imageChoice.UniqueIdentifier) != null;
		}

		/// <summary>
		/// True when any recorded path branch result has this option index, whichever page it came
		/// from; GetPathChoiceOptionsToRender uses this to skip options already taken.
		/// </summary>
		public bool HasPathBranchOptionChoiceBeenAlreadySelected (int PathBranchChoiceIndex)
		{
			// we consider as a made choice if there's a result with the same index for a pre-defined choice which has different index for each branch assigned in the CMS
			StoryPathBranchChoiceResult pathBranchChoiceResult = ChoicesResults.PathBranchResults.Find(choiceResult => choiceResult.OptionIndex == PathBranchChoiceIndex);
			if (pathBranchChoiceResult == null) return false;

			return true;
		}

		/// <summary>
		/// Finds the first recorded branch result made from the given page and hands back the page
		/// it went to; with no such result the out value is -1 and the method returns false.
		/// </summary>
		public bool HasPathBranchChoiceBeenMade (int pageWhereChoiceIsToBeMade, out int pageToGoChoiceResult)
		{
			StoryPathBranchChoiceResult resultChoice = ChoicesResults
				.PathBranchResults
				.Find(choiceResult => choiceResult.FromPage == pageWhereChoiceIsToBeMade);

			if (resultChoice == null)
			{
				pageToGoChoiceResult = -1;
				return false;
			}

			pageToGoChoiceResult = resultChoice.WentTo;
			return true;
		}

		/// <summary>
		/// Each known action type is routed to its handler by a runtime type check; any other
		/// action is ignored.
		/// </summary>
		public override void OnDispatch (IFluxAction action)
		{
			if (action is STORYPLAYER_CYOS_CHOOSE_IMAGE)
			{
				HandleChooseImageAction(((STORYPLAYER_CYOS_CHOOSE_IMAGE) action).Image);
			}
			else if (action is STORYPLAYER_CYOS_CHOOSE_PATH_BRANCH)
			{
				HandleChoosePathBranch(((STORYPLAYER_CYOS_CHOOSE_PATH_BRANCH) action).Result);
			}
			else if (action is STORYPLAYER_LOAD_STORY)
			{
				SetupInitialStateAfterLoadingStory();
			}
			else if (action is STORYPLAYER_CYOS_CHOOSE_TEXT)
			{
				HandleChooseText(((STORYPLAYER_CYOS_CHOOSE_TEXT) action).Result);
			}
			else if (action is STORYPLAYER_CYOS_REACHED_GOAL)
			{
				HandleGoalReached(((STORYPLAYER_CYOS_REACHED_GOAL) action).Goal);
			}
		}

		/// <summary>
		/// Copies the avatar and surprise from the current play context and merges any earlier
		/// choices into ChoicesResults; a null ChoicesMade leaves the results as they are.
		/// </summary>
		void SetupInitialStateAfterLoadingStory ()
		{
			MyOwnStoryContext context = StoryPlayContext.Current.MyOwnStoryContext;
			CurrentAvatar = context.Avatar;
			CurrentSurprise = context.Surprise;
			if (context.ChoicesMade != null)
			{
				ChoicesResults.CombineWith(context.ChoicesMade);
			}
		}

		/// <summary>
		/// Each choose handler recreates the container if it is missing, so the append that follows
		/// always has a list to add to.
		/// </summary>
		void HandleChooseImageAction (ChooseImagePayload payload)
		{
			if (ChoicesResults == null) ChoicesResults = new StoryChoicesResults();

			ChoicesResults.ImageChoiceResults.Add(payload.ChoiceResult);
		}

		void HandleChoosePathBranch (StoryPathBranchChoiceResult result)
		{
			if (ChoicesResults == null) ChoicesResults = new StoryChoicesResults();

			ChoicesResults.PathBranchResults.Add(result);
		}

		void HandleChooseText (StoryTextChoiceResult result)
		{
			if (ChoicesResults == null) ChoicesResults = new StoryChoicesResults();

			ChoicesResults.TextChoiceResults.Add(result);
		}

		/// <summary>
		/// Decides whether an image should be swapped for a branch option's background by trying
		/// three cases in order; the first hit is returned through newImage, otherwise newImage is
		/// null and the method returns false.
		/// </summary>
		public bool IsPathBranchPageBackgroundImage (int pageIndex, StoryImageResource imageResource, out StoryImageResource newImage)
		{
			Story story = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory;

			// First case: the image is this page's own background, and some recorded branch went
			// to a page with the same background, so WentTo must be a valid page index.
			if (story.Pages[pageIndex].BackgroundImage.Equals(imageResource))
			{
				// any branch page chosen?
				StoryPathBranchChoiceResult branchChoice = ChoicesResults.PathBranchResults.Find(result => story.Pages[result.WentTo].BackgroundImage.Equals(imageResource));
				if (branchChoice != null)
				{
					// get path branch choice index
					StoryPathBranchChoiceOption pathBranchOption = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization.StoryPath.BranchPages[branchChoice.OptionIndex];

					// get new image resource
					newImage = pathBranchOption.BackgroundImage;
					return true;
				}
			}

			StoryCustomization customization = story.Customization;

			// Second case: the last-visited placeholder takes the background of the most recently
			// added branch result; with no results it falls through to the next case.
			if (imageResource.Equals(customization.LastVisitedBranchBackgroundImagePlaceholder))
			{
				StoryPathBranchChoiceResult lastBranchChoice = ChoicesResults.PathBranchResults.LastOrDefault();
				if (lastBranchChoice != null)
				{
					// get path branch choice index
					StoryPathBranchChoiceOption pathBranchOption = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization.StoryPath.BranchPages[lastBranchChoice.OptionIndex];
					// get new image resource
					newImage = pathBranchOption.BackgroundImage;
					return true;
				}
			}

			// Third case: the unvisited placeholder takes the first option, in array order, whose
			// IndexInArray no result has chosen; with options 0, 1 and 2 and choices 0 and 2,
			// option 1 is used. That value indexes BranchPages, so IndexInArray must match the
			// option's position.
			if (imageResource.Equals(customization.UnvisitedBranchBackgroundImagePlaceholder))
			{
				IEnumerable<int> chosenBranchIndexes = ChoicesResults.PathBranchResults.Select(branchResult => branchResult.OptionIndex);
				IEnumerable<int> notChosenOptionIndexes = customization.StoryPath.BranchPages.Select(branch => branch.IndexInArray).Except(chosenBranchIndexes);
				if (notChosenOptionIndexes.Any())
				{
					StoryPathBranchChoiceOption pathBranchOption = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization.StoryPath.BranchPages[notChosenOptionIndexes.First()];
					// get new image resource
					newImage = pathBranchOption.BackgroundImage;
					return true;
				}
			}

			newImage = null;
			return false;
		}

		public bool IsImageDependentOnGoals (StoryImageResource imageResource, out StoryGoalImage goalImage)
		{
			StoryCustomization customization = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization;
			// Goal images are matched by the unique identifier of the image they replace; the out
			// value is null when none match.
			goalImage = customization.GoalImages.Find(someGoalImage => someGoalImage.ImageToReplace.UniqueIdentifier == imageResource.UniqueIdentifier);
			return goalImage != null;
		}

		/// <summary>
		///   When this method is called, we are sure that there's at least one goal image
		/// </summary>
		public StoryImageResource GetImageToReplaceByBasedOnGoals (StoryImageResource imageToBeReplaced, StoryGoalImage goalImage)
		{
			// Each later check overrides the earlier one, so the result is the non-empty variant
			// of the highest tier reached, falling back to lower tiers and finally to the original
			// image. With three goals, an empty three-goal image and a set two-goal image, the
			// two-goal image is used. The before-goals image is used only at zero goals, and any
			// count above four uses the four-goal image.
			int numberOfGoals = GoalsReached.Count;
			StoryImageResource finalImage = imageToBeReplaced;

			if (numberOfGoals == 0 && !goalImage.ImageBeforeGoalsReached.IsEmpty)
			{
				finalImage = goalImage.ImageBeforeGoalsReached;
			}
			if (numberOfGoals > 0 && !goalImage.ImageAfterOneGoalReached.IsEmpty)
			{
				finalImage = goalImage.ImageAfterOneGoalReached;
			}
			if (numberOfGoals > 1 && !goalImage.ImageAfterTwoGoalsReached.IsEmpty)
			{
				finalImage = goalImage.ImageAfterTwoGoalsReached;
			}
			if (numberOfGoals > 2 && !goalImage.ImageAfterThreeGoalsReached.IsEmpty)
			{
				finalImage = goalImage.ImageAfterThreeGoalsReached;
			}
			if (numberOfGoals > 3 && !goalImage.ImageAfterFourGoalsReached.IsEmpty)
			{
				finalImage = goalImage.ImageAfterFourGoalsReached;
			}

			return finalImage;
		}

		public bool IsStringDependentOnGoals (string text, out StoryGoalText goalText)
		{
			StoryCustomization customization = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory.Customization;
			// Returns the first goal text whose code, wrapped in braces, appears in the text.
			goalText = customization.GoalTexts.Find(someGoalText => text.Contains("{" + someGoalText.TextCodeToReplace + "}"));
			return goalText != null;
		}

		public string GetStringBasedOnGoals (string text, StoryGoalText goalText)
		{
			string placeHolderCode = "{" + goalText.TextCodeToReplace + "}";
			int numberOfGoals = GoalsReached.Count;
			// Starts from the no-goal text, whereas the image version starts from the original
			// image. Each higher tier with a non-empty string overrides the previous one, so with
			// two goals and an empty two-goal text, the one-goal text wins.
			string finalText = goalText.TextWithoutAnyGoal;

			// depending on how many goals the user has reached, the placeholder code will be replaced
			// by different strings, if available

			if (numberOfGoals > 0 && !string.IsNullOrEmpty(goalText.TextAfterOneGoal))
			{
				finalText = goalText.TextAfterOneGoal;
			}
			if (numberOfGoals > 1 && !string.IsNullOrEmpty(goalText.TextAfterTwoGoals))
			{
				finalText = goalText.TextAfterTwoGoals;
			}
			if (numberOfGoals > 2 && !string.IsNullOrEmpty(goalText.TextAfterThreeGoals))
			{
				finalText = goalText.TextAfterThreeGoals;
			}
			if (numberOfGoals > 3 && !string.IsNullOrEmpty(goalText.TextAfterFourGoals))
			{
				finalText = goalText.TextAfterFourGoals;
			}

			// Replaces every occurrence of the placeholder, not only the first.
			return text.Replace(placeHolderCode, finalText);
		}

		/// <summary>
		/// Returns up to two branch options, in array order, that no recorded result has chosen
		/// yet; fewer are returned once fewer remain, and none once every option is taken.
		/// </summary>
		public StoryPathBranchChoiceOption[] GetPathChoiceOptionsToRender (StoryPath path)
		{
			// Based on which ones the user has already selected
			// We want 2 options to show
			return path.BranchPages
				.Where(option => !HasPathBranchOptionChoiceBeenAlreadySelected(option.IndexInArray))
				.Take(2)
				.ToArray();
		}

		/// <summary>
		/// An image is customizable when it is the avatar or surprise image to replace, or the
		/// image to replace of any image choice.
		/// </summary>
		public bool IsImageCustomizable (StoryImageResource imageResource)
		{
			Story story = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory;
			if (story.Customization.UserAvatarImage.ImageToReplace.Equals(imageResource)
				|| story.Customization.SurpriseImage.ImageToReplace.Equals(imageResource))
			{
				return true;
			}

			StoryImageChoice imageChoice = story.Customization.ImageChoices.Find(customizableImage => customizableImage.ImageToReplace.Equals(imageResource));
			return imageChoice != null;
		}

		/// <param name="imageChoice">Passing this is an optimization. If available, it's quicker to pass it.</param>
		public StoryImageResource GetImageChosenToReplace (StoryImageResource customizableImageResource, StoryImageChoice imageChoice = null)
		{
			// The avatar and surprise images are checked first and answered from the current
			// avatar and surprise, with no recorded result needed.
			Story story = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentStory;
			if (story.Customization.UserAvatarImage.ImageToReplace.Equals(customizableImageResource))
			{
				return CurrentAvatar.Image;
			}

			if (story.Customization.SurpriseImage.ImageToReplace.Equals(customizableImageResource))
			{
				return CurrentSurprise.Image;
			}

			// The resource must match an image choice at this point, because imageChoice is
			// dereferenced below; callers can check IsImageCustomizable first.
			if (imageChoice == null)
			{
				imageChoice = story.Customization.ImageChoices.Find(customizableImage => customizableImage.ImageToReplace.Equals(customizableImageResource));
			}
			StoryImageChoiceResult imageChoiceResult = ChoicesResults.ImageChoiceResults.Find(choiceResult => choiceResult.ChoiceUniqueIdentifier == imageChoice.UniqueIdentifier);

			// Without a recorded result the method returns null either way, so the current
			// resource stays in place whatever DirectChoiceByUser says.
			if (imageChoice.DirectChoiceByUser == false && imageChoiceResult == null)
			{
				return null;
			}

			if (imageChoiceResult == null)
			{
				// the user didn't chose anything, so we're dealing with a direct choice by user
				// and in this case, if we don't now, we must return null so we
				// don't replace the current resource
				return null;
			}

			// The recorded option index selects the full image, so it must fall within
			// ChoiceOptions.
			return imageChoice.ChoiceOptions[imageChoiceResult.SelectedOptionIndex].FullImage;
		}

		/// <summary>
		/// Adds the goal to the reached list unless the lookup finds an existing entry; the list's
		/// count drives the goal-dependent variants.
		/// </summary>
		void HandleGoalReached (StoryGoal goal)
		{
			var existingGoalInList = GoalsReached.Find(goal);
			if (existingGoalInList == null)
			{
				GoalsReached.Add(goal);
			}
		}

		#endregion
	}
}
