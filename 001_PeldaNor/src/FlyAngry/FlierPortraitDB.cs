/*
 * Defines the portrait database asset, a singleton ScriptableObject. Its FList maps each FlierType
 * to its four sprites: portrait, locked portrait, full body and locked body. The portrait controls
 * read it through the singleton instance, and GameSlotControl reads it through an inspector
 * reference.
 */
using UnityEngine;
using System;
using FluxUnity;

namespace FlyAngry
{
    [CreateAssetMenu(fileName = "FlierPortraitDB", menuName = "FlyAngry/Flier Portrait List", order = 1)]
    public class FlierPortraitDB : SingletonScriptableObject<FlierPortraitDB>
    {
        public FlierPortraitDictionary FList = new FlierPortraitDictionary();
    }

    /// <summary>
    /// Gives the generic SDictionary a concrete serializable type so FList can be stored on the
    /// asset.
    /// </summary>
    [Serializable]
    public class FlierPortraitDictionary : SDictionary<FlierType, FlierPortraitData>
    {

    }

    [Serializable]
    public class FlierPortraitData
    {
        public Sprite Portrait;
        public Sprite LockedPortrait;
        public Sprite FullBody;
        public Sprite LockedBody;
    }
}
