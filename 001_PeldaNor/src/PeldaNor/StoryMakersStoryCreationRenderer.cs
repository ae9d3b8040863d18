/*
 * Drives the four-step story creation flow: surprise image, surprise name, story template, then a
 * cover screen. Each forward or back move starts a coroutine that hides the current sub-renderer
 * and waits TransitionWaitTime so its closing animation can play. It then records the new step and
 * shows the next sub-renderer with a callback that leads back into this class. The avatar, the
 * surprise being built and the chosen template are kept as fields and passed to the cover and
 * finally to the story player. ReturnToPreviousStep uses the recorded step to pick the reverse
 * transition.
 */
using FluxUnity;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersStoryCreationRenderer : MonoBehaviour
    {
        public StoryMakersSurpriseSelectionRenderer SurpriseSelectionRenderer;
        public StoryMakersSurpriseNameSelectionRenderer SurpriseNameSelectionRenderer;
        public StoryMakersStorySelectionRenderer StorySelectionRenderer;
        public StoryMakersStoryCreationCoverRenderer StoryCoverRenderer;

        public string BoolAnimatorParamString = "Story_Creation";
        public Animator Animator;
        public float TransitionWaitTime = 1f;

        public Button BackButton;

        /// <summary>
        /// Updated only after each transition wait, so during a wait it still names the step being
        /// left.
        /// </summary>
        private StoryCreationStep _currentCreationStep;
        private StoryMakersAvatar _avatar;
        /// <summary>
        /// One instance per renderer, filled in place by SelectSurprise and SelectSurpriseName.
        /// Show does not replace it, so each run overwrites its fields as the steps complete.
        /// </summary>
        private StoryMakersSurprise _currentSurprise = new StoryMakersSurprise();
        private StoryMakersCatalogStoryTemplate _currentlySelectedStory;

        public void HideNow()
        {
            HideNowAllSubRenderers();
            gameObject.SetActive(false);
        }

        public void Hide()
        {
            Animator.SetBool(BoolAnimatorParamString, false);
            HideAllSubRenderers();
        }

        public void Show(StoryMakersAvatar CurrentAvatar)
        {
            // There is no back button on the first step; it reappears once the name step is
            // reached.
            BackButton.gameObject.SetActive(false);

            _currentCreationStep = StoryCreationStep.SurpriseSelection;
            _avatar = CurrentAvatar;

            gameObject.SetActive(true);
            // Every sub-renderer is deactivated at once before the first one is shown, so none
            // left open by an earlier run stays visible.
            HideNowAllSubRenderers();
            Animator.SetBool(BoolAnimatorParamString, true);
            SurpriseSelectionRenderer.Show(SelectSurprise);
        }

        public void SelectSurprise(string surpriseImageURL)
        {
            _currentSurprise.ImageURL = surpriseImageURL;
            StartCoroutine(GoToSurpriseNameSelection());
        }

        private IEnumerator GoToSurpriseNameSelection()
        {
            SurpriseSelectionRenderer.Hide();
            // Gives the hide animation time to play before the next panel opens.
            yield return new WaitForSeconds(TransitionWaitTime);
            BackButton.gameObject.SetActive(true);
            _currentCreationStep = StoryCreationStep.SurpriseNameSelection;
            SurpriseNameSelectionRenderer.Show(_currentSurprise.ImageURL, SelectSurpriseName);
        }

        public void SelectSurpriseName(string surpriseName)
        {
            _currentSurprise.Name = surpriseName;
            StartCoroutine(GoToStorySelection());
        }

        public void SelectStory(StoryMakersCatalogStoryTemplate storyTemplate)
        {
            _currentlySelectedStory = storyTemplate;
            StartCoroutine(GoToStoryCoverRenderer());
        }

        public void ReturnToPreviousStep()
        {
            // Each case reverses one forward transition. On the first step there is nothing to go
            // back to, and an unknown step value throws.
            switch (_currentCreationStep)
            {
                case StoryCreationStep.SurpriseNameSelection:
                    // Going back to the first step hides the back button again, matching Show.
                    BackButton.gameObject.SetActive(false);
                    ReturnToSurpriseSelection();
                    break;
                case StoryCreationStep.StorySelection:
                    ReturnToSurpriseNameSelection();
                    break;
                case StoryCreationStep.Cover:
                    ReturnToStorySelection();
                    break;
                case StoryCreationStep.SurpriseSelection:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ReturnToSurpriseSelection()
        {
            StartCoroutine(ReturnToSurpriseSelectionRoutine());
        }

        private void ReturnToSurpriseNameSelection()
        {
            StartCoroutine(ReturnToSurpriseNameSelectionRoutine());
        }

        private void ReturnToStorySelection()
        {
            StartCoroutine(ReturnToStorySelectionRoutine());
        }

        private IEnumerator GoToStorySelection()
        {
            SurpriseNameSelectionRenderer.Hide();
            yield return new WaitForSeconds(TransitionWaitTime);
            _currentCreationStep = StoryCreationStep.StorySelection;
            StorySelectionRenderer.Show(SelectStory);
        }

        private IEnumerator GoToStoryCoverRenderer()
        {
            StorySelectionRenderer.Hide();
            yield return new WaitForSeconds(TransitionWaitTime);
            _currentCreationStep = StoryCreationStep.Cover;
            // The cover gets the template name for its title and EnterStory as its continue
            // action.
            StoryCoverRenderer.Show(_currentlySelectedStory.Name, _avatar, _currentSurprise, EnterStory);
        }

        private IEnumerator ReturnToSurpriseSelectionRoutine()
        {
            SurpriseNameSelectionRenderer.Hide();
            yield return new WaitForSeconds(TransitionWaitTime);
            _currentCreationStep = StoryCreationStep.SurpriseSelection;
            SurpriseSelectionRenderer.Show(SelectSurprise);
        }

        private IEnumerator ReturnToSurpriseNameSelectionRoutine()
        {
            StorySelectionRenderer.Hide();
            yield return new WaitForSeconds(TransitionWaitTime);
            _currentCreationStep = StoryCreationStep.SurpriseNameSelection;
            SurpriseNameSelectionRenderer.Show(_currentSurprise.ImageURL, SelectSurpriseName);
        }

        private IEnumerator ReturnToStorySelectionRoutine()
        {
            StoryCoverRenderer.Hide();
            yield return new WaitForSeconds(TransitionWaitTime);
            _currentCreationStep = StoryCreationStep.StorySelection;
            StorySelectionRenderer.Show(SelectStory);
        }

        private void EnterStory()
        {
            // An analytics event labelled with the template name is dispatched before the story
            // player opens with the avatar, the assembled surprise and the template URL.
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction()
            {
                Event = new AnalyticsTrackEvent()
                {
                    Category = "StoryMakers",
                    Action = "Selected Template",
                    Label = _currentlySelectedStory.Name
                }
            });

            ContentManager.OpenStoryPlayer(new CreateStory
            {
                Avatar = _avatar,
                Surprise = _currentSurprise,
                StoryURL = _currentlySelectedStory.URL
            });
        }

        /// <summary>
        /// Immediate hide by deactivation, used when the whole flow opens or closes without
        /// animation.
        /// </summary>
        private void HideNowAllSubRenderers()
        {
            SurpriseSelectionRenderer.HideNow();
            SurpriseNameSelectionRenderer.HideNow();
            StorySelectionRenderer.HideNow();
            StoryCoverRenderer.HideNow();
        }

        /// <summary>
        /// Animated hide: each sub-renderer's Hide is called so the panels can animate out.
        /// </summary>
        private void HideAllSubRenderers()
        {
            SurpriseSelectionRenderer.Hide();
            SurpriseNameSelectionRenderer.Hide();
            StorySelectionRenderer.Hide();
            StoryCoverRenderer.Hide();
        }

        /// <summary>
        /// The order follows the forward flow, and ReturnToPreviousStep moves one step back along
        /// it.
        /// </summary>
        private enum StoryCreationStep
        {
            SurpriseSelection,
            SurpriseNameSelection,
            StorySelection,
            Cover
        }
    }
}
