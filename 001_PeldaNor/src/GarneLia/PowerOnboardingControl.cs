/*
 * Popup that explains a vehicle's power. Show looks up the vehicle type in ImageList for a
 * localized message and sprite. Close plays the close animation, then after 0.2 seconds dispatches
 * PowerOnBoardingClosed and hides the panel.
 */
using UnityEngine;
using FlyAngry;
using UnityEngine.UI;
using FluxUnity;
namespace GarneLia
{
	
    public class PowerOnboardingControl : MonoBehaviour
    {
        [System.Serializable]
        public class OnboardingBirdPowerInfo
        {
            public ABTranslationCode        TranslationCode;

            public Sprite                   PowerSprite;
        }

        [System.Serializable]
        public class BirdPrefabDictionary : SDictionary<VehicleType, OnboardingBirdPowerInfo> { }

        public Text OnboardingMessage;
        public Image OnboardingImage;
        public BirdPrefabDictionary ImageList;

        private bool _Closing;
        
        public void Show(VehicleType fType)
        {
            _Closing = false;
            this.gameObject.SetActive(true);
            // Unknown types only hide the image; the message text keeps whatever it last showed.
            if (ImageList.ContainsKey(fType))
            {            
                this.OnboardingMessage.text = FluxBaseMonoBehaviourStore<CRConfigurationStore>.Instance.GetLocalizationText(this.ImageList[fType].TranslationCode.ToString());
                this.OnboardingImage.sprite = ImageList[fType].PowerSprite;
                this.OnboardingImage.enabled = true;
            }
            else
            {
                this.OnboardingImage.enabled = false;                
            }            
        }

        public void Close()
        {            
            // Guards against repeated Close calls, so the animation and the closing event run once
            // per Show.
            if (_Closing)
            {
                return;
            }
            _Closing = true;
            this.transform.GetChild(0).GetComponent<PopupAnimator>().AnimateClose();
            // Invoke finds FinalClose by name, so renaming that method stops the panel from
            // closing.
            Invoke("FinalClose", 0.2f);
        }

        private void FinalClose()
        {
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new PowerOnBoardingClosed());
            this.gameObject.SetActive(false);
        }
    }
}
