/*
 * Action whose fields the library store copies into a new created story before saving to disk.
 */
using FluxUnity;
using PeldaNor;

using StoryPlayer.CreateYourOwnStory;

public class SaveCreatedStory : IFluxAction
{
	public StoryMakersAvatar Avatar;
	public StoryMakersSurprise Surprise;
	public StoryChoicesResults ChoicesMade;
	public string StoryURL;
	public string StoryName;
}
