/*
 * Asset, created from the GarneLia asset menu, that maps integer keys to LevelParameters through a
 * concrete serializable subclass of SDictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    [Serializable]
    public class CampaignLevelsDictionary : SDictionary<int, LevelParameters>
    {
    }
    
    [CreateAssetMenu(fileName = "Campaign Level List", menuName = "GarneLia/Campaign Level List", order = 1)]
    public class CampaignLevelList : ScriptableObject
    {
        public CampaignLevelsDictionary LevelDictionary = new CampaignLevelsDictionary();
    }
}
