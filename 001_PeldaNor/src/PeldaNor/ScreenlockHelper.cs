using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A full-screen lock shown over a screen while it waits (a scan being checked, a request
    /// being sent), so that no touch gets through; Toggle shows or hides it.
    /// </summary>
    [PrefabSettings("screenlock", false)]
    public class ScreenlockHelper : AssetSingleton<ScreenlockHelper>
    {
        public GameObject Root;

        public bool Active { get; private set; }

        public void Toggle(bool isON)
        {
            Active = isON;
            if (Root != null)
                Root.SetActive(isON);
        }
    }
}
