/*
 * Starts playing a story by preparing shared state and then handing the story to the dispatcher.
 * Render logs the runtime and story versions, sets the log level, resolves resource URLs against
 * StoryBaseURL and installs a fresh StoryPlayContext. It then dispatches a load-story event with
 * the story, the initial page index and any saved progress. The context carries the display
 * language, an optional event handler, the customisation context and one delegate object chosen by
 * story type. Cleanup clears the installed context.
 */
using System;
using FluxUnity;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
   public class StoryPlayerContentRenderer : MonoBehaviour
   {

      public int StoryInitialPageIndex = 0;

      public string StoryBaseURL = "";

      public StoryPlayer.CreateYourOwnStory.StoryPlayerDefaultDelegate DefaultDelegate;
      
      public StoryPlayer.CreateYourOwnStory.CreateYourOwnStoryDelegate CreateYourOwnStoryDelegate;

      void Awake()
      {

      }

      /// <summary>
      /// URLs must be resolved and the context set before the load event is dispatched, since page
      /// renderers read StoryPlayContext.Current.
      /// </summary>
      public void Render(Story story, StoryPlaySettings playSettings, StoryProgress progress)
      {
         Debug.Log("[StoryPlayer v" + StoryPlayerGlobals.RuntimeVersion + " -> rendering " + story.Name + " v" + story.ExportSettings.Version + "]");
         // The story's Debug export flag lowers the minimum log level to Debug; otherwise only
         // Info and above are logged.
         StoryPlayerLogger.SetLogMinimumLevel(story.ExportSettings.Debug ? LogLevel.Debug : LogLevel.Info);

         // Its result is not used, so any resolution it does is applied before the story is
         // dispatched to the loader.
         StoryResourceURLResolver.ResolveResourceURLs(StoryBaseURL, story);

         StoryPlayContext.SetCurrentContext(BuildContext(playSettings, story));

         // InitialPageIndex comes from the serialized field (0 unless set in the inspector), not
         // from the saved progress, which is passed on as given.
         FluxDispatcher<SPDispatcher>.Instance.Dispatch(new STORYPLAYER_LOAD_STORY()
            {
               StoryPayload = new LoadStoryPayload()
               {
                  Story = story,
                  InitialPageIndex = StoryInitialPageIndex,
                  SavedProgress = progress,
               }
            });
      }

      public void Cleanup()
      {
         // After this, a new Render call is needed before rendering code can read a context again.
         StoryPlayContext.SetCurrentContext(null);
      }

      private StoryPlayContext BuildContext(StoryPlaySettings playSettings, Story story)
      {
         // Each Render builds a new context rather than changing the previous one, so settings
         // from an earlier story are not carried over.
         var Context = new StoryPlayContext();
         Context.CurrentDisplayLanguage = playSettings.Language;
         // Keeps the context's own default event handler when the settings provide none.
         if (playSettings.EventHandler != null)
         {
            Context.EventHandler = playSettings.EventHandler;
         }

         Context.MyOwnStoryContext = BuildCustomizationContext(playSettings, story);
         SetContextDelegates(Context, story);
         return Context;
      }

      /// <summary>
      /// The story type alone picks which of the two inspector-assigned components serves as the
      /// delegate.
      /// </summary>
      private void SetContextDelegates(StoryPlayContext context, Story story)
      {
         // Every delegate role gets the same object, so each assigned component must implement all
         // seven interfaces.
         if (story.Type == StoryType.CreateYourOwn)
         {
            context.AnimationEffectRendererDelegate = CreateYourOwnStoryDelegate;
            context.ImageRendererDelegate = CreateYourOwnStoryDelegate;
            context.NavigationDelegate = CreateYourOwnStoryDelegate;
            context.PageLoaderDelegate = CreateYourOwnStoryDelegate;
            context.PageRendererDelegate = CreateYourOwnStoryDelegate;
            context.PageUnloaderDelegate = CreateYourOwnStoryDelegate;
            context.TextRendererDelegate = CreateYourOwnStoryDelegate;
         }
         else
         {
            context.AnimationEffectRendererDelegate = DefaultDelegate;
            context.ImageRendererDelegate = DefaultDelegate;
            context.NavigationDelegate = DefaultDelegate;
            context.PageLoaderDelegate = DefaultDelegate;
            context.PageRendererDelegate = DefaultDelegate;
            context.PageUnloaderDelegate = DefaultDelegate;
            context.TextRendererDelegate = DefaultDelegate;
         }
      }

      /// <summary>
      /// For example, a CreateYourOwn story copies perspective, avatar, surprise and choices made
      /// from the play settings; a Normal story leaves everything except the perspective at its
      /// default.
      /// </summary>
      private CreateYourOwnStory.MyOwnStoryContext BuildCustomizationContext(StoryPlaySettings playSettings, Story story)
      {
         CreateYourOwnStory.MyOwnStoryContext mosContext = new CreateYourOwnStory.MyOwnStoryContext();
         // Only Normal stories get no perspective; any other type reads MyOwnStorySettings, which
         // must then be set.
         if (story.Type == StoryType.Normal)
         {
            mosContext.CurrentPerspective = CreateYourOwnStory.MyOwnStoryPerspective.None;
         }
         else
         {
            mosContext.CurrentPerspective = playSettings.MyOwnStorySettings.Perspective;
            mosContext.Avatar = playSettings.MyOwnStorySettings.MyAvatar;
            mosContext.Surprise = playSettings.MyOwnStorySettings.MySurprise;
            mosContext.ChoicesMade = playSettings.MyOwnStorySettings.ChoicesMade;
         }
         return mosContext;

      }
   }


}
