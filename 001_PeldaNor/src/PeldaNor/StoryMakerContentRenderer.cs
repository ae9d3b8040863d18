/*
 * Plays a user-made story, either while it is being created or when a saved one is read back.
 * Start reads the transition payload to choose create or read mode. It resolves the avatar sprite
 * from the avatar database and the surprise sprite from a local database or the resource cache,
 * and only then loads the story JSON. The play settings built for the story carry the avatar, the
 * surprise, the narrative perspective and, when reading, the saved choices. On exit the mode
 * decides whether to ask for confirmation, and finishing in create mode saves the story through
 * the dispatcher.
 */
using FluxUnity;
using MKExternal;
using StoryPlayer;
using UnityEngine;
using PeldaNor.Cache;
using StoryPlayer.CreateYourOwnStory;
using PeldaNor.StoryPlayer;
using ResourceType = MKExternal.ResourceType;

namespace PeldaNor
{
    public class StoryMakerContentRenderer : StoryPlayerPeldaNorContentRenderer
    {
        /// <summary>
        /// Create is the first member, so it is the value of _StoryModeState until Start or the
        /// settings builder sets it.
        /// </summary>
        private enum StoryModeState
        {
            Create,
            Read
        }


        public StoryMakersAvatarDatabase                    AvatarDatabase;

        public global::StoryPlayer.CreateYourOwnStory.CreateYourOwnStoryDelegate CreateYourOwnStoryDelegate;

        public StoryMakersLocalSurpriseDatabase             LocalSurpriseDatabase;

        /// <summary>
        /// Kept so the later exit and finish handling can check which payload type opened the
        /// player.
        /// </summary>
        private object                                      currentTransitionPayload;

        private Sprite _currentAvatarSprite;
        private Sprite _currentSurpriseSprite;
        private string _currentStoryURL;
        private StoryModeState _StoryModeState;

        void Awake()
        {
        }

        /// <summary>
        /// Extends the base settings with the story-maker data. CreateMyOwnStorySettingsFor decides
        /// when that data is null.
        /// </summary>
        protected override StoryPlaySettings BuidStoryPlaySettings(Story story)
        {
            var settings = base.BuidStoryPlaySettings(story);
            settings.MyOwnStorySettings = CreateMyOwnStorySettingsFor(story);
            return settings;
        }

        protected override void Start()
        {
            currentTransitionPayload = ContentManager.Instance.GetPayload(ContentType.StoryPlayer);

            string surpriseURL = null;
            StoryMakersSurprise surprise = null;
            StoryMakersAvatar avatar  = null;

            // A CreateStory payload means the user is building a story now.
            if (currentTransitionPayload is CreateStory)
            {
                var createPayload = (CreateStory)currentTransitionPayload;
                avatar            = createPayload.Avatar;
                surprise          = createPayload.Surprise;
                _currentStoryURL   = createPayload.StoryURL;

                _StoryModeState                          = StoryModeState.Create;
            }
            else if (currentTransitionPayload is ReadCreatedStory)
            {
                var readPayload = (ReadCreatedStory)currentTransitionPayload;
                avatar          = readPayload.Avatar;
                surprise        = readPayload.Surprise;
                _currentStoryURL = readPayload.StoryURL;
                  
                _StoryModeState                          = StoryModeState.Read;

                // Reading a saved story is tracked as an analytics event here.
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction(){Event = new AnalyticsTrackEvent(){Category="StoryMakers", Action="Read Created Story"}});
            }
            else
            {
                // Any other payload leaves the renderer idle: no exit handler is wired and no
                // story is loaded.
                return;
            }

            CreateYourOwnStoryDelegate.OnExitStoryClicked = OnExitStoryClicked;

            // The avatar's ImageDatabaseIndex must be a valid index into AvatarDatabase.Images.
            _currentAvatarSprite = AvatarDatabase.Images[avatar.ImageDatabaseIndex].Sprite;

            surpriseURL = surprise.ImageURL;

            if (surpriseURL.StartsWith("local://"))
            {
                _currentSurpriseSprite = LocalSurpriseDatabase.LoadSurpriseImageWithImageURL(surpriseURL);
                
                    // In both branches the surprise sprite is assigned before LoadStoryJSON is
                    // called, so the story loads with both sprites already in place.
                    LoadStoryJSON(_currentStoryURL);
                
            }
            else
            {
                CacheManager.Instance.LoadResource(surpriseURL,
                                                   ResourceType.Texture,
                                                   (id,
                                                    textureObj) =>
                                                   {
                                                       var texture = (Texture2D)textureObj;
                                                       // The sprite uses the whole texture with a centred
                                                       // pivot.
                                                       _currentSurpriseSprite =
                                                           Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
                                                       LoadStoryJSON(_currentStoryURL);
                                                   },
                                                   null,
                                                   null,
                                                   false);
            }
        }

        private void OnExitStoryClicked()
        {
            // Reading an existing story loses nothing, so it exits without asking.
            if (_StoryModeState == StoryModeState.Read)
            {
                StoryAction.ExitStory.Perform(true);
            }
            else
            {
                // A creator on the last page also exits directly. On any earlier page a
                // confirmation is shown, because leaving discards the story in progress.
                if (DidUserReachEndOfStory())
                {
                    StoryAction.ExitStory.Perform(true);
                }
                else
                {
                    MessageBox.Instance.ShowMessageAsync("Exit story",
                                                         "Are you sure you want to exit? You will lose your story!",
                                                         true,
                                                         a =>
                                                         {
                                                             // The cancel event is tracked only for a creation
                                                             // payload, and then the story exits.
                                                             if (currentTransitionPayload is CreateStory)
                                                             {
                                                                 FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction(){Event = new AnalyticsTrackEvent(){Category="StoryMakers", Action="Canceled Story Creation"}});
                                                             }

                                                             StoryAction.ExitStory.Perform(true);
                                                         });
                }
            }
        }

        private MyOwnStorySettings CreateMyOwnStorySettingsFor(Story story)
        {
            // Stories whose Type is the default StoryType value get no custom settings, and null
            // is returned.
            if (story.Type != default(StoryType))
            {
                MyOwnStoryPerspective       perspective = MyOwnStoryPerspective.FirstPerson;
                // Reads the payload again instead of relying on the stored mode, and resets
                // _StoryModeState to match it.
                var                         unityObject = ContentManager.Instance.GetPayload(ContentType.StoryPlayer);
                MyOwnStoryAvatar            myAvatar    = new global::StoryPlayer.CreateYourOwnStory.MyOwnStoryAvatar();
                MyOwnStorySurprise          mySurprise  = new global::StoryPlayer.CreateYourOwnStory.MyOwnStorySurprise();
                global::StoryPlayer.CreateYourOwnStory.StoryChoicesResults   choices     = null; 

                // Creation is told in first person with no prior choices.
                if (unityObject is CreateStory)
                  {
                      var createStory = (CreateStory)unityObject;
                      myAvatar.Image = CreateImageResourceFromSprite(_currentAvatarSprite);
                      myAvatar.Name = createStory.Avatar.Name;
                      mySurprise.Image = CreateImageResourceFromSprite(_currentSurpriseSprite);
                      mySurprise.Name = createStory.Surprise.Name;
                      perspective    = MyOwnStoryPerspective.FirstPerson;
                      _StoryModeState = StoryModeState.Create;
                  }
                else if (unityObject is ReadCreatedStory)
                  {
                      var readStory = (ReadCreatedStory)unityObject;
                      myAvatar.Image  = CreateImageResourceFromSprite(_currentAvatarSprite);
                      myAvatar.Name = readStory.Avatar.Name;
                      mySurprise.Image = CreateImageResourceFromSprite(_currentSurpriseSprite);
                      mySurprise.Name = readStory.Surprise.Name;
                      choices        = readStory.ChoicesMade;
                      perspective    = MyOwnStoryPerspective.SecondPerson;
                      _StoryModeState = StoryModeState.Read;
                  }
                  
                  // For any other payload type the avatar and surprise stay empty and the
                  // perspective stays first person.
                  return new MyOwnStorySettings
                         {
                             MyAvatar = myAvatar
                           , MySurprise = mySurprise
                           , Perspective = perspective
                           , ChoicesMade = choices
                         };
            }
            return null;
        }

        /// <summary>
        /// Wraps a single sprite as a one-frame image resource.
        /// </summary>
        private StoryImageResource CreateImageResourceFromSprite(Sprite sprite)
        {
            var resource = new StoryImageResource();
            resource.Sprites = new Sprite[] {sprite};
            return resource;
        }

        private bool DidUserReachEndOfStory()
        {
            // Page indices are zero-based, so with 10 pages the end is index 9.
            return StoryNavigationStore.Instance.CurrentPageIndex == StoryNavigationStore.Instance.CurrentStory.NumberOfPages - 1;
        }

        protected override void UserFinishedStory()
        {
            // The finished story is saved and tracked only in create mode and only once the last
            // page is reached; in every case the player closes back to the story maker.
            if (_StoryModeState == StoryModeState.Create)
            {
                if (DidUserReachEndOfStory())
                {
                    // Create mode is set only when the payload is a CreateStory, so this cast
                    // matches it.
                    var payload = (CreateStory)currentTransitionPayload;

                    var story = StoryNavigationStore.Instance.CurrentStory;

                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new TrackAnalyticsEventAction(){Event = new AnalyticsTrackEvent(){Category="StoryMakers", Action="Finished Story Creation"}});

                    // The saved record pairs the payload's avatar and surprise with the choices
                    // gathered while playing, the story URL and the story's name.
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new SaveCreatedStory
                                                                   {
                                                                       Avatar     = payload.Avatar
                                                                     , Surprise   = payload.Surprise 
                                                                     , ChoicesMade = StoryCustomizationStore.Instance.ChoicesResults
                                                                     , StoryURL = _currentStoryURL
                                                                     , StoryName = story.Name
                                                                   });
                }
            }

            base.UserFinishedStory();
        }
    }
}
