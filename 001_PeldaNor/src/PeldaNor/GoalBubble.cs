using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The surprise held deep in the board. It never matches; freeing it (a pop beside it, or its
    /// hold on the grid lost) completes the game.
    /// </summary>
    public class GoalBubble : BaseBubblezorItem
    {
        public SpriteRenderer SurpriseRenderer;

        public override BubbleItemType Type
        {
            get { return BubbleItemType.GOAL; }
        }

        protected override string TriggerName
        {
            get { return "Bubble_goal"; }
        }

        public string ImageURL { get; private set; }

        public void Init(Hex parent, string imageURL, Vector2 pos)
        {
            Initialize();
            m_IgnoreDisable = true;
            ImageURL = imageURL;
            if (SurpriseRenderer != null && !string.IsNullOrEmpty(imageURL))
                ImageHelper.LoadSprite(SurpriseRenderer, imageURL, null);
            BindItemToHex(parent, pos);
            SetState(BubbleState.FIXED);
        }

        public override void OnAdd(IBubblezorItem item)
        {
        }

        public override void DoSpecial()
        {
            PlayAudio(OnSpecialAudio);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_BUBBLE_GOALCOMPLETE { GameType = SurpriseryMiniGameType.Bubblezor });
        }
    }
}
