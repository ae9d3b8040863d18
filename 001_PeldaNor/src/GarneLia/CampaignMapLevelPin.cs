/*
 * Map pin for one campaign level: Initialize shows the level ID and star count, and a short tap
 * dispatches CRStartGame with the level's parameters, then OpenGame. _Clicked lets the tap fire
 * once until Initialize runs again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarneLia
{
    public class CampaignMapLevelPin : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        public GameObject UnlockedPin;
        public GameObject LockedPin;
        public List<GameObject> StarList;

        public LevelParameters Parameters;
        public TextMeshPro LevelText;
        public GameObject TrackObject;

        private bool _Clicked;

        public int NStars = 0;
        
        private Vector2 _StartClickPos;
        
        public void Initialize(LevelParameters lParams, int stars)
        {
            Parameters = lParams;
            LevelText.text = lParams.LevelID.ToString();

            LockedPin.SetActive(true);

            // Below one star the unlocked pin and all stars are hidden and NStars keeps its
            // previous value; StarList needs at least three entries.
            if (stars < 1)
            {
                UnlockedPin.SetActive(false);
                for (var i = 0; i < 3; i++)
                {
                   StarList[i].gameObject.SetActive(false);
                }
            }
            else
            {
                var nStars = Mathf.Clamp(stars, 0, 3);
                NStars = nStars;
                UnlockedPin.SetActive(true);

                for (var i = 0; i < 3; i++)
                {
                    StarList[i].gameObject.SetActive(true);
                    // Child 0 of each star is its filled look: stars 5 clamps to 3 and fills all
                    // three, stars 2 fills indices 0 and 1.
                    StarList[i].transform.GetChild(0).gameObject.SetActive(i <= nStars - 1);
                }
            }

            _Clicked = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_Clicked) return;
            if (eventData.pointerCurrentRaycast.gameObject != gameObject) return;
            // A press that moved more than 10 screen units before release counts as a drag, not a
            // tap.
            if ((_StartClickPos - eventData.position).magnitude > 10) return;
            
            _Clicked = true;
            CRDispatcher.Instance.Dispatch(new CRStartGame() {Parameters = Parameters});
            CRDispatcher.Instance.Dispatch(new OpenGame());
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            this._StartClickPos = eventData.position;
        }
    }
}
