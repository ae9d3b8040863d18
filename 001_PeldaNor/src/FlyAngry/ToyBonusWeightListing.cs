/*
 * Singleton asset that maps each toy bonus type to its weight, image, icon and text ID, serialized
 * so the table is set up as an asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    [CreateAssetMenu(fileName = "BonusList", menuName = "FlyAngry/Bonus List", order = 1)]
    public class BonusListing : SingletonScriptableObject<BonusListing>
    {
        public ToyBonusWeightDictionary ToyInfoList = new ToyBonusWeightDictionary();
    }

    [System.Serializable]
    public class ToyBonusWeightDictionary : SDictionary<ToyBonusType, ToyBonusInfo>
    {

    }

    [System.Serializable]
    public class ToyBonusInfo
    {
        public int Weight;
        public Texture Image;
        public Sprite Icon;
        public ABTranslationCode TextID;
    }
}
