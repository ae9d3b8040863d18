/*
 * Fills one map block with up to three level pins and their unlock props, for list keys
 * `startIndex` to `startIndex`+2. Pins are created once, one per level root, and reused. Props are
 * destroyed and rebuilt on every `Reset`. A pin's star value comes from saved data: -1 when
 * locked, the saved stars when played, and 0 for an always-unlocked level with no data.
 */
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace FlyAngry
{
    public class CampaignMapBlock : MonoBehaviour
    {
        public CampaignMapLevelPin PinPrefab;
        public List<Transform> LevelRootList;

        public List<Transform> PropRootList;

        private List<CampaignMapLevelPin> _LevelPinList;
        private Dictionary<int, GameObject> _PropList;

        public void Reset(CampaignLevelList LevelList, int startIndex)
	    {
	        // Slots 0 to 2 are pre-filled with null so the dictionary indexer below always finds
	        // its key.
	        if (_PropList == null)
	        {
		        _PropList = new Dictionary<int, GameObject>();

		        for (int i = 0; i < 3; i++)
		        {
			        _PropList.Add(i, null);
		        }
            }

	        if (_LevelPinList == null)
	        {
		        _LevelPinList = new List<CampaignMapLevelPin>();
		        // Pins 0 to 2 are addressed below, so at least three level roots (and three prop
		        // roots) are needed.
		        for (int i = 0; i < LevelRootList.Count; i++)
		        {
			        var pin = Instantiate(PinPrefab);
			        pin.transform.SetParent(LevelRootList[i],false);
			        pin.transform.localScale = new Vector3(1.7f,1.7f,1.7f);
			        _LevelPinList.Add(pin);
		        }
            }

	        for (int i = 0; i < 3; i++)
	        {
                // For example, `startIndex` 4 covers keys 4, 5 and 6.
                var testIndex = i + startIndex;

                LevelParameters param = null;
                if (LevelList.LevelDictionary.ContainsKey(testIndex))
                {
                    param = LevelList.LevelDictionary[testIndex];

                    var stars = -1;
                    var levelData = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.PersistentData.GetCampaignLevelData(param.LevelID);
                    
                    if (levelData != null || param.AlwaysUnlocked)
                    {
                        stars = levelData != null ? levelData.Stars : 0;
                    }

                    _LevelPinList[i].Initialize(param, stars);

                    _LevelPinList[i].gameObject.SetActive(true);

		            // A non-zero `UnlockedType` indexes `PrefabListing.MapItemList`; any earlier
		            // prop in the slot is destroyed first.
		            if (param.UnlockedType != 0)
		            {
                        if (_PropList[i] != null)
			            {
                            Destroy(_PropList[i]);
			            }
						_PropList[i] = null;

                        var prefab = PrefabListing.Instance.MapItemList[param.UnlockedType];
                        _PropList[i] = Instantiate(prefab);
                        _PropList[i].transform.SetParent(PropRootList[i], false);
			            // The prefab's own world position is used as the local offset under the
			            // prop root.
			            _PropList[i].transform.localPosition = prefab.transform.position;
                    }
		            else
		            {
                        if (_PropList[i] != null)
                        {
                            Destroy(_PropList[i]);
                        }
                        _PropList[i] = null;
                    }
                }
                else
                {
                    // Keys past the end of the list hide the pin and clear the prop slot.
                    _LevelPinList[i].gameObject.SetActive(false);

                    if (_PropList[i] != null)
                    {
                        Destroy(_PropList[i]);
                    }
                    _PropList[i] = null;
				}

		    }
	    }
    }
}
