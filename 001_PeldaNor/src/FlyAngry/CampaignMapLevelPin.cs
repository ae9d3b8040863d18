/*
 * A clickable map pin that shows a level number, locked or unlocked art, and up to three stars.
 * Clicking an unlocked pin dispatches `StartGame` with its parameters and then `OpenGame`.
 * Clicking a locked pin plays its audio and a short scale bounce on the locked art.
 */
using DG.Tweening;
using FluxUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace FlyAngry
{
    public class CampaignMapLevelPin : MonoBehaviour, IPointerClickHandler
    {

        public GameObject UnlockedPin;
        public GameObject LockedPin;

        public System.Collections.Generic.List<GameObject> StarList;

        public LevelParameters Parameters;

        public TextMeshPro UnlockedLevelText;
        public TextMeshPro LockedLevelText;

        public bool CanClick 
	    { 
		    get;
		    private set;
	    }

	    private bool _Animating;

        public void Initialize(LevelParameters lParams, int stars)
        {
            Parameters = lParams;

            UnlockedLevelText.text = lParams.LevelID.ToString();
            LockedLevelText.text = lParams.LevelID.ToString();

	        int finalStars;

	        // A negative value means locked. The star objects are left as they were in that case.
	        if (stars < 0)
		    {
				UnlockedPin.SetActive(false);
				LockedPin.SetActive(true);

				CanClick = false;
			    return;
		    }
		    else
	        {
		        // Clamping makes 5 show as three stars.
		        finalStars = Mathf.Clamp(stars, 0, 3);
                CanClick = true;
				UnlockedPin.SetActive(true);
				LockedPin.SetActive(false);
			}

            for (int i = 0; i < 3; i++)
            {
	            // Star i shows when i < `finalStars`, so 2 stars light indexes 0 and 1.
	            StarList[i].gameObject.SetActive((i <= finalStars - 1));
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
	        if (CanClick)
	        {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new StartGame {Parameters = Parameters});
		        FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenGame());
                return;
	        }

			// Blocks re-entry until three 0.15-second tweens finish (grow to 1.2x, shrink to 0.8x,
			// return), about 0.45 seconds in all.
			if (_Animating)
			{
				return;
			}
			_Animating = true;
            GetComponent<AudioSource>().Play();

			var childT = LockedPin.transform.GetChild(0).transform;
            var scale = childT.localScale;
	        childT.DOScale(scale * 1.2f, 0.15f).OnComplete(() =>
	        {
		        childT.DOScale(scale * 0.8f, 0.15f).OnComplete(() =>
		        {
			        childT.DOScale(scale, 0.15f).OnComplete(() => { _Animating = false; });
		        });
	        });
		}
    }
}
