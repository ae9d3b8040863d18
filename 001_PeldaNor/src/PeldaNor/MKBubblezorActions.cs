/*
 * Only the star-tank anchor action carries data; the other four are bare markers whose type alone
 * is the message.
 */
using FluxUnity;

namespace PeldaNor
{
    // Actions of the Bubblezor game, handled by BubblezorStore.

    public class MK_BUBBLE_STARTANK_ANCHORS : IFluxAction
    {
        public StarTankInfo StarTankInfo;
    }

    public class MK_BUBBLE_STAR_REPLENISH : IFluxAction { }
    public class MK_BUBBLE_VIEWPORT_MOVED : IFluxAction { }
    public class MK_BUBBLE_ONBOARDING_START : IFluxAction { }
    public class MK_BUBBLE_ONBOARDING_END : IFluxAction { }
}
