/*
 * A campaign asset that maps integer keys to `LevelParameters` through a serializable dictionary
 * subclass editable in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlyAngry
{
    [CreateAssetMenu(fileName = "Campaign Level List", menuName = "FlyAngry/Campaign Level List", order = 1)]
    public class CampaignLevelList : ScriptableObject
    {
        public CampaignLevelsDictionary LevelDictionary = new CampaignLevelsDictionary();
    }

    [System.Serializable]
    public class CampaignLevelsDictionary : SDictionary<int, LevelParameters> {}
}
