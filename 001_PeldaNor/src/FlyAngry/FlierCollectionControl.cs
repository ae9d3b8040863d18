using DG.Tweening;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    /// <summary>
    /// One bird of the collection menu, shown locked or unlocked.
    /// </summary>
    public class FlierCollectionControl : MonoBehaviour
    {
        public FlierType FlierType;
        public GameObject LockedObject;
        public GameObject UnlockedObject;

        public bool Unlocked { get; private set; }

        /// <summary>
        /// Animating gives the newly unlocked bird a punch.
        /// </summary>
        public void ToggleLock(bool unlocked, bool animate = false)
        {
            Unlocked = unlocked;
            if (LockedObject != null)
            {
                LockedObject.SetActive(!unlocked);
            }
            if (UnlockedObject != null)
            {
                UnlockedObject.SetActive(unlocked);
            }
            if (animate && unlocked)
            {
                transform.DOPunchScale(Vector3.one * 0.2f, 0.5f);
            }
        }

        /// <summary>
        /// A tap on a locked bird asks for its unlock popup.
        /// </summary>
        public void OpenUnlock()
        {
            if (!Unlocked)
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ShowUnlockMenu { FlierType = FlierType });
            }
        }
    }
}
