/*
 * Loads a story's JSON through the cache manager and hands it to StoryPlayerContentRenderer, then
 * follows the navigation store until the reader finishes. Start takes the StoryPlayerParams
 * payload from ContentManager; with a non-empty URL it loads the JSON, and on success sets the
 * start page, base URL, saved progress and title before rendering. When the story reaches its
 * finish state, progress is saved by story ID and the external content is closed. Pages that start
 * loading are recorded, and on destroy the share of distinct pages seen is reported as a
 * milestone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using PeldaNor.Cache;
using MKExternal;
using StoryPlayer;
using UnityEngine;
using Locale = PeldaNor.Locale;
using ResourceType = MKExternal.ResourceType;

namespace PeldaNor
{
    public class StoryPlayerPeldaNorContentRenderer : MonoBehaviour
    {
        public StoryPlayerContentRenderer StoryPlayerContentRenderer;

        /// <summary>
        /// Null when the payload was not StoryPlayerParams; each use below checks for that before
        /// reading it.
        /// </summary>
        private StoryPlayerParams _Params;
        private int _totalNumberOfpages;

        /// <summary>
        /// Guards UserFinishedStory so ContentManager.CloseExternalContent runs at most once per
        /// Start.
        /// </summary>
        bool m_WasBackButtonPressed;

        /// <summary>
        /// Other payload types load nothing here; a derived class can override this to handle them.
        /// </summary>
        protected virtual void Start()
        {
            object payload = UnitySingleton<ContentManager>.Instance.GetPayload(ContentType.StoryPlayer);
            if (payload is StoryPlayerParams)
            {
                _Params = payload as StoryPlayerParams;
                if (!string.IsNullOrEmpty(_Params.StoryURL))
                {
                    LoadStoryJSON(_Params.StoryURL);
                }
            }
            m_WasBackButtonPressed = false;
        }

        protected void LoadStoryJSON(string storyURL)
        {
            UnitySingleton<CacheManager>.Instance.LoadResource(storyURL, ResourceType.Text, delegate(ulong id, object res)
            {
                string json = res as string;
                StoryPlayer.Story parsedStory = JsonUtility.FromJson<StoryPlayer.Story>(json);
                
                // The base URL is the story URL minus its last segment; it is passed to the
                // content renderer as StoryBaseURL.
                string storyBaseURL = GetParentUriString(new Uri(storyURL));
                _totalNumberOfpages = parsedStory.NumberOfPages;
                // Without params the story opens at page 0, otherwise at SceneIndex.
                int storyInitialPageIndex = 0;
                if (_Params != null)
                {
                    storyInitialPageIndex = _Params.SceneIndex;
                }
                StoryPlayerContentRenderer.StoryInitialPageIndex = storyInitialPageIndex;
                StoryPlayerContentRenderer.StoryBaseURL = storyBaseURL;

                StoryPlayerDatabase db = StoryPlayerDatabase.Instance;
                StoryProgress progress = StoryProgress.Empty;
                if (_Params != null)
                {
                    progress = db.LoadStoryProgress(_Params.StoryID);
                    // Saved progress may lack a milestone list, so an empty one is supplied before
                    // rendering.
                    if (progress.MilestonesReached == null)
                    {
                        progress.MilestonesReached = new List<StoryMilestone>();
                    }

                    // The title from the params replaces whatever name the JSON carried.
                    parsedStory.Name = _Params.EnglishTitle;
                    Debug.Log("StoryPlayer - Set name to Story: " + parsedStory.Name);
                }

                StoryPlayerContentRenderer.Render(parsedStory, BuidStoryPlaySettings(parsedStory), progress);
                // Both watchers start only after rendering, since they poll the navigation store's
                // state.
                StartCoroutine(HideTransitionRendererWhenStoryIsReady());
                StartCoroutine(WaitForExit());
            },delegate(ulong id)
            {
                // On load failure the error is recorded, then the user goes to the hub for a story
                // opened with params, or back to the story maker when there were none.
                FailedToOpenStoryPlayerContentBecauseJSONDoesntLoad(storyURL);
                if (_Params != null)
                {
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());
                }
                else
                {
                    ContentManager.OpenStoryMaker();
                }
            },null,true);
        }

        private void FailedToOpenStoryPlayerContentBecauseJSONDoesntLoad(string storyURL)
        {
            CrashlyticsThreadSafe.RecordCustomException("Failed to load story player content", "Failed to load json from url " + storyURL, new System.Diagnostics.StackTrace());
        }

        protected virtual StoryPlaySettings BuidStoryPlaySettings(StoryPlayer.Story story)
        {
            // The story language comes from the current user's locale; the three handler callbacks
            // feed page tracking, error reporting and the AR button.
            StoryLanguage language = this.GetStoryLanguageFromLocale(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale);
            StoryPlayerEventHandler eventHandler = new StoryPlayerEventHandler();
            eventHandler.OnPageStartedLoading = new Action<int>(this.OnPageStartedLoading);
            eventHandler.OnResourceFailedToLoad = new Action<string, string>(this.OnStoryPlayerResourceFailedToLoad);
            eventHandler.OnOpenAr = new Action(this.OnStoryPlayerOpenArButtonClicked);
            
            return new StoryPlaySettings {
                Language = language,
                EventHandler = eventHandler,
            };
        }

        private void OnStoryPlayerResourceFailedToLoad(string url, string failureReason)
        {
            CrashlyticsThreadSafe.RecordCustomException("Failed to load resource with url " + url, failureReason, new System.Diagnostics.StackTrace());
        }
        
        private void OnStoryPlayerOpenArButtonClicked()
        {
            PeldaNorPermissions.RunIfPermitted(this.DispatchSaveSceneAndOpenARAction, DevicePermission.Camera, "NO_CAMERA_AUTHORIZED");
        }

        private void DispatchSaveSceneAndOpenARAction()
        {
            Debug.LogWarning("This service was removed");
        }

        StoryLanguage GetStoryLanguageFromLocale(Locale locale)
        {
            // Lowercased language codes choose the language; 'en' and any unlisted code fall to
            // English, and the default label's position in the switch does not matter.
            switch (locale.LanguageCode.ToLower())
            {
                case "pt":
                    return StoryLanguage.Portugues;
                case "en":
                default:
                    return StoryLanguage.English;
                case "es":
                    return StoryLanguage.Spanish;
                case "ar":
                    return StoryLanguage.Arabic;
                case "zh":
                    return StoryLanguage.ChineseMandarin;
                case "fr":
                    return StoryLanguage.French;
                case "de":
                    return StoryLanguage.Deutsch;
                case "he":
                    return StoryLanguage.Hebrew;
                case "id":
                    return StoryLanguage.Indonesian;
                case "it":
                    return StoryLanguage.Italian;
                case "ko":
                    return StoryLanguage.Korean;
                case "pl":
                    return StoryLanguage.Polish;
                case "ru":
                    return StoryLanguage.Russian;
                case "tr":
                    return StoryLanguage.Turkish;
                case "ro":
                    return StoryLanguage.Romanian;
                case "uk":
                    return StoryLanguage.Ukrainian;
                case "sk":
                    return StoryLanguage.Slovakian;
                case "cs":
                    return StoryLanguage.Czech;
            }
        }

        private static string GetParentUriString(Uri uri)
        {
            // Cuts the last segment and its preceding slash: for a URI ending in
            // /books/story.json, 'story.json' has 10 characters, so 11 are removed, leaving the
            // text up to /books with no trailing slash.
            return uri.AbsoluteUri.Remove(uri.AbsoluteUri.Length - (uri.Segments[uri.Segments.Length - 1].Length + 1));
        }

        IEnumerator HideTransitionRendererWhenStoryIsReady()
        {
            // Polls once per frame until the navigation store reports Reading.
            while (FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.CurrentState != StoryNavigationStore.State.Reading)
            {
                yield return null;
            }
        }

        IEnumerator WaitForExit()
        {
            StoryNavigationStore navigationStore = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance;
            // Polls once per frame until the Finish state, then saves progress under the story ID
            // when params exist and ends the session.
            while (navigationStore.CurrentState != StoryNavigationStore.State.Finish)
            {
                yield return null;
            }

            if (_Params != null)
            {
                StoryPlayerDatabase.Instance.SaveStoryProgress(_Params.StoryID, navigationStore.CurrentProgress);
            }
            UserFinishedStory();
        }

        protected virtual void UserFinishedStory()
        {
            if (!m_WasBackButtonPressed)
            {
                m_WasBackButtonPressed = true;
                ContentManager.CloseExternalContent();
            }
        }

        void OnPageStartedLoading(int index)
        {
            CrashlyticsThreadSafe.Log("StoryPlayer : Page started loading "+index);
            // Each page index is counted once, so revisiting a page does not raise the reported
            // progress.
            if (!_pagesSeen.Contains(index))
            {
                _pagesSeen.Add(index);
            }
        }

        void NotifyStoryProgress(float storyProgress)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_CHILD_REACHED_CATALOG_ITEM_COMPLETION_MILESTONE
            {
                Payload = new ChildReachedCatalogItemCompletionMilestonePayload
                {
                    ItemId = _Params.StoryID,
                    Progress = storyProgress
                }
            });
        }
        
        void OnDestroy()
        {
            // Progress is distinct pages seen over the story's page count: 3 of 12 pages gives
            // 0.25. It is reported only for stories opened with params.
            float progressPercentage = (float) _pagesSeen.Count / (float) _totalNumberOfpages;
            if (_Params != null)
            {
                NotifyStoryProgress(progressPercentage);
            }
        }

        private List<int> _pagesSeen = new List<int>();
    }
}
