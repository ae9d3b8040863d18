/*
 * Plain data holders: one bundles the surprise, its progress record, family colour and mini-game
 * type passed when opening a surprise mini-game; the other carries a game type.
 */
using UnityEngine;

namespace PeldaNor
{
    public class PlaySurpriseryGameParameters
    {
        public SurpriseItem SurpriseItem { get; set; }
        public SurpriseProgress SurpriseProgress { get; set; }
        public Color FamilyColor { get; set; }
        public SurpriseryMiniGameType MiniGameType { get; set; }
    }

    public class SurpriseryGameFinished
    {
        public SurpriseryMiniGameType GameType { get; set; }
    }
}
