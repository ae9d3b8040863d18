/*
 * Shows a popup that explains a bird's power. Show looks the flier type up in the serialized
 * dictionary to get a sprite and translation code. Close plays the child's close animation, then
 * after 0.2 s dispatches PowerOnBoardingClosed and hides the object. _Closing makes repeated Close
 * calls do nothing until the next Show resets it.
 */
using FluxUnity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
	public class PowerOnboardingControl : MonoBehaviour
	{
		[Serializable]
		public class OnboardingBirdPowerInfo
        {
			public Sprite PowerSprite;
			public ABTranslationCode TranslationCode;
		}

		[Serializable]
		public class BirdPrefabDictionary : SDictionary<FlierType, OnboardingBirdPowerInfo> { }

		public Text OnboardingMessage;
		public Image OnboardingImage;
		public BirdPrefabDictionary ImageList;

		private bool _Closing;

		public void Show(FlierType fType)
        {
			_Closing = false;
			gameObject.SetActive(true);
			if (ImageList.ContainsKey(fType))
			{
				OnboardingMessage.text = FlyAngryConfigurationStore.Instance.GetLocalizationText(ImageList[fType].TranslationCode.ToString());
				OnboardingImage.sprite = ImageList[fType].PowerSprite;
				OnboardingImage.enabled = true;
			}
			else
			{
				// For a type not in the dictionary, only the image is hidden and the message text
				// keeps whatever it held before.
				OnboardingImage.enabled = false;
			}
		}

		public void Close()
		{
			if (_Closing)
			{
				return;
			}
			_Closing = true;

			this.transform.GetChild(0).GetComponent<PopupAnimator>().AnimateClose();
			this.Invoke(nameof(FinalClose), 0.2f);
		}

		void FinalClose()
        {
			ABDispatcher.Instance.Dispatch(new PowerOnBoardingClosed());
			gameObject.SetActive(false);
		}
	}
}
