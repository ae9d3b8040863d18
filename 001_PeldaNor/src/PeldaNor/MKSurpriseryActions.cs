/*
 * Five actions only name a step; each of the rest carries what its step needs, such as a family,
 * an item with its progress, an unlock list, a QR action or a game type.
 */
using FluxUnity;

namespace PeldaNor
{
    // Actions of the surprise collection and machine, handled by SurpriseryStore.

    public class MK_SUP_SETUP : IFluxAction { }
    public class MK_SUP_MACHINE_SETUP : IFluxAction { }
    public class MK_SUP_OPEN_COLLECTION : IFluxAction { }
    public class MK_SUP_OPEN_QRREADER : IFluxAction { }
    public class MK_SUP_CLOSE_ITEM : IFluxAction { }

    public class MK_SUP_SELECT_FAMILY : IFluxAction
    {
        public SurpriseFamily SurpriseFamily;
    }

    /// <summary>
    /// Pairs the selected item with its progress, so a handler gets both in one action.
    /// </summary>
    public class MK_SUP_VIEW_ITEM : IFluxAction
    {
        public SupSelectedItem SupSelectedItem;
        public SurpriseProgress SurpriseProgress;
    }

    /// <summary>
    /// Carries the item being unlocked together with the list of unlocked surprises.
    /// </summary>
    public class MK_SUP_UNLOCK_ITEM : IFluxAction
    {
        public SurpriseItem SurpriseItem;
        public UnlockedSurpriseList UnlockedSurpriseList;
    }

    public class MK_SUP_PROCESS_QR : IFluxAction
    {
        public UnlockQRCodeAction UnlockQRCodeAction;
    }

    public class MK_SUP_MINIGAME_ENDED : IFluxAction
    {
        public SurpriseryMiniGameType GameType;
    }

    /// <summary>
    /// GoalBubble.DoSpecial dispatches this with GameType set to Bubblezor once the goal is freed.
    /// </summary>
    public class MK_BUBBLE_GOALCOMPLETE : IFluxAction
    {
        public SurpriseryMiniGameType GameType;
    }
}
