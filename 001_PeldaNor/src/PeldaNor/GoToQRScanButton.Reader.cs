/*
 * Asks the app to open the QR reader by dispatching an MK_SUP_OPEN_QRREADER action.
 */
using FluxUnity;

namespace PeldaNor
{
    public partial class GoToQRScanButton
    {
        private void SendOpenQRReaderAction()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_OPEN_QRREADER());
        }
    }
}
