/*
 * Runs the detail panel for one vehicle. Open stores the vehicle data, cost and star total, fills
 * in the name and cost text, switches between the locked and unlocked layouts, and sets four stat
 * bars. UnlockVehicle either sends unlock events through the FluxDispatcher or shakes the unlock
 * button when there are too few stars. Close and OpenCampaign share the _Closing flag, so only the
 * first of them schedules its 0.2 s delayed hide until Open clears the flag again. OpenQRService
 * asks for QR permission before it dispatches the QR reader actions and shows the lock screen.
 */
using DG.Tweening;
using FluxUnity;
using MKExternal;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarneLia
{
    public class CRVehiclePannel : MonoBehaviour
    {
        public Image CarImage;
        public TextMeshProUGUI CarName;
        public Text UnlockTip;
        public Text VehicleCostText;
        public RectTransform UnlockButtonRT;
        public GameObject UnlockPannel;
        public GameObject StatsPannel;
        public GameObject PlayButton;
        public Image SpeedImage;
        public Image AccelerationImage;
        public Image FuelImage;
        public Image StrengthImage;
        public GameObject LockScreen;

        private VehicleData _VehicleData;
        private int _Cost;
        private int _TotalStars;

        /// <summary>
        /// Set by Close or OpenCampaign to block repeated clicks during the 0.2 s delay, and
        /// cleared only by Open.
        /// </summary>
        private bool _Closing;

        public void Open(VehicleData vData, bool isUnlocked, int cost, int totalStars)
        {
            _VehicleData = vData;

            CarName.text = vData.VehicleName.ToUpper() + " <sup>TM</sup>";
            // Invalidate reads _VehicleData for the portraits, so it has to run after the field is
            // assigned above.
            Invalidate(isUnlocked);
            _Closing = false;
            VehicleCostText.text = cost.ToString();
            _Cost = cost;
            _TotalStars = totalStars;
            gameObject.SetActive(true);
            RefreshStats();
        }

        private void RefreshStats()
        {
            // Each stat is divided by its own fixed divisor (70, 50, 70, 100) to get the bar fill,
            // and Image.fillAmount clamps the result to 0–1.
            SpeedImage.fillAmount = _VehicleData.Stats.BaseSpeed / 70;
            AccelerationImage.fillAmount = _VehicleData.Stats.Acceleration / 50;
            FuelImage.fillAmount = _VehicleData.Stats.MaxFuel / 70;
            StrengthImage.fillAmount = _VehicleData.Stats.Strength / 100;
        }

        /// <summary>
        /// Switches between two layouts. A locked vehicle shows its LockedPortrait and the unlock
        /// panel only. An unlocked vehicle shows its normal portrait, the stats and the play
        /// button.
        /// </summary>
        private void Invalidate(bool isUnlocked)
        {            
            if(!isUnlocked)
            {
                CarImage.sprite = _VehicleData.LockedPortrait;
                UnlockPannel.SetActive(true);
                StatsPannel.SetActive(false);
                PlayButton.SetActive(false);                
                return;
            }
            CarImage.sprite = _VehicleData.Portrait;
            StatsPannel.SetActive(true);
            PlayButton.SetActive(true);
            UnlockPannel.SetActive(false);            
        }

        public void UnlockVehicle()
        {
            // Having exactly the cost in stars is enough. The panel neither subtracts stars nor
            // updates _TotalStars itself; it only dispatches the unlock with the vehicle type and
            // cost.
            if (_Cost <= _TotalStars)
            {
                Invalidate(true);
                var sinfo = new StarUnlockFlierInfo()
                {
                    VehicleType = _VehicleData.VehicleType,
                    Cost = _Cost
                };
                FluxDispatcher<CRDispatcher>.Instance.Dispatch(new UnlockVehicleStar() { VehicleInfo = sinfo });
                FluxDispatcher<CRDispatcher>.Instance.Dispatch(new OpenVehicleUnlock() { VehicleType = _VehicleData.VehicleType });                
            }
            else
            {
                // The position is saved before the 0.5 s shake and restored on completion, so the
                // button cannot stay offset after the tween or after repeated presses.
                var pos = UnlockButtonRT.anchoredPosition;
                UnlockButtonRT.DOShakePosition(0.5f, 10, 10, 90, false, true).OnComplete(() =>
                {
                    UnlockButtonRT.anchoredPosition = pos;
                });
            }
        }

        public void OpenQRService()
        {
            // The first callback runs when permission is granted and opens the reader. The second
            // runs on denial and only logs.
            MKExternalInterface.Instance.RequestPermission.Invoke(RequestPermissionType.QR, () =>
            {
                SendOpenQRReaderAction();
            }, () =>
            {
                Debug.LogError("Request Denied");
            });
        }

        void SendOpenQRReaderAction()
        {
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new OpenQR());
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new StartQR());

            LockScreen.SetActive(true);
        }

        public void Close()
        {
            if(_Closing)
            {
                return;
            }
            _Closing = true;
            // Unity's Invoke looks the method up by its string name, so renaming FinalClose would
            // silently stop the panel from hiding.
            Invoke("FinalClose", 0.2f);
        }

        public void OpenCampaign()
        {
            if (_Closing)
            {
                return;
            }
            _Closing = true;
            Invoke("FinalOpenCampaign", 0.2f);
        }

       
        private void FinalClose()
        {
            gameObject.SetActive(false);
        }

        private void FinalOpenCampaign()
        {
            gameObject.SetActive(false);

            // The campaign menu is told which vehicle type was shown, taken from the data stored
            // by Open.
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CRShowCampaingMenu()
            {
                VehicleType = _VehicleData.VehicleType
            });
        }
    }
}
