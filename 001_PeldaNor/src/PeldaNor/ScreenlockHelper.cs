using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A full-screen lock with a spinner that blocks input while something loads.
    /// </summary>
    [PrefabSettings("screenlock", true)]
    public class ScreenlockHelper : AssetSingleton<ScreenlockHelper>
    {
        public GameObject Root;

        public bool Active { get; private set; }

        public void Toggle(bool isOn)
        {
            Active = isOn;
            if (Root != null)
                Root.SetActive(isOn);
        }
    }
}
