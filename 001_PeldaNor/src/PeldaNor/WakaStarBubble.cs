/*
 * A scoring bubble with no special effect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class WakaStarBubble : BaseWakaBubble
    {
        public override bool IncreasesScore()
        {
            return true;
        }

        protected override void DoSpecial()
        {
            
        }
    }
}
