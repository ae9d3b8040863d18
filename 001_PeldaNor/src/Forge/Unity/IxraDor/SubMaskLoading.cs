/*
 * Plays the ambient loading sound through the shared AudioManager when PlaySubmersionSound is
 * called.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class SubMaskLoading : UIObject
    {
        public void PlaySubmersionSound()
        {
            AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.AMBIENT_LOADING);
        }
    }
}
