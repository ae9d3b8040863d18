using System;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// A UI panel with a close and an optional confirm button; the buttons call the handlers below.
    /// </summary>
    public class Popup : UIObject
    {
        public event Action onCloseButtonPressed;
        public event Action onConfirmButtonPressed;

        public void OnCloseButtonPressed()
        {
            onCloseButtonPressed?.Invoke();
        }

        public void OnConfirmButtonPressed()
        {
            onConfirmButtonPressed?.Invoke();
        }
    }
}
