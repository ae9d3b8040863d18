/*
 * Plays sound effects in response to store events. It registers itself as an observer of the
 * ADStore singleton in Start, and the store then calls Refresh with each event. A play event maps
 * an ADAudioType to one of three clips and either fires it as a one-shot or puts it on a separate
 * looping source. A stop event halts that second source only if it is still playing the same clip.
 * Unregistration happens at most once, in OnDestroy.
 */
namespace DorraFen
{
    using FluxUnity;
    using UnityEngine;

    public class ADAudioPlayer : FluxBaseRenderer
    {
        [SerializeField]
        private AudioClip _Draw;

        [SerializeField]
        private AudioClip _Transformation;

        [SerializeField]
        private AudioClip _Explosion;

        [SerializeField]
        private AudioSource _AudioSource;

        [SerializeField]
        private AudioSource _AudioSourceLoop;

        /// <summary>
        /// Guards against unregistering twice; it is set before the call.
        /// </summary>
        private bool _Unregistered;
        private ADStore _Store;

        private void Start()
        {
            this._Store = ADStore.Instance;
            this._Store.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            // Skips unregistering when the store singleton no longer exists.
            if (!this._Unregistered && FluxBaseMonoBehaviourStore<ADStore>.InstanceExists)
            {
                this._Unregistered = true;
                this._Store.UnregisterObserver(this);
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ADPlayAudioShot playAudioShot)
            {
                // One-shots go through PlayOneShot, so several can overlap on the same source.
                if (!playAudioShot.Loop)
                {
                    switch (playAudioShot.Type)
                    {
                        case ADAudioType.Draw:
                            _AudioSource.PlayOneShot(_Draw);
                            break;
                        case ADAudioType.Transformation:
                            _AudioSource.PlayOneShot(_Transformation);
                            break;
                        case ADAudioType.Explosion:
                            _AudioSource.PlayOneShot(_Explosion);
                            break;
                    }
                }
                else
                {
                    // Assigning a new clip and calling Play replaces whatever the loop source was
                    // playing. An unmatched type leaves the previous clip in place and restarts
                    // it.
                    switch (playAudioShot.Type)
                    {
                        case ADAudioType.Draw:
                            _AudioSourceLoop.clip = _Draw;
                            break;
                        case ADAudioType.Transformation:
                            _AudioSourceLoop.clip = _Transformation;
                            break;
                        case ADAudioType.Explosion:
                            _AudioSourceLoop.clip = _Explosion;
                            break;
                    }
                    _AudioSourceLoop.Play();
                }
            }
            else if (refreshEvent is ADStopAudioShot stopAudioShot)
            {
                if(_AudioSourceLoop == null || !_AudioSourceLoop.isPlaying)
                    return;
                AudioClip clip = null;
                switch (stopAudioShot.Type)
                {
                        case ADAudioType.Draw:
                            clip = _Draw;
                            break;
                        case ADAudioType.Transformation:
                            clip = _Transformation;
                            break;
                        case ADAudioType.Explosion:
                            clip = _Explosion;
                            break;
                }

                // Stops only when the playing clip is the one named by the event, so a stop for
                // Draw does not cut off a looping Explosion.
                if (_AudioSourceLoop.clip == clip)
                {
                    _AudioSourceLoop.Stop();
                }
            }
        }
    }
}
