/*
 * Holds the scanned code string sent with an UnlockFlierQR dispatch.
 */
namespace FlyAngry
{
    public class QRUnlockFlierInfo
    {
        public string QRCode;
    }
}
