/*
 * Sets up a campaign level button each time it is enabled, using its `LevelParameters` and the
 * saved campaign data. It picks a three-star, playable or disabled sprite and wires a click that
 * asks `Owner` to open the level view. Unlocked levels that are unplayed pulse with a repeating
 * punch-scale animation.
 */
using System.Collections;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
    public class CampaignInfoButton : MonoBehaviour
    {

        public Sprite CompleteButton;
        public Sprite PlaybleButton;
        public Sprite DisabledButton;

        public LevelParameters Parameters;

        private Button _button;
        public CampaignMenuRenderer Owner;

        private bool _CanClick;

        private void OnEnable()
        {
            if (Parameters == null)
            {
                return;
            }

            _button = GetComponent<Button>();
            if (_button == null)
            {
                Debug.LogError("[CampaignInfoButton] Button not found");
                return;
            }

            _CanClick = true;
            var image = GetComponent<Image>();
            var levelData = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.PersistentData.GetCampaignLevelData(Parameters.LevelID);
			// A level counts as unlocked when saved data exists for it or it is flagged
			// `AlwaysUnlocked`.
			if (levelData != null || Parameters.AlwaysUnlocked)
            {
                if (levelData != null && levelData.Stars == 3)
                    image.sprite = CompleteButton;
                else
                    image.sprite = PlaybleButton;

                _button.interactable = true;
				// Clearing listeners before adding keeps re-enabling from stacking `OnClick`
				// calls.
				_button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(OnClick);

				// Pulses only when there is no saved data, or zero stars with a zero high score.
				// The random 0.1 to 1.1 second delay keeps buttons from pulsing in step.
				if(levelData == null || (levelData.Stars == 0 && levelData.HighScore == 0))
                {
					StartCoroutine(AnimateButton(Random.Range(0.1f, 1.1f)));
				}

            }
            else
            {
                // Locked buttons also get `OnClick`. Since `_CanClick` is true, their clicks still
                // reach `Owner.OpenView`; only the sprite differs.
                _button.onClick.AddListener(OnClick);
                image.sprite = DisabledButton;
            }
        }


		IEnumerator AnimateButton(float delay)
		{
			var rt = _button.GetComponent<RectTransform>();

			yield return new WaitForSeconds(delay);

			// Pulses every 4 to 6 seconds while the button stays interactable. Disabling the
			// object stops the coroutine.
			while (_button.interactable)
            {
				rt.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 3, 1, 0.1f);
				yield return new WaitForSeconds(Random.Range(4f, 6f));
			}
		}

        private void OnClick()
        {
            if (_CanClick)
            {
                Owner.OpenView(Parameters);
            }
        }

    }
}
