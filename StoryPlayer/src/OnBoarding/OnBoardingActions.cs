using FluxUnity;

namespace StoryPlayer.OnBoarding
{
	#region Actions
	/// <summary>
	/// The player's first moves in each mini-game; OnBoardingStore moves the matching tutorial on.
	/// </summary>
	public class ONBOARDING_JIGSAW_PIECE : IFluxAction
	{
	}

	public class ONBOARDING_SLIDE_PIECE : IFluxAction
	{
	}

	public class ONBOARDING_BRUSH_SELECTED : IFluxAction
	{
	}

	public class ONBOARDING_BRUSH_STROKE : IFluxAction
	{
	}

	public class ONBOARDING_ARKANOID_START : IFluxAction
	{
	}

	public class ONBOARDING_BUCKET_START : IFluxAction
	{
	}

	public class ONBOARDING_MEMORY_SEL_FIRST : IFluxAction
	{
	}

	public class ONBOARDING_MEMORY_SEL_SECOND : IFluxAction
	{
	}

	public class ONBOARDING_WHAC_WHACKED : IFluxAction
	{
	}
	#endregion
}
