/*
 * Carries a QR code index with the code's raw and processed text.
 */
namespace PeldaNor
{
    public class UnlockQRCodeAction
    {
        public int QRCodeIndex;
        public string ProcessedQRCode;
        public string UnprocessedQRCode;
    }
}
