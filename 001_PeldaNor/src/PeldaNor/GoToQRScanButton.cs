/*
 * Handles a tap that opens the QR reader. It does nothing while the surprise store has a current
 * item, and shows a network error when offline. When surprise info is loaded and up to date, it
 * checks camera permission before SendOpenQRReaderAction runs; in every other case it shows a
 * service-unavailable message.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNor
{
    public partial class GoToQRScanButton : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            SurpriseryStore surpriServiceStore = FluxUnity.FluxBaseStore<SurpriseryStore>.Instance;

            if (surpriServiceStore.CurrentItem != null)
            {
                return;
            }

            if (!InternetChecker.Instance.HasInternet)
            {
                MessageBox.Instance.ShowMessageAsync("",
                    MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"));
            }
            else if (surpriServiceStore.SurpriseInfo != null && surpriServiceStore.SIUpToDate)
            {
                PeldaNorPermissions.RunIfPermitted(SendOpenQRReaderAction,
                    DevicePermission.Camera, "NO_CAMERA_AUTHORIZED");
            }
            else
            {
                MessageBox.Instance.ShowMessageAsync("",
                    MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"));
            }
        }
    }
}
