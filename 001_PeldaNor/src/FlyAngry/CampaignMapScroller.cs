/*
 * Scrolls a 3D campaign map by moving the main camera along z and recycling `NumBlocks` map
 * blocks, each 2.5 units deep and holding three levels. A `ScrollRect` drives `OnDrag`, and the
 * camera's z picks the current cell. When the cell changes, `Reposition` lays the blocks out from
 * that cell onward and refills each with its three levels. On start the view jumps to the level
 * set in the configuration store, or else to the last unlocked level.
 */
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FlyAngry
{
    public class CampaignMapScroller : MonoBehaviour
    {
        public int NumBlocks = 4;
        public PrefabListing PrefabListing;
        public CampaignMapBlock BlockPrefab;
        public CampaignLevelList LevelList;

        public Vector3 CameraStart;
        private CampaignMapBlock[] _PositionList;
        private List<CampaignMapBlock> _BlockList;

        /// <summary>
        /// Cell of the first block; it is -1 until `Reposition` runs, so the first call always
        /// refills.
        /// </summary>
        private int _CurrentCell;

        private float _LastMouseY;

        /// <summary>
        /// Last valid scroll cell, derived from the level count in `Initialize`.
        /// </summary>
        private int _TotalNumCell;
        public float CamFov = 25f;

        public MapPinClickEvent PinClickEvent;
        public LayerMask MapLayer;
        private int _ClickedLevelID;

        public float scalar = 0.001f;
        public float drag = 1f;

        private float _DragValue;
        private Vector3? _DragStartPoint;

        private const float MIN_ZOOM_DISTANCE = 5f;
        private const float MAX_ZOOM_DISTANCE = 13.7f;
        public float _Inertia;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
	        if (_BlockList != null)
	        {
		        if (_BlockList.Count > 0)
		        {
			        for (int i = 0; i < _BlockList.Count;i ++)
					{
						Destroy(_BlockList[i].gameObject);
			        }
		        }
	        }
	        else
	        {
		        _BlockList = new List<CampaignMapBlock>();
	        }
			
	        for (int i = 0; i < NumBlocks; i++)
	        {
		        var block = Instantiate(BlockPrefab).GetComponent<CampaignMapBlock>();
		        // Blocks are placed 2.5 units apart along z, matching the per-cell spacing used
		        // everywhere else.
		        block.transform.position = new Vector3(0, 0, i * 2.5f);
                block.transform.SetParent(transform,false);
		        _BlockList.Add(block);
	        }

	        // Level count over three, minus one, rounded up: 10 levels give 2.33, so 3; 9 levels
	        // give exactly 2.
	        var num = LevelList.LevelDictionary.Count / 3f - 1f;
	        _TotalNumCell = (int)num; ;
            if (num > _TotalNumCell)
		        _TotalNumCell++;

	        _CurrentCell = -1;

	        // Starts the scroll content at its bottom offset, the content height minus the screen
	        // height.
	        _BottomScrollRect = MapScrollRect.content.sizeDelta.y - Screen.height;
	        var arPos = MapScrollRect.content.anchoredPosition;
	        arPos.y = _BottomScrollRect;
	        MapScrollRect.content.anchoredPosition = arPos;
	        MapScrollRect.gameObject.SetActive(true);
	        Camera.main.transform.position = CameraStart;
	        Camera.main.fieldOfView = CamFov;


            if (FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.LevelParameters != null)
            {
                GoLevel(FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.LevelParameters.LevelID);
            }
            else
            {
                GoLevel(GetLastLevel());
            }

            var p = transform.position;
            transform.position = new Vector3(0, 0.01f, 0);
            transform.position = p;

        }

        /// <summary>
        /// Maps the scroll's normalized y onto camera z. With 4 cells `maxCamY` is 10, so
        /// `normPos.y` 0.5 gives 2.3, clamped between `CameraStart.z` and `maxCamY`.
        /// </summary>
        public void OnDrag(Vector2 normPos)
        {
	        var maxCamY = _TotalNumCell * 2.5f;

			var pos = Camera.main.transform.position;
            pos.z = maxCamY * normPos.y - 2.7f;
	        pos.z = Mathf.Clamp(pos.z, CameraStart.z, _TotalNumCell * 2.5f);

			Camera.main.transform.position = pos;
	        Reposition(pos.z);
        }

	    public void GoLevel(int level)
	    {
		    // Each row of three levels spans 2.5 units: level 7 gives (int)(6/3) = 2, so z is 5.
		    var targetValue = (int)((level - 1) / 3f) * 2.5f;
		    var pos = Camera.main.transform.position;
		    pos.z = targetValue;
			pos.z = Mathf.Clamp(pos.z, CameraStart.z, _TotalNumCell * 2.5f);

			Camera.main.transform.position = pos;
		    if (targetValue < 0)
		    {
			    targetValue = 0;
		    }

		    float maxCamY = _TotalNumCell * 2.5f;
			MapScrollRect.verticalNormalizedPosition = targetValue / maxCamY ;

		    if (MapScrollRect.verticalNormalizedPosition == 0f)
		    {
			    MapScrollRect.verticalNormalizedPosition = 0.00001f;
		    }
            Reposition(targetValue);
	    }

	    public ScrollRect MapScrollRect;
		float _BottomScrollRect;

		void Reposition(float newY)
        {
            // Cell is the truncated `newY`/2.5, so z 6 gives cell 2. Cells outside 0 to
            // `_TotalNumCell`-1 leave the blocks as they are.
            var cell = (int)(newY / 2.5f);

            if (cell < 0 || cell > _TotalNumCell-1)
                return;

            if (cell != _CurrentCell)
            {
                for (var i = 0; i < NumBlocks; i++)
                {
                    var newPos = new Vector3(0, 0, (cell + i) * 2.5f);
                    if (_BlockList[i] == null)
                    {
                        Debug.LogError("Blocklist is null.. dafuc?!");
                    }
                    _BlockList[i].transform.position = newPos;

                    // Block i of cell c starts at key 1 + (c+i)*3, so cell 2, block 0 covers keys
                    // 7 to 9, matching `GoLevel`.
                    var testIndex = 1;
                    testIndex += ((cell + i) * 3);
                    _BlockList[i].Reset(LevelList,testIndex);

					_BlockList[i].gameObject.name = "Cell: " + (cell + i).ToString();
                }

                _CurrentCell = cell;
			}
        }

        /// <summary>
        /// Walks keys 1 to `Count` in order and returns the `LevelID` of the last unlocked level
        /// before the first locked one. Any exception inside falls back to level 1.
        /// </summary>
        private int GetLastLevel()
        {
            try
            {
                var lastLevel = 1;
                for (int i = 1; i <= LevelList.LevelDictionary.Count; i++)
                {
                    var lParams = LevelList.LevelDictionary[i];
                    if (FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.PersistentData.GetCampaignLevelData(lParams.LevelID) != null || lParams.AlwaysUnlocked)
                    {
                        lastLevel = lParams.LevelID;
                    }
                    else
                    {
                        return lastLevel;
                    }
                }
                return lastLevel;
            }
            catch
            {
                return 1;
            }
        }

    }
}
