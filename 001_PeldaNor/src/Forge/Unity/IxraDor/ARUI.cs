/*
 * Turns the AR scene's UI input into events. Button handlers raise the help, exit and
 * tutorial-close events, and between InternalInit and InternalUninit the tutorial popup's close
 * signal goes through the same close handler.
 */
using System;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Root UI of the AR scene: help, exit and the tracking tutorial; the buttons call the handlers below.
    /// </summary>
    public class ARUI : GenericUI
    {
        public Popup tutorialPopup;

        public event Action onHelpButtonClicked;
        public event Action onExitButtonClicked;
        public event Action onTutorialCloseButtonClicked;

        protected override void InternalInit()
        {
            if (tutorialPopup != null)
            {
                tutorialPopup.onCloseButtonPressed += OnTutorialCloseButtonClicked;
            }
        }

        /// <summary>
        /// Removes the subscription added in InternalInit, so the popup stops calling into this UI
        /// after uninit and a later init does not raise the event twice per close.
        /// </summary>
        protected override void InternalUninit()
        {
            if (tutorialPopup != null)
            {
                tutorialPopup.onCloseButtonPressed -= OnTutorialCloseButtonClicked;
            }
        }

        public void OnHelpButtonClicked()
        {
            onHelpButtonClicked?.Invoke();
        }

        public void OnExitButtonClicked()
        {
            onExitButtonClicked?.Invoke();
        }

        public void OnTutorialCloseButtonClicked()
        {
            onTutorialCloseButtonClicked?.Invoke();
        }
    }
}
