using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// The 3D animal's run loop sound, started and stopped from its animation events.
    /// </summary>
    public class MPAnimationEventSounds : MonoBehaviour
    {
        [SerializeField] private AudioSource _SfxPlayer;
        [SerializeField] private AudioClip _Run;

        public void PlayRun()
        {
            _SfxPlayer.clip = _Run;
            _SfxPlayer.loop = true;
            _SfxPlayer.Play();
        }

        public void StopRunLoop()
        {
            _SfxPlayer.loop = false;
            _SfxPlayer.Stop();
        }
    }
}
