/*
 * Coordinates the story maker screen across three child renderers: avatar selection, the story
 * shelf and story creation. Awake reads the saved avatar from the library store and hides all
 * three at once; Start opens avatar selection when no avatar exists, otherwise the shelf. Each
 * switch is a coroutine that starts the outgoing screen's hide, waits TransitionWaitTime seconds,
 * then shows the next screen with the current avatar, so the next screen appears only after the
 * wait.
 */
using System;
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersScene : MonoBehaviour
    {
        public Animator BackgroundAnimator;
        
        
        #region CHILD RENDERERS

        public StoryMakersShelfRenderer ShelfRenderer;
        public StoryMakersAvatarSelectionRenderer AvatarRenderer;
        public StoryMakersStoryCreationRenderer StoryCreationRenderer;

        #endregion

        public StoryMakersAvatarDatabase AvatarDatabase;

        public Button CloseSceneButton;
        
        /// <summary>
        /// Seconds each transition waits between hiding one screen and showing the next; the
        /// inspector limits it to 0 to 3.
        /// </summary>
        [Range(0f,3f)]
        public float TransitionWaitTime = 1f;

        private StoryMakersAvatar CurrentAvatar;
        void Awake()
        {
            LoadAvatarFromStore();
            // The background starts in its non-avatar state and every screen is deactivated at
            // once, leaving Start to decide which becomes visible.
            BackgroundAnimator.SetBool(BackgroundAnimatorAvatarSelectionBoolString, false);
            ShelfRenderer.HideNow();
            AvatarRenderer.HideNow();
            StoryCreationRenderer.HideNow();
        }

        void Start()
        {
            CloseSceneButton.gameObject.SetActive(true);
            if (!IsUserAvatarDefined())
            {
                StartCoroutine(ShowAvatarCreationScreen());
            }
            else
            {
                ShelfRenderer.Show(CurrentAvatar);
            }
        }
        
        IEnumerator GoFromAvatarSelectionToShelf()
        {
            AvatarRenderer.Hide();
            BackgroundAnimator.SetBool(BackgroundAnimatorAvatarSelectionBoolString, false);
            yield return new WaitForSeconds(TransitionWaitTime);
            CloseSceneButton.gameObject.SetActive(true);
            ShelfRenderer.Show(CurrentAvatar);
        }

        public IEnumerator GoFromShelfToAvatarSelection()
        {
            ShelfRenderer.Hide();
            BackgroundAnimator.SetBool(BackgroundAnimatorAvatarSelectionBoolString, true);
            yield return new WaitForSeconds(TransitionWaitTime);
            // The close-scene button is hidden while avatar selection or story creation is on
            // screen and shown again on return to the shelf.
            CloseSceneButton.gameObject.SetActive(false);
            AvatarRenderer.Show(CurrentAvatar, SelectAvatar);
        }

        private static string BackgroundAnimatorAvatarSelectionBoolString = "Avatar_Selection";

        void LoadAvatarFromStore()
        {
            CurrentAvatar = FluxBaseMonoBehaviourStore<StoryMakersLibraryStore>.Instance.CurrentAvatar;
        }
        
        bool IsUserAvatarDefined()
        {
            return CurrentAvatar != null;
        }

        IEnumerator ShowAvatarCreationScreen()
        {
            BackgroundAnimator.SetBool(BackgroundAnimatorAvatarSelectionBoolString, true);
            yield return new WaitForSeconds(TransitionWaitTime);
            AvatarRenderer.Show(SelectAvatar);
        }

        void SelectAvatar(int avatarDatabaseIndex, string avatarName)
        {
            // The first avatar is created here; later edits change the existing object in place.
            if (CurrentAvatar == null)
            {
                CurrentAvatar = new StoryMakersAvatar();
            }

            CurrentAvatar.ImageDatabaseIndex = avatarDatabaseIndex;
            // The avatar's sprite is not serialized, so it is looked up from the database by the
            // chosen index each time.
            CurrentAvatar.Sprite = AvatarDatabase.Images[avatarDatabaseIndex].Sprite;
            CurrentAvatar.Name = avatarName;

            // UpdateAvatar carries the new avatar through the dispatcher before the transition
            // back to the shelf starts.
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new UpdateAvatar
            {
                Avatar = CurrentAvatar,
            });

            StartCoroutine(GoFromAvatarSelectionToShelf());
        }

        public void ProcessClickCreateStory()
        {
            StartCoroutine(GoFromShelfToCreateStory());
        }
        
        public void ProcessClickExitStoryCreation()
        {
            StartCoroutine(GoFromStoryCreationToShelf());
        }

        IEnumerator GoFromShelfToCreateStory()
        {
            ShelfRenderer.Hide();
            yield return new WaitForSeconds(TransitionWaitTime);
            CloseSceneButton.gameObject.SetActive(false);
            StoryCreationRenderer.Show(CurrentAvatar);
        }

        IEnumerator GoFromStoryCreationToShelf()
        {
            StoryCreationRenderer.Hide();
            yield return new WaitForSeconds(TransitionWaitTime);
            // After the wait the creation screen's GameObject is also switched off.
            StoryCreationRenderer.gameObject.SetActive(false);
            CloseSceneButton.gameObject.SetActive(true);
            ShelfRenderer.Show(CurrentAvatar);
        }
    }
}
