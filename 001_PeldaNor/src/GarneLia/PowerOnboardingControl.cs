using UnityEngine;
using FlyAngry;
using UnityEngine.UI;
using FluxUnity;
namespace GarneLia
{
	
    /// <summary>
    /// Popup that explains a vehicle's power, using a message and image looked up by vehicle type.
    /// </summary>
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
            // The text lookup indexes ImageList before the ContainsKey check, so the type must
            // already be a key by this point.
            this.OnboardingMessage.text = FluxBaseMonoBehaviourStore<CRConfigurationStore>.Instance.GetLocalizationText(this.ImageList[fType].TranslationCode.ToString());
            if (ImageList.ContainsKey(fType))
            {            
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
            // Guards against repeated Close calls queuing several FinalClose invokes and events.
            if (_Closing)
            {
                return;
            }
            _Closing = true;
            this.transform.GetChild(0).GetComponent<PopupAnimator>().AnimateClose();
            // The 0.2 s delay lets the close animation play before the object is deactivated and
            // the closed event goes out.
            Invoke("FinalClose", 0.2f);
        }

        private void FinalClose()
        {
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new PowerOnBoardingClosed());
            this.gameObject.SetActive(false);
        }
    }
}
