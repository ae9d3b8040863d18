/*
 * Holds the create-your-own session state: the chosen avatar and surprise, the choices made, and
 * whether the user is creating or playing.
 */
using PeldaNor.StoryPlayer;
namespace StoryPlayer.CreateYourOwnStory {

  using System;

  [Serializable]
  public class MyOwnStoryAvatar {
    public string Name;
    public StoryImageResource Image;
  }

  public class MyOwnStoryContext {
    public MyOwnStoryAvatar Avatar;
    public MyOwnStorySurprise Surprise;
    public StoryChoicesResults ChoicesMade = new StoryChoicesResults();
    public MyOwnStoryPerspective CurrentPerspective = MyOwnStoryPerspective.None;

  }

}
