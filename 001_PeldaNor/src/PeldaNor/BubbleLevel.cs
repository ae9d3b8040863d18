/*
 * An editor-creatable asset that pairs a bubble item type with a level number and a chance value.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace PeldaNor
{
    [CreateAssetMenu(fileName = "BubbleLevel", menuName = "BubbleLevel", order = 1)]
    public class BubbleLevel : ScriptableObject
    {
        public BubbleItemType Type;
        public int Level;
        public int Chance;
    }
}
