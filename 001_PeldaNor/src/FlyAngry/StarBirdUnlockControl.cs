/*
 * Runs the popup that unlocks a bird with stars. Open shows a 3D preview of the bird, localized
 * tips and the star counts, then starts a loop that makes the preview celebrate. UnlockBird either
 * dispatches the unlock actions or shakes the button when stars are short. OpenQR switches to the
 * QR reader instead, once camera permission is granted. Close animates the popup out, then
 * FinalClose deactivates the object, which also stops its coroutines.
 */
using UnityEngine;
using System.Collections;
using FluxUnity;
using DG.Tweening;
using UnityEngine.UI;
using PeldaNor;

namespace FlyAngry
{
    public class StarBirdUnlockControl : MonoBehaviour
    {
        public Text TotalStarsText;
        public Text BirdCostText;
        public RectTransform UnlockButtonRT;
        public UnityEngine.Transform FlierContainer;
        public AudioSource ASource;
        public Text QRTip;
        public Text StarTip;
        private FlierType _FlierType;
        private int _Cost;
        private int _TotalStars;
        private MockFlier _Flier;
        private bool _Closing;

        /// <summary>
        /// Keeps the existing preview if the same type is reopened; otherwise it destroys the old
        /// one and instantiates the matching UI prefab centered in FlierContainer. Every call
        /// starts another AnimateFlier, and deactivating the object in FinalClose stops them all.
        /// </summary>
        public void Open(FlierType fType, int cost, int totalStars)
        {
            if (_Flier != null && _FlierType != fType)
            {
                Destroy(_Flier.gameObject);
                _Flier = null;
            }

            if (_Flier == null)
            {
                GameObject prefab = SingletonScriptableObject<PrefabListing>.Instance.UIBirdList[fType];

                _Flier = Instantiate(prefab).GetComponent<MockFlier>();
                _Flier.transform.SetParent(FlierContainer, false);
                _Flier.transform.localPosition = Vector3.zero;
                _Flier.transform.localRotation = Quaternion.identity;
            }

            QRTip.text = FlyAngryConfigurationStore.Instance.GetLocalizationText("QRUnlockTipInfo");
            StarTip.text = FlyAngryConfigurationStore.Instance.GetLocalizationText("StarUnlockTipInfo");

            _Closing = false;
            TotalStarsText.text = totalStars.ToString();
            BirdCostText.text = cost.ToString();

            _FlierType = fType;
            _Cost = cost;
            _TotalStars = totalStars;

            gameObject.SetActive(true);

            // Overrides any inspector-assigned AudioSource with the component on this object.
            ASource = GetComponent<AudioSource>();

            StartCoroutine(AnimateFlier());
        }

        /// <summary>
        /// Random.Range with ints excludes the maximum, so the pause between celebrations is a
        /// whole 4 to 15 seconds.
        /// </summary>
        private IEnumerator AnimateFlier()
        {
            yield return new WaitForSeconds(0.25f);
            while(true)
            {
                _Flier.Celebrate();
                
                yield return new WaitForSeconds(Random.Range(4, 16));
            }
        }

        /// <summary>
        /// For example, cost 30 with 40 stars dispatches UnlockFlierStar and then OpenFlierUnlock,
        /// while cost 30 with 25 stars plays the error sound and shakes the button. The shake lasts
        /// 0.5s with strength 10, vibrato 10, randomness 90 and fade-out on.
        /// </summary>
        public void UnlockBird()
        {
            if (_Cost <= _TotalStars)
            {
                StarUnlockFlierInfo info = new StarUnlockFlierInfo() { FlierType = _FlierType, Cost = _Cost };
                ABDispatcher.Instance.Dispatch(new UnlockFlierStar() { FlierInfo = info });
                ABDispatcher.Instance.Dispatch(new OpenFlierUnlock() { FlierType = _FlierType });
            }
            else
            {
                ASource.Play();
                 // The position is captured before the shake and restored afterwards, so the
                 // button ends exactly where it started.
                 Vector2 pos = UnlockButtonRT.anchoredPosition;
                UnlockButtonRT.DOShakePosition(0.5f, 10, 10, 90, false, true).OnComplete(() =>
                {
                    UnlockButtonRT.anchoredPosition = pos;
                });
            }

        }

        public void OpenQR()
        {
            // SendOpenQRReaderAction runs only when camera permission is granted. The string is
            // the message key passed along for the case without permission.
            PeldaNorPermissions.RunIfPermitted(
            SendOpenQRReaderAction,
            DevicePermission.Camera,
            "NO_CAMERA_AUTHORIZED");
        }

        private void SendOpenQRReaderAction()
        {
            if (AppConfig.IsVuforiaSupported)
            {
                Vuforia.VuforiaRuntime.Instance.InitVuforia();
            }

            // Orientation is set before OpenQR and StartQR are dispatched. FinalClose then hides
            // the popup at once, skipping the close animation.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            ABDispatcher.Instance.Dispatch(new OpenQR());
            ABDispatcher.Instance.Dispatch(new StartQR());

            FinalClose();
        }

        /// <summary>
        /// _Closing stops repeated calls from restarting the animation. Open clears it again. The
        /// 0.2s delay lets the close animation on the first child play before deactivation.
        /// </summary>
        public void Close()
        {
            if (_Closing)
            {
                return;
            }
            _Closing = true;
            transform.GetChild(0).GetComponent<PopupAnimator>().AnimateClose();
            Invoke("FinalClose", 0.2f);
        }

        private void FinalClose()
        {
            gameObject.SetActive(false);
        }

    }
}
