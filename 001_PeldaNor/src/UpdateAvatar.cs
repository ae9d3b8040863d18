/*
 * Action the library store uses to set and save the current avatar.
 */
using FluxUnity;
using PeldaNor;

public class UpdateAvatar : IFluxAction
{
	public StoryMakersAvatar Avatar;
}
