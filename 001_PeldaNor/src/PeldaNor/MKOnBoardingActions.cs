using FluxUnity;

namespace PeldaNor
{
    /// <summary>
    /// The child swiped through the islands for the first time.
    /// </summary>
    public class MK_ONB_SWIPED_ISLANDS : IFluxAction { }

    /// <summary>
    /// The child swiped through an island's contents for the first time.
    /// </summary>
    public class MK_ONB_SWIPED_CONTENT : IFluxAction { }

    /// <summary>
    /// An onboarding hint has just been shown.
    /// </summary>
    public class MK_ONB_TYPE_ACTIVATED : IFluxAction
    {
        public OnBoardingType OnBoardingType;
    }

    /// <summary>
    /// A 3D model view was opened from the creator.
    /// </summary>
    public class MK_CREATOR_OPEN_MODEL : IFluxAction { }
}
