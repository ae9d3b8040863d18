using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// The lock shown when the child's play time is over; while it is locked the mascot stays
    /// asleep whatever the child touches.
    /// </summary>
    [PrefabSettings("sleeplock", true)]
    public class SleepLock : AssetSingleton<SleepLock>
    {
        public GameObject Root;

        public bool IsLocked { get; private set; }

        public void Show()
        {
            IsLocked = true;
            if (Root != null)
                Root.SetActive(true);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SLEEP_LOCK_DID_SHOW());
        }

        public void Hide()
        {
            IsLocked = false;
            if (Root != null)
                Root.SetActive(false);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SLEEP_LOCK_DID_HIDE());
        }
    }
}
