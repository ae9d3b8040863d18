/*
 * An editor-creatable asset that holds the list of onboarding sprites for a given level number.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace PeldaNor
{
    [CreateAssetMenu(fileName = "BzorOnboarding", menuName = "BubbleOnBoardingLevel", order = 2)]
    public class BubbleOnboardingLevel : ScriptableObject
    {
        public int Level;
        public List<Sprite> OnBoardingSpriteList;
    }
}
