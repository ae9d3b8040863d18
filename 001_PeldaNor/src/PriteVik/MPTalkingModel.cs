/*
 * Drives a listen-then-speak cycle in one coroutine: each pass waits for the recorder to capture
 * the child, then plays the returned clip and waits until it ends. Start and stop are guarded by
 * IsTalking, so repeated calls do nothing. The public Action fields let other code follow each
 * step. Stopping the loop, a native microphone failure and disabling the object all end the cycle.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// The talking loop of the 3D animal: it listens to the child through the native microphone
    /// (MicRecorder2, with SoundTouch's pitch), then plays the recorded clip as its own voice, then
    /// listens again, until the loop is stopped.
    /// </summary>
    public class MPTalkingModel : MonoBehaviour, NativeMicrophone.UserMicrophoneNotifications
    {
        public Action OnAnimalStartedListening;
        public Action OnAnimalStartedSpeaking;
        public Action OnUserStartedSpeaking;
        public Action OnAnimalFinishedSpeaking;
        public Action OnTalkingLoopPaused;
        public Action OnTalkingLoopResumed;

        [SerializeField] private MicRecorder2 _Recorder;
        [SerializeField] private AudioSource _VoiceSource;
        // Volumes as a fraction of the microphone's full scale; the pitch in semitones.
        [SerializeField] private float _VolumeStartThreshold = 0.1f;
        [SerializeField] private float _VolumeEndThreshold = 0.05f;
        [SerializeField] private float _PitchDelta = 5f;
        [SerializeField] private float _RatePercentage = 0f;

        private Coroutine _Loop;
        /// <summary>
        /// Set by the first stop and never cleared, so every restart after any stop raises
        /// OnTalkingLoopResumed.
        /// </summary>
        private bool _WasPaused;

        public bool IsTalking { get; private set; }

        private void Awake()
        {
            // The recorder is prepared once, before any loop can start.
            _Recorder.Initialize();
        }

        public void StartTalkingLoop()
        {
            if (IsTalking)
                return;
            IsTalking = true;
            if (_WasPaused)
                OnTalkingLoopResumed?.Invoke();
            _Loop = StartCoroutine(TalkingLoop());
        }

        public void StopTalkingLoop()
        {
            if (!IsTalking)
                return;
            IsTalking = false;
            _WasPaused = true;
            if (_Loop != null)
                StopCoroutine(_Loop);
            _Loop = null;
            // Stopping the coroutine does not stop playback, so the voice source is halted
            // separately.
            _VoiceSource.Stop();
            OnTalkingLoopPaused?.Invoke();
        }

        private IEnumerator TalkingLoop()
        {
            while (IsTalking)
            {
                OnAnimalStartedListening?.Invoke();
                // Waiting on the nested coroutine suspends this loop until the recording attempt
                // finishes.
                yield return StartCoroutine(_Recorder.RecordUserVoice(_VolumeStartThreshold, _VolumeEndThreshold, _PitchDelta, _RatePercentage, this));

                // Nothing was recorded: listen again.
                var clip = _Recorder.RecordedClip;
                if (clip == null)
                    continue;

                Debug.Log(string.Format("MPTalkingModel: the animal speaks the child's voice ({0:0.00} s)", clip.length));
                OnAnimalStartedSpeaking?.Invoke();
                _VoiceSource.clip = clip;
                _VoiceSource.Play();
                // The next listening turn starts only once the clip has stopped playing.
                yield return new WaitWhile(() => _VoiceSource.isPlaying);
                OnAnimalFinishedSpeaking?.Invoke();
            }
        }

        public void UserStartedSpeaking()
        {
            OnUserStartedSpeaking?.Invoke();
        }

        public void OnUserStoppedSpeaking()
        {
        }

        public void NativeCodeCrashed()
        {
            Debug.LogError("MPTalkingModel: the native microphone failed");
            // A native failure ends the loop the same way as a manual stop, raising
            // OnTalkingLoopPaused.
            StopTalkingLoop();
        }

        private void OnDisable()
        {
            StopTalkingLoop();
        }
    }
}
