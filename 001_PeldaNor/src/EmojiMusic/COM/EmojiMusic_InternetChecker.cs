using UnityEngine;

namespace EmojiMusic.COM
{
    /// <summary>
    /// Tells whether the device is online, from the reachability the system reports.
    /// </summary>
    public class EmojiMusic_InternetChecker : TaltaZo.Singleton<EmojiMusic_InternetChecker>
    {
        public bool HasInternet
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }
    }
}
