using FluxUnity;

namespace StoryPlayer.OnBoarding
{
	/// <summary>
	/// The first move of each game, which ends its hint.
	/// </summary>
	public class ONBOARDING_JIGSAW_PIECE : IFluxAction { }

	public class ONBOARDING_SLIDE_PIECE : IFluxAction { }

	public class ONBOARDING_BRUSH_SELECTED : IFluxAction { }

	public class ONBOARDING_BRUSH_STROKE : IFluxAction { }

	public class ONBOARDING_ARKANOID_START : IFluxAction { }

	public class ONBOARDING_BUCKET_START : IFluxAction { }

	public class ONBOARDING_MEMORY_SEL_FIRST : IFluxAction { }

	public class ONBOARDING_MEMORY_SEL_SECOND : IFluxAction { }

	public class ONBOARDING_WHAC_WHACKED : IFluxAction { }
}
