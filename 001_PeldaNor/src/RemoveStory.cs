/*
 * Action the library store handles by removing Story, then saving to disk.
 */
using FluxUnity;
using PeldaNor;

public class RemoveStory : IFluxAction
{
	public StoryMakersCreatedStory Story;
}
