/*
 * A scoring bubble that shows a randomly picked surprise sprite each time it is initialized.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class WakaBubble : BaseWakaBubble
    {
        public Image                SurpriseImage;
        public List<Sprite>         SpriteList;

        public override bool IncreasesScore()
        {
            return true;
        }

        public override void Initialize(Recycler recycler, Vector2 pos, float heightLimit)
        {
            base.Initialize(recycler, pos, heightLimit);
            // The integer Random.Range excludes the upper bound, so the index runs from 0 to
            // Count-1. SpriteList must not be empty.
            var surpriseIndex = Random.Range(0 ,SpriteList.Count);
            SurpriseImage.overrideSprite = SpriteList[surpriseIndex];
            // The bubble is activated only after its sprite is set.
            gameObject.SetActive(true);
        }

        protected override void DoSpecial()
        {
            
        }
    }
}
