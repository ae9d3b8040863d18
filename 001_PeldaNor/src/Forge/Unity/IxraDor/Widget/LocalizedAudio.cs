/*
 * Loads a language-specific clip into the required AudioSource: the key's translated text serves
 * as a Resources path, and the loaded clip replaces the current one after playback stops. Clip
 * length, clamped volume and guarded play and stop are also exposed.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor.Widget
{
    [RequireComponent(typeof(AudioSource))]
    public class LocalizedAudio : LocalizedComponent<AudioSource>
    {
        /// <summary>
        /// 0 when no clip is assigned.
        /// </summary>
        public float AudioClipLength
        {
            get
            {
                return (m_Component.clip != null ? m_Component.clip.length : 0.0f);
            }
        }

        public float Volume
        {
            get
            {
                return m_Component.volume;
            }
            set
            {
                // Clamped to 0..1, so 1.5 stores 1 and -0.2 stores 0.
                m_Component.volume = Mathf.Clamp01(value);
            }
        }

        public bool IsPlaying
        {
            get
            {
                return m_Component.isPlaying;
            }
        }

        /// <summary>
        /// A null clip is ignored and the current clip kept; otherwise playback stops before the
        /// swap.
        /// </summary>
        private void SetAudioClip(AudioClip audioClip)
        {
            if (audioClip != null)
            {
                StopAudioClip();
                m_Component.clip = audioClip;
            }
        }

        public override void UpdateLocalizedComponent()
        {
            SetLocalizedAudioClip(m_LocalizationKey);
        }

        /// <summary>
        /// On a failed load the error is logged and the current clip stays assigned.
        /// </summary>
        public void SetLocalizedAudioClip(string localizationKey)
        {
            string fileName = Service.Instance.GetText(localizationKey);
            AudioClip audioClip = Resources.Load<AudioClip>(fileName);
            if (audioClip == null)
            {
                Debug.LogError(string.Format("Audio Clip not found at path: {0}", fileName));
                return;
            }
            SetAudioClip(audioClip);
        }

        public void SetUnlocalizedAudioClip(AudioClip audioClip)
        {
            SetAudioClip(audioClip);
        }

        /// <summary>
        /// A call while playing does not restart the clip.
        /// </summary>
        public void PlayAudioClip()
        {
            if (m_Component.isPlaying == false)
                m_Component.Play();
        }

        public void StopAudioClip()
        {
            if (m_Component.isPlaying == true)
                m_Component.Stop();
        }
    }
}
